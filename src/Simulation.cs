using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DebugTerminal;

namespace ZavrsniRad
{
    public class Simulation : Game
    {
        KeyboardState currentKeyboardState;
        //Opsti parametri

        double simulationStopEnergy; //Energija pri kojoj se simulacija zaustavlja, u ovom slucaju to je 100 jedinki sa max energijom
        double entityMaxEnergy; //Jedinka prije izumiranja ima odredjenu energiju
        double entityOverFeedingPenalty; //Oduzimanje energije nakon prejedanja
        double foodEatingSpeed; //Smanjenje energije hrane prilikom konzumiranja
        double entityEatingSpeed; //Brzina jedan jedinke konzumiranja druge
        bool startedSimulation; //Provjera da li je simulacija pokrenuta
        bool pausedSimulation; //Pauziranje simulacije
        bool eofTrial;

        double entityEnergy; //Pocetna energija jedinke
        double entityForwardSpeed; //Brzina napredovanja
        double entityRotateSpeed; //Brzina rotacije
        double entityTimeEnergyLoss; //Gubitak energije tokom vremena
        double visibilityRange; //Vidokrug u kome jedinka vidi
        float visibilityAngle; //Pocetni kut gledanja
        Random rand;

        int foodNumber; //Pocetni broj vanjskog izvora energije
        double foodEnergy; //Pocetna energija vanjskog izvora
        double foodEnergyLoss; //Gubitak energije vanjskog izvora tokom vremena
        int populationNumber; //Broj jedinki u populaciji

        List<Entity> entitys; //Lista jedinki
        List<Food> food; //Lista izvora energije
        List<double> inputs; //Lista ulaznih vrijednosti neuronskog modela
        Vector2 randomLocation; //Slucajna lokacija za spawn

        int speedOfSimulation; //Brzina simulacije

        List<int> nnDesign; //Dizajn neuronskog modela
        double neuralNetworkMinWeight; //Minimalna vrijednost u neuronskoj mreži
        double neuralNetworkMaxWeight; //Maksimalna vrijednost u neuronskoj mreži
        GeneticAlgorithm ga; //Genetski algoritam

        int geneLength; //Duljina gena u kromosomu
        double mutationRate; //Stopa mutacije

        List<BitArray[][]> firstParentChromosome; //Kromosom prvog roditelja (bez objekta jedinke)
        List<BitArray[][]> secondParentChromosome; //Kromosom drugog roditelja (bez objekta jedinke)
        
        Entity firstParentEntity; //Prvi roditelj tipa jedinke
        Entity secondParentEntity; //Drugi roditelj tipa jedinke

        //Grafika 

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Texture2D entitetTexture;
        Texture2D foodTexture;
        Texture2D dotTexture;
        SpriteFont font;
        SpriteFont statisticsFont;

        Vector2 textInitialOffset; //Pocetni pomak (u blizini jedinki)
        Vector2 chromosomeOffset; //Pomak kromosom
        Vector2 textOffsetY; //Pomak koji daje razmak između dvije linije u odnosu na vrijednost fonta
        Vector2 entitetCenterOffset; //Pomak centra jedinke
        Vector2 foodCenterOffset; //Pomak centra izvora energije
        Vector2 entitetCenter; //Koordinate centra jedinke
        Vector2 foodCenter; //Koordinate centra izvora energije
        Vector2 dotCenter; //Koordinate centra referentne tocke

        float foodScale; //Faktor umanjenja izvora energije

        bool showCromosome = false; //Iscrtavanje kromosoma

        Texture2D backTexture; //Pozadina za iscrtavanje

        //Parametri iscrtavanja kromosoma

        float chromosomeRectangleWidth;

        int iterationsInSimulation;
        List<double> foodEyeValues = new List<double>(); //Vrijednosti ocitanja za izvore energije
        List<double> entityEyeValues = new List<double>(); //Vrijednosti ocitanja za druge jedinke
        List<Vector2> eyeDotReferences = new List<Vector2>(); //Opcine referentne tocke

        List<string> entityInformationStrings; //Informacije o jedinkama
        List<string> simulationInformationStrings; //Informacije o simulaciji

        int currentGeneration, depletedEntitysCount;
        double sumOfEnergyConsumed;

        int numberOfEntityCreated;
        double avgEnergy;

        public Simulation()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            //Postavljanja rezolucije na 1024X768

            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            // ToggleFullScreen switches from the current mode, so the window starts full screen
            // because the default is windowed.
            graphics.ToggleFullScreen();
            graphics.ApplyChanges();

            //Vrijednosti iz masinskog ucenja

            entityEnergy = 500;
            entityMaxEnergy = 5000;
            entityOverFeedingPenalty = 1000;
            entityForwardSpeed = 12;
            entityRotateSpeed = 14;
            entityTimeEnergyLoss = 0.95;

            visibilityRange = 300;
            visibilityAngle = 35;

            foodEatingSpeed = 15;
            entityEatingSpeed = 30;

            foodNumber = 40;
            foodEnergy = 200;
            foodEnergyLoss = 0.2;
            foodScale = 6;

            /*
             * Prvi parametar: Broj ulaza u neuronskom modelu treba da odgovara broju ulaza u simulaciji
             * 3 ulaza - oci za primat informacije o hrani
             * 3 ulaza - oci za primat informacije o drugim jedinkama
             * 1 ulaz - blizina granicama terena
             * 1 ulaz - energija jedinke /MAX
             * Svaki sljedeci parametar, parametar je broja skrivenog sloja
             * 
             * Zadnji parametar - broj izlaza
             * 3 izlaza - odluke u postojecoj simulaciji: rotacija lijevo, rotacija desno, napred
             */

            nnDesign = new List<int>()
            {
                8, //Broj ulaza
                5, //Broj skrivenih ulaza
                3 //Broj izlaza
            };

            neuralNetworkMaxWeight = 4; //Maksimalna vrijednost u neuronskoj mreži
            neuralNetworkMinWeight = -4; //Minimalna vrijednost u neuronskoj mreži

            populationNumber = 50; //Broj jedinki u populaciji
            geneLength = 16; //Duljina gena u segmentu kromosoma
            mutationRate = 0.05; //Stopa mutacije
            // The stop energy is thirty times the maximum energy of one entity.
            simulationStopEnergy = 30 * entityMaxEnergy; //Uvjetuje se zaustavljanjem simulacije uz mogućost nastavka

            sumOfEnergyConsumed = 0;

            startedSimulation = false; //Simulacija nije zapocela
            pausedSimulation = false; //Pauza je false
            eofTrial = false; //Prikaz svih ostalih informacija

            currentGeneration = 0; //Pocinje od 0 generacije
            speedOfSimulation = 1; //Brzina simulacije

            //Offset pomicanje

            textInitialOffset = new Vector2(16, -30);
            chromosomeOffset = new Vector2(-16, 30);
            textOffsetY = new Vector2(0, 12);
            entitetCenterOffset = new Vector2(0, 0);
            foodCenterOffset = new Vector2(0, 0);


            inputs = new List<double>(); //Lista ulaza (za masinsko ucenje)

            entityInformationStrings = new List<string>();
            simulationInformationStrings = new List<string>();

            iterationsInSimulation = 0; 

            //Crtanje

            chromosomeRectangleWidth = 10;

            rand = new Random(); //Nasumicne brojeve

            //Statistika

            numberOfEntityCreated = 0;
            avgEnergy = 0;



            base.Initialize();
        }


        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            font = Content.Load<SpriteFont>("FontSimulacije"); //Font za opce informacije
            statisticsFont = Content.Load<SpriteFont>("StatisticsFont"); //Font za statistiku

            entitetTexture = Content.Load<Texture2D>("Entitet2"); //Tekstura jedinke
            entitetCenterOffset.X = entitetTexture.Width / 2;
            entitetCenterOffset.Y = entitetTexture.Height / 2;

            foodTexture = Content.Load<Texture2D>("food2_alpha"); //Tekstura izvora energije
            dotTexture = Content.Load<Texture2D>("ref_tocka_alpha"); //Tekstura referentne tocke
            foodCenterOffset.X = foodTexture.Width / 2;
            foodCenterOffset.Y = foodTexture.Height / 2;
     
            //Centri

            entitetCenter = new Vector2(entitetTexture.Width / 2, entitetTexture.Height / 2);
            foodCenter = new Vector2(foodTexture.Width / 2, foodTexture.Height / 2);
            dotCenter = new Vector2(dotTexture.Width / 2, dotTexture.Height / 2);

            entitys = new List<Entity>(); //Lista jedinki
            food = new List<Food>(); //Lista izvora hrane

            //Pozadina kromosoma i informacija

            backTexture = new Texture2D (GraphicsDevice, 1, 1);
            backTexture.SetData(new[] { Color.Gray });


            //Terminal

            Terminal.Init(this, spriteBatch, font, GraphicsDevice);
            TerminalSkin skin = new TerminalSkin(
                Color.White, //strana / zaglavlje terminala
                Color.Red, //tekst pri pozivanju funkcija
                new[] { Color.Black, Color.Black, Color.Black, Color.Black }, //tekst / povijest terminala
                1, //boja pozadine
                Color.LightGreen, //boja najavljenog inputa
                Color.LightGreen, //slucaj uspjeha/"Done", // boja
                Color.LightGreen, //greska
                Color.LightGreen, //podatak
                Color.LightGreen, //upozorenje
                Color.LightGreen, Color.LightGreen, Color.Green, Color.LightGreen); //pozadina unosa
            Terminal.SetSkin(skin);
        }

        protected override void UnloadContent()
        {

        }

        protected override void Update(GameTime gameTime)
        {
            iterationsInSimulation = 0; //Broji provedene iteracije u simulaciji

            currentKeyboardState = Keyboard.GetState(); //Trenutni status ulaznih naprava, u ovom slucaju tastature
            if (!Terminal.CheckOpen(Keys.OemTilde, currentKeyboardState))  //Provjera da li se je teminal otvorio
            {
                //Ukoliko se nije otvorio
                currentKeyboardState = CheckKeyboardInput(currentKeyboardState); //provjera unosa preko tastature
            }

            // Each update runs the simulation loop speedOfSimulation times, 1 to 5 set by keys F1
            // to F5.
            if (!pausedSimulation && startedSimulation) //Provjera da li se simulacija ne izvodi
            {
                //Provedba simulacije
                for (int i = 0; i < speedOfSimulation; i++)
                {
                    foreach (var entitet in entitys)
                    {
                        {
                            EntityFeeding(entitet); //Animiranje hranjenja jedinke

                            entitet.EntityPosition = CalculatePositionAdjustment(entitet.EntityPosition);

                            // CalculateInputs also moves energy between entities when one is
                            // within a texture width in front of another, so feeding happens
                            // during input calculation.
                            entitet.ThinkAndAct(CalculateInputs(entitys.IndexOf(entitet), entitet.EntityPosition, entitet.AngleOfMovement));

                            entitet.Energy -= entityTimeEnergyLoss;
                            entitet.EnergyDepleted += entityTimeEnergyLoss;

                        }
                    }
                    // After sorting, entitys[0] and entitys[1] are taken as the two parents, so
                    // everything that picks parents relies on the ordering Entity defines for
                    // Sort.
                    entitys.Sort(); //Sortiranje jedinki po starosti (hvatanje najbolje jedinke)
                    // The run pauses once per trial, when the best entity has consumed more than
                    // simulationStopEnergy, which is 30 * 5000 = 150000 with the starting values;
                    // U then lets it go on.
                    if (!eofTrial && entitys[0].EnergyConsumed > simulationStopEnergy)
                    {
                        foreach (var entitet in entitys)
                        {
                            sumOfEnergyConsumed += entitet.EnergyConsumed; //Suma smanjenja energije svih jedinki
                            
                        }
                        pausedSimulation = true;
                        // The average divides by every entity created since start, not just the
                        // ones alive now; numberOfEntityCreated is not reset by Start or Load.
                        avgEnergy = sumOfEnergyConsumed/numberOfEntityCreated;
                        eofTrial = true;
                    }

                    // The parents are remembered on each step so a new generation can still be
                    // bred after all entities have died and the list is empty.
                    firstParentChromosome = entitys[0].Nn.Chromosome; //Kromosom prvog stvorenja
                    secondParentChromosome = entitys[1].Nn.Chromosome; //Kromosom drugog stvorenja

                    firstParentEntity = entitys[0]; //Prvo stvorenje u listi jedinki
                    secondParentEntity = entitys[1]; //Drugo stvorenje u listi jedinki

                }
                CheckFoodEnergy(); //Pregled energije izvora energije
                // Energy is lowered here a second time per frame, on top of the per-iteration loss
                // above, so each entity loses entityTimeEnergyLoss once more per update regardless
                // of speed.
                CheckEntityEnergy(); //Postivanje zahtava za reprodukciju u slucaju nestanka jedinki

                // This is reached only when every entity died in the same update; normally
                // CheckEntityEnergy replaces each dead entity with a child, keeping the population
                // size.
                if (entitys.Count() == 0) //Ukoliko nema jedinki, stvaram novu populaciju
                {
                    food.Clear(); //Brisanje liste izvora energije
                    CreateNewFood(foodNumber); //Stvaranje novih izvora energije

                    CreateNewGeneration(populationNumber, firstParentChromosome, secondParentChromosome); //Prijenos cromosoma

                    sumOfEnergyConsumed = 0; //Nakon stvaranja nove generacije, suma energije jedinki postavlja se na nulu
                }

            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Beige); 

            //Crtanje elemenata u simulaciji
        
            spriteBatch.Begin();

            float currentFoodScale; //Trenutni faktor umanjenja

            //Prosljedivanje svakog izvora energije te njihova transformacija

            foreach (var f in food)
            {
                currentFoodScale = (float)(f.Energy / foodEnergy * foodScale);
                spriteBatch.Draw(foodTexture, f.FoodPosition, null, Color.White, 0, foodCenter, currentFoodScale, SpriteEffects.None, 1);
            }

            //Prolazak kroz sve elemente jedinki u listi te crtanje

            foreach (var entitet in entitys)
            {
                #region draw_info
                //Crtanje samih jedinki
                spriteBatch.Draw(entitetTexture, entitet.EntityPosition, null, CalculateOverlay(entitet.Energy, entityEnergy, entitet.MeatToVegetableRatio()), MathHelper.ToRadians(entitet.AngleOfMovement), entitetCenter, 1, SpriteEffects.None, 1);



                //Informacije koje se ispisuju zajedno sa jedinkama
                entityInformationStrings.Add(entitet.Energy.ToString("0.0"));
                entityInformationStrings.Add(entitet.EnergyConsumed.ToString("0.0"));


                //Crtanje informacija 
                DrawStrings(entityInformationStrings, spriteBatch, entitet.EntityPosition + textInitialOffset,
                    font, Color.Black);
                entityInformationStrings.Clear();
                #endregion

            }

            //Statistika

            if (!startedSimulation)
                simulationInformationStrings.Add("Press S to start simulation");
            if (pausedSimulation)
                simulationInformationStrings.Add("SIMULATION PAUSED!");

            simulationInformationStrings.Add("Trenutna generacija: " + currentGeneration.ToString()); //Generacija za praćenje (napredak)
            simulationInformationStrings.Add("Suma konzumirane energije:" + sumOfEnergyConsumed.ToString("0.0")); //Povećanje energije
            simulationInformationStrings.Add("Brzina simulacije: " + speedOfSimulation.ToString() + "X"); //Brzinu simulacija
            simulationInformationStrings.Add("Broj stvorenih jedinki: " + numberOfEntityCreated.ToString()); //Ukupni broj stvorennih jedinki

            if (pausedSimulation)
                simulationInformationStrings.Add("Prosjecno konzumirana energija: " + avgEnergy.ToString("0.0")); //Prosjecna energija svih jedinki

            //Crtanje statistike
            DrawStrings(simulationInformationStrings, spriteBatch, Vector2.Zero,
                statisticsFont, Color.Red);

            simulationInformationStrings.Clear();

            //Crtanje kromosoma
            if (entitys.Count > 0 && showCromosome)
                DrawChromosome(spriteBatch,
                    entitys[0].Nn.Chromosome,
                    entitys[0].EntityPosition + chromosomeOffset,
                    chromosomeRectangleWidth);

            spriteBatch.End();

            
            Terminal.CheckDraw(false); //Provjera da li se terminal pokrenuo ili ostao pokrenut; false - information o aplikaciji ne u terminalu
            base.Draw(gameTime);
        }

        //Parametri parametarske forme (tj grafičkog sučelja)
         public string Start(
            int _populationNumber,
            List<int> _nnDesign,
            int _geneLength,
            double _mutationRate)
        {
            //Pokretanje simulacije

            try
            {
                //Provjera validnosti parametara
                if (_populationNumber >= 2 &&
                    _nnDesign.Count >= 2 &&
                    _geneLength > 1 &&
                    _geneLength < 32) //Između 1 i 32, int - najveća bool vrijednost
                {
                    
                    //Rezultat
                    sumOfEnergyConsumed = 0;
                    currentGeneration = 0;
                    depletedEntitysCount = 0;
                    eofTrial = false;

                    populationNumber = _populationNumber;
                    nnDesign = _nnDesign;
                    geneLength = _geneLength;
                    mutationRate = _mutationRate;

                    food.Clear();
                    entitys.Clear();

                    // A new GeneticAlgorithm is built from the passed parameters before entities
                    // are created, because CreateEntity asks it for random chromosomes.
                    ga = new GeneticAlgorithm(populationNumber,
                        nnDesign,
                        geneLength,
                        mutationRate);

                    CreateNewFood(foodNumber);
                    CreateNewEntitys(populationNumber);

                    startedSimulation = true;

                    return "Simulation started!";
                }
                else
                    return "Starting parameters not valid!";
            }
            catch (Exception ex)
            {
                return ex.Message; //Poslatna poruka o gresci
            }
        }

        private KeyboardState CheckKeyboardInput(KeyboardState currentKeyboardState)
        {
            if (currentKeyboardState.IsKeyDown(Keys.Escape))
                Exit();

            //Ubrzanje simulacije

            if (currentKeyboardState.IsKeyDown(Keys.F1))
                speedOfSimulation = 1;
            if (currentKeyboardState.IsKeyDown(Keys.F2))
                speedOfSimulation = 2;
            if (currentKeyboardState.IsKeyDown(Keys.F3))
                speedOfSimulation = 3;
            if (currentKeyboardState.IsKeyDown(Keys.F4))
                speedOfSimulation = 4;
            if (currentKeyboardState.IsKeyDown(Keys.F5))
                speedOfSimulation = 5;
            if (currentKeyboardState.IsKeyDown(Keys.C))
                showCromosome = true;
            if (currentKeyboardState.IsKeyDown(Keys.H))
                showCromosome = false;

            //Pauza

            if (currentKeyboardState.IsKeyDown(Keys.P))
            {
                pausedSimulation = true;
            }
            if (currentKeyboardState.IsKeyDown(Keys.U))
            {
                pausedSimulation = false;
            }
            if (currentKeyboardState.IsKeyDown(Keys.S)) //Pokretanje simulacije
            {
                if (!startedSimulation)
                {
                    //Parametri s kojima se započinje simulacija
                    Start(populationNumber, nnDesign, geneLength, mutationRate);
                }
            }
            return currentKeyboardState;
        }

        private void CheckEntityEnergy()
        {
            //Uvjet reproduciranja dvije jedinke kada je jedanki u listi manji od 2
            
            List<Entity> depletedEntitys = new List<Entity>(); //Lista jedinki sa energijom 0

            //Prolazak kroz pretraženu listu stvorenja 
            foreach (Entity e in entitys)
            {
                iterationsInSimulation++; //za sada nepotrebno
                e.Energy -= entityTimeEnergyLoss; //Gubitak energije proteklog vremena
                
                if (e.Energy < 0)
                {
                    depletedEntitys.Add(e);
                }
            }
            foreach (Entity e in depletedEntitys)
            {
                sumOfEnergyConsumed += e.EnergyConsumed;

                //Stvaranje populacije od dvije jedinke s najvecom energijom

                CreateEntityFromParents(entitys[0].Nn.Chromosome, entitys[1].Nn.Chromosome);
                entitys.Remove(e); //Uklonjenje jedinki
                depletedEntitysCount++;
                // The generation is the number of replaced entities divided by the population
                // size, e.g. 125 deaths with 50 entities gives generation 2.
                currentGeneration = depletedEntitysCount / populationNumber; //Generacije od 0

            }
        }
        private void CheckFoodEnergy()
        {
            //Provjera energije izvora energije 
            
            for (int i = foodNumber - 1; i >= 0; i--) //Prolaz kroz listu izvora, od posljednjeg
            {
                iterationsInSimulation++;
                food[i].Energy -= foodEnergyLoss;
                if (food[i].Energy < 0)
                {
                    food.RemoveAt(i);
                    CreateNewFood(1);
                }
            }
        }
        private void EntityFeeding(Entity e) //Jedinka u simulaciji
        {
            //Provjera energije izvora energije
            
            for (int i = foodNumber - 1; i >= 0; i--)
            {
                iterationsInSimulation++;
                // Eating range is the current food radius, which shrinks as its energy falls
                // (scaled width over two), plus half the entity width; e.g. full food with a
                // texture 4 wide scales to 24 and reaches 12 plus the entity radius.
                if (Vector2.Distance(food[i].FoodPosition, e.EntityPosition) < foodTexture.Width * (food[i].Energy / foodEnergy) * foodScale / 2 + entitetTexture.Width / 2)
                {
                    //Uvjet prosljedivanja energije
                    food[i].Energy -= foodEatingSpeed; //Oduzimanje energije od izvora 
                    e.Energy += foodEatingSpeed; //Prenosenje energije na jedinku
                    
                    e.EnergyConsumed += foodEatingSpeed;
                }
            }

            //Uvjet energije jedinke u odnosu na maksimalnu
            
            if (e.Energy > entityMaxEnergy)
                e.Energy -= entityOverFeedingPenalty;

        }

        
        private void CreateNewFood(int n)
        {
            //Pokretanje izvora energije

            for (int i = 0; i < n; i++)
            {
                // Adding the texture width keeps food away from the left and top edges; positions
                // range from the width up to the viewport width.
                randomLocation = new Vector2(rand.Next(GraphicsDevice.Viewport.Width - foodTexture.Width) + foodTexture.Width, rand.Next(GraphicsDevice.Viewport.Height - foodTexture.Height) + foodTexture.Height);
                food.Add(new Food(foodEnergy, randomLocation));
            }
        }
        private void CreateNewEntitys(int n)
        {
            //Pokretanje jedinki

            for (int i = 0; i < n; i++)
            {
                CreateEntity();
            }
        }
        private void CreateEntity()
        {
            randomLocation = new Vector2(rand.Next(GraphicsDevice.Viewport.Width), rand.Next(GraphicsDevice.Viewport.Height));

            //Nasumicna lokacija

            Entity e = new Entity(randomLocation, rand.Next(360), entityEnergy, entityRotateSpeed, entityForwardSpeed);
            e.Nn = new NeuralNetwork(ga.RandomBitArrayChromosome(), nnDesign, neuralNetworkMinWeight, neuralNetworkMaxWeight);
            entitys.Add(e);
            numberOfEntityCreated++;
        }

        private void CreateEntityFromParents(List<BitArray[][]> firstParent, List<BitArray[][]> secondParent)
        {
            NeuralNetwork nn = new NeuralNetwork(ga.ChildFromParents(firstParent, secondParent),
                nnDesign,
                neuralNetworkMinWeight,
                neuralNetworkMaxWeight);

            // MatrixDesign is set from the same nnDesign passed to the constructor.
            nn.MatrixDesign = nnDesign;

            Vector2 entityLocation = new Vector2(rand.Next(GraphicsDevice.Viewport.Width), rand.Next(GraphicsDevice.Viewport.Height));

            Entity e = new Entity(entityLocation, rand.Next(360), entityEnergy, entityRotateSpeed, entityForwardSpeed);

            e.Nn = nn;

            entitys.Add(e);
            numberOfEntityCreated++;
        }

        public Vector2 CalculateNewPoint(Vector2 position, float angle, double viewDistance)
        {
            //Kalkulacija nove tocke

            Vector2 calculatedPoint = new Vector2();
            // Subtracting 90 degrees makes angle 0 point up on screen, where Y grows downward, so
            // 0 gives a point directly above the position.
            calculatedPoint.X = (float)(Math.Cos(MathHelper.ToRadians(angle - 90)) * viewDistance);
            calculatedPoint.Y = (float)(Math.Sin(MathHelper.ToRadians(angle - 90)) * viewDistance);
            calculatedPoint += position;
            return calculatedPoint;
        }

        public List<double> CalculateInputs(int index, Vector2 position, float currentAngle)
        {
            //Izracunavanje ulaza

            double min = visibilityRange;
            double obstalceProximityValue;
            double energyValue;
            List<double> inputs = new List<double>();

            foodEyeValues.Clear();
            entityEyeValues.Clear();

            //Dopisivanje po tri nule za svako oko

            foodEyeValues.Add(0);
            foodEyeValues.Add(0);
            foodEyeValues.Add(0);
            entityEyeValues.Add(0);
            entityEyeValues.Add(0);
            entityEyeValues.Add(0);

            Vector2 axisPoint = CalculateNewPoint(position, currentAngle, visibilityRange); //Kalkulacija refencne tocke osi jedinke koja ovisi o kutu kretanja
            Vector2 leftEyePoint = CalculateNewPoint(position, currentAngle - visibilityAngle / 2, visibilityRange); //Kalkulacija novih tocaka (lijeva i desna tocka oci)
            Vector2 rightEyePoint = CalculateNewPoint(position, currentAngle + visibilityAngle / 2, visibilityRange);

            //Provjera za sve izvore energije
            for (int i = 0; i < food.Count(); i++)
            {
                if (PointProximityCheck(position, food[i].FoodPosition, visibilityRange))
                {
                    //Sredina
                    if (Math.Abs(AngleFromLine(position, axisPoint, food[i].FoodPosition)) < visibilityAngle / 2)
                        foodEyeValues[0] += food[i].Energy * Math.Pow(visibilityRange - Vector2.Distance(food[i].FoodPosition, position), 2);
                    //Lijevo
                    if (Math.Abs(AngleFromLine(position, leftEyePoint, food[i].FoodPosition)) < visibilityAngle / 2)
                        foodEyeValues[1] += food[i].Energy * Math.Pow(visibilityRange - Vector2.Distance(food[i].FoodPosition, position), 2);
                    //Desno
                    if (Math.Abs(AngleFromLine(position, rightEyePoint, food[i].FoodPosition)) < visibilityAngle / 2)
                        foodEyeValues[2] += food[i].Energy * Math.Pow(visibilityRange - Vector2.Distance(food[i].FoodPosition, position), 2);
                }
            }

            for (int i = 0; i < entitys.Count(); i++)
            {
                // Provjera da indeks nije trenutna jedinka
                if (position != entitys[i].EntityPosition)
                {
                    if (PointProximityCheck(position, entitys[i].EntityPosition, visibilityRange))
                    {
                        //Sredina

                        //Uvjet ocitavanja osi jedinke
                        if (Math.Abs(AngleFromLine(position, axisPoint, entitys[i].EntityPosition)) < visibilityAngle / 2)
                        {
                            // Entity readings grow with distance instead, energy times distance;
                            // all three readings are normalised by their largest one below, so
                            // only their ratios reach the network.
                            entityEyeValues[0] += entitys[i].Energy * Vector2.Distance(entitys[i].EntityPosition, position); //Smanjenje energije druge jedinke

                            //Konzumiranje

                            if (Vector2.Distance(entitys[i].EntityPosition, position) < entitetTexture.Width)
                            {
                                // Energy is taken from the seen entity and given to
                                // entitys[index], so index must be the position of the entity
                                // whose inputs are being built.
                                entitys[index].EnergyFromOtherEntitys += entityEatingSpeed;
                                entitys[index].Energy += entityEatingSpeed;
                                entitys[i].Energy -= entityEatingSpeed;
                                entitys[index].EnergyConsumed += entityEatingSpeed;
                            }
                        }
                        //Lijevo
                        // Uvjet ocitavanja lijeve tocke
                        if (Math.Abs(AngleFromLine(position, leftEyePoint, entitys[i].EntityPosition)) < visibilityAngle / 2) 
                        {
                            entityEyeValues[1] += entitys[i].Energy * Vector2.Distance(entitys[i].EntityPosition, position);

                        }
                        //Desno
                        // Uvjet ocitavanja desne tocke
                        if (Math.Abs(AngleFromLine(position, rightEyePoint, entitys[i].EntityPosition)) < visibilityAngle / 2) 
                        {
                            entityEyeValues[2] += entitys[i].Energy * Vector2.Distance(entitys[i].EntityPosition, position);
                        }
                    }
                }
            }

            //Dodavanje ulaznih vrijednosti u neuroni model
            foreach (Entity e in entitys)
            {
                //Točka od drugih jedinki
                // Izračunava se udaljenost te se provjerava da li važeći indeks odgovara trenutnom indeksu
                double distance = Vector2.Distance(position, e.EntityPosition); 
                // Unlike the eye loop, the nearest-neighbour search skips the current entity by
                // index, so a twin at the same spot gives a distance of zero and a proximity value
                // of 1.
                if (!(index == entitys.IndexOf(e)))
                {
                    //Udaljenost od druge jedinke uvijek mora biti manja od min distance
                    if (min > distance)
                    {
                        min = distance;
                    }
                }
            }
            
            // The proximity input is 0 when no other entity is within visibilityRange and rises to
            // 1 at distance zero, e.g. a neighbour 75 away gives (300 - 75) / 300 = 0.75.
            obstalceProximityValue = (visibilityRange - min) / visibilityRange; //Varijabla udaljnosti, ovisi o min vrijednosti

            double foodMaxValue = foodEyeValues.Max(); //Provjera najveće vrijednosti 

            double entityMaxValue = entityEyeValues.Max(); //Provjera najveće vrijednosti

            // Pozitivna energija
            if (foodMaxValue == 0)
            {
                foodMaxValue = 1;
                for (int j = 0; j < foodEyeValues.Count(); j++) //Definira se svaka vrijednost ulaznog sloja
                {
                    foodEyeValues[j] = 0;
                }
            }
            for (int i = 0; i < foodEyeValues.Count(); i++)
            {
                foodEyeValues[i] = foodEyeValues[i] / foodMaxValue; //Vrijednosti se normaliziraju u _food_ varijabli
                inputs.Add(foodEyeValues[i]); //Normalizirana vrijednost se proslijeđuje ulazima
            }
            // Negativna energija
            if (entityMaxValue == 0)
            {
                entityMaxValue = 1;
                for (int j = 0; j < entityEyeValues.Count(); j++) //Postavljanje na nulu
                {
                    entityEyeValues[j] = 0;
                }
            }
            for (int i = 0; i < entityEyeValues.Count(); i++)
            {
                entityEyeValues[i] = entityEyeValues[i] / entityMaxValue; //Normalizacija vrijednosti
                inputs.Add(entityEyeValues[i]); //Normalizacija predana ulaznim vrijednostima
            }

            // Below 255 energy the input is energy / entityMaxEnergy, at most 0.051 with 5000 max;
            // at 255 and above it jumps to 1.
            if (entitys[index].Energy < 255) //Ukoliko je energija jedinke manja od 255
            {
                energyValue = entitys[index].Energy / entityMaxEnergy; //Računanje energije jedinki u odnosu na maksimalnu vrijednost
            }
            else //Ukoliko energija nije manja od 255
            {
                energyValue = 1; //Njena maksimalna vrijednost
            }

            // Inputs are appended in this order: three food eyes, three entity eyes, proximity,
            // energy; this is the 8 the first nnDesign entry must match.
            inputs.Add(obstalceProximityValue); //Ulazne vrijednosti (u ocima) se prosljeduju iz obstalceProximityValue u inputs
            inputs.Add(energyValue); //Istovjentno kao u gornjem slučaju
            return inputs; //Vraća se lista ulaza
        }

        public bool PointProximityCheck(Vector2 firstPoint, Vector2 secondPoint, double distance)
        {
            //Provjera udaljenosti između dvije točke

            if (Vector2.Distance(firstPoint, secondPoint) < distance)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The result is the plain difference of two Atan2 angles in degrees, not wrapped, so it
        /// can range up to ±360 and callers compare its absolute value against half the view angle.
        /// </summary>
        public float AngleFromLine(Vector2 firstLinePoint, Vector2 secondLinePoint, Vector2 point)
        {
            //Kalkulacija kuta između pravca koji spaja 2 točke te pravca koji spaja točku te jednu od linijskih točaka

            return MathHelper.ToDegrees((float)Math.Atan2(
                secondLinePoint.Y - firstLinePoint.Y,
                secondLinePoint.X - firstLinePoint.X) -
                (float)Math.Atan2(
                point.Y - firstLinePoint.Y,
                point.X - firstLinePoint.X)
                );
        }

        /// <summary>
        /// Position wraps to the opposite edge once it goes past the viewport, so the field behaves
        /// like a torus.
        /// </summary>
        public Vector2 CalculatePositionAdjustment(Vector2 currentPosition)
        {
            //Kalkulacije pomicanja jedinki u smjeru predminutom kutu

            Vector2 newPosition = currentPosition;
            if (currentPosition.X < 0) //Ukoliko je varijabla x manja od 0
                newPosition.X = GraphicsDevice.Viewport.Width; //Mijenja se vrijednost kako bi njena pozicija bila na rubu ekrana
            if (currentPosition.X > GraphicsDevice.Viewport.Width)
                newPosition.X = 0; //Isto kao i u gornjem slučaju
            if (currentPosition.Y < 0)
                newPosition.Y = GraphicsDevice.Viewport.Height;
            if (currentPosition.Y > GraphicsDevice.Viewport.Height)
                newPosition.Y = 0;
            return newPosition; //Vraća se nova pozicija
        }

        public void CreateNewGeneration(int populationNumber, List<BitArray[][]> firstParent, List<BitArray[][]> secondParent)
        {
            currentGeneration++; //Porasta broja generacije
            for (int i = 0; i < populationNumber; i++)
            {
                CreateEntityFromParents(firstParent, secondParent); //Stvaranje populacije od odabira kromosoma roditelja
            }
        }

        public Color CalculateOverlay(double value, double referenceValue, double ratio)
        {
            // The colour blends red for meat and blue for vegetables by the ratio, which is
            // expected between 0 and 1.
            int r = (int)(ratio * 255);
            int b = (int)((1 - ratio) * 255);
            int g, a;
            if (value > referenceValue) //Ukoliko vrijednost nije manja od maks vrijednosti, boja je puna
            {
                g = 255;
                a = 255;
            }
            else
            {
                g = (int)(value / referenceValue * 255); //Kalkulacija vrijednosti
                // Alpha is the square of the energy, so it is already past 255 at 16 energy; the
                // Color constructor limits the value to 255.
                a = (int)Math.Pow(value, 2);
            }
            return new Color(r, g, b, a); //Stvaranje nove boje
        }

        public void DrawStrings(List<string> strings, SpriteBatch sprBatch, Vector2 startLocation, SpriteFont spriteFont, Color color)
        {
        
            Vector2 textWidth; //Vrijednosti za crtanje teksta
            Rectangle area;
            Color backColor = new Color(205, 201, 201, 115);

            for (int i = 0; i < strings.Count; i++)
            {
                textWidth = spriteFont.MeasureString(strings[i]);
                area = new Rectangle(
                    (int)startLocation.X,
                    (int)(startLocation.Y + (spriteFont.LineSpacing * i)),
                    (int)textWidth.X,
                    (int)textWidth.Y);
                sprBatch.Draw(backTexture,
                    area,
                    backColor);
                sprBatch.DrawString(spriteFont, //Crtanje vrijednosti
                    strings[i],
                    new Vector2(startLocation.X, startLocation.Y + (spriteFont.LineSpacing * i)),
                    color);
            }   
        }

        public void DrawChromosome(SpriteBatch sprBatch, List<BitArray[][]> chromosome, Vector2 startLocation, float drawSize)
        {
            //Crtanje kromosoma

            Rectangle rect; //Rectangle
            float offset = 0; //Offset kromosoma
            int alpha; //Alpha vrijednost
            // Layers are drawn as stacked blocks: each weight matrix takes nnDesign[i] rows and
            // nnDesign[i + 1] columns, and offset moves the next block down by the rows already
            // drawn, e.g. 8 rows for the first layer of an 8-5-3 design.
            for (int i = 0; i < nnDesign.Count() - 1; i++) //Prolazak kroz svaki sloj neuronskog modela
            {
                BitArray[][] layerChromosome = chromosome[i]; //Kromosom sloja
                for (int neuronFrom = 0; neuronFrom < nnDesign[i]; neuronFrom++) //Prolazak kroz neuron od 
                {
                    for (int neuronTo = 0; neuronTo < nnDesign[i + 1]; neuronTo++) //Prolazak kroz neuron do
                    {
                        alpha = 255; //Maksimalna vrijednost
                        rect = new Rectangle((int)(startLocation.X + neuronTo * drawSize),
                            (int)(startLocation.Y + (offset * drawSize) + neuronFrom * drawSize),
                            (int)drawSize,
                            (int)drawSize);

                        byte[] colors = GetColorsFromBitArray(layerChromosome[neuronFrom][neuronTo]); //Pretvaranje bit arraya u byte array

                        // The last bit of the gene decides opacity: when it is clear the square is
                        // drawn at alpha 128, otherwise at full 255.
                        if (!layerChromosome[neuronFrom][neuronTo][geneLength - 1])//Ukoliko se na posljednjoj lokaciji tj zadnj smanjuje alpha od 128, dogaza se rjeđe tj blijedi se
                            alpha = 128;

                        sprBatch.Draw(backTexture, rect, new Color(colors[0], colors[1], colors[2], alpha)); //Crtanje od alpha boja (od 0-255 za svaku boju u RGB kombinaciji)
                    }
                }
                offset += nnDesign[i]; //Dodavanje na sljedeći sloj
            }
        }

        //Metoda pretvaranja bit arraya u bajte analiza

        private byte[] GetColorsFromBitArray(BitArray bitArray)
        {
            // Four bytes hold 32 bits; with geneLength 16 only the first two bytes get gene bits
            // and the third stays zero, so the drawn colour has no blue component.
            byte[] colors = new byte[4];
            bitArray.CopyTo(colors, 0);
            return colors;
        }

        //Spremanje simulacije (pozivanje u gui projektu)

        public void Save(string location)
        {
            // The parameter file layout is positional: Load reads the same fields in the same
            // order and with the same types (visibilityAngle and foodScale as float, the rest of
            // the numbers as double, counts as int), so any field added, removed or reordered here
            // must be changed in Load too.
            BinaryWriter writer = new BinaryWriter(File.Open(location + ".parameters.bin", FileMode.Create));
            //Parametri

            writer.Write(entityEnergy);
            writer.Write(entityMaxEnergy);
            writer.Write(entityOverFeedingPenalty);
            writer.Write(entityForwardSpeed);
            writer.Write(entityRotateSpeed);
            writer.Write(entityTimeEnergyLoss);
            writer.Write(visibilityRange);
            writer.Write(visibilityAngle);
            writer.Write(foodEatingSpeed);
            writer.Write(entityEatingSpeed);
            writer.Write(foodNumber);
            writer.Write(foodEnergy);
            writer.Write(foodEnergyLoss);
            writer.Write(foodScale);
            writer.Write(nnDesign.Count());
            for (int i = 0; i < nnDesign.Count(); i++)
            {
                writer.Write(nnDesign[i]);
            }
            writer.Write(neuralNetworkMaxWeight);
            writer.Write(neuralNetworkMinWeight);
            writer.Write(populationNumber);
            writer.Write(geneLength);
            writer.Write(mutationRate);
            writer.Close();

            SavePopulation(location);
            SaveFood(location);
        }

        public void SavePopulation(string location)
        {
            BinaryWriter writer = new BinaryWriter(File.Open(location + ".entitys.bin", FileMode.Create));
            foreach (Entity e in entitys)
            {
                for (int i = 0; i < nnDesign.Count() - 1; i++)
                {
                    for (int j = 0; j < nnDesign[i]; j++)
                    {
                        for (int k = 0; k < nnDesign[i + 1]; k++)
                        {
                            // Each gene is written as one int, so the record per entity is the
                            // number of weights in nnDesign times four bytes, followed by three
                            // floats for X, Y and angle.
                            writer.Write(getIntFromBitArray(e.Nn.Chromosome[i][j][k]));
                        }
                    }
                }
                writer.Write(e.EntityPosition.X);
                writer.Write(e.EntityPosition.Y);
                writer.Write(e.AngleOfMovement);
            }
            writer.Close();
        }

        public string LoadPopulation(string location, int number)
        {
            //Ucitavanje simulacije (pozivanje u gui projeku)

            try
            {
                FileStream stream = new FileStream(location + ".entitys.bin", FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(stream);
                entitys.Clear();
                // The number of entities to read is clamped to between 3 and populationNumber;
                // reading more records than the file holds ends in an exception and its message is
                // returned.
                if (number > populationNumber)
                    number = populationNumber;
                // At least three entities are loaded, so entitys[0] and entitys[1] exist when
                // Update reads the two best parents.
                if (number < 3)
                    number = 3;
                for (int a = 0; a < number; a++)
                {
                    List<BitArray[][]> Chromosome = new List<BitArray[][]>(); //Kromosomi
                    for (int i = 0; i < nnDesign.Count() - 1; i++)
                    {
                        BitArray[][] Layer = new BitArray[nnDesign[i]][]; //Sloj
                        for (int j = 0; j < nnDesign[i]; j++)
                        {
                            Layer[j] = new BitArray[nnDesign[i + 1]]; //Neuron
                            for (int k = 0; k < nnDesign[i + 1]; k++)
                            {
                                // One int is read per gene and cut back to geneLength bits,
                                // matching the single int written per gene by SavePopulation; this
                                // is why geneLength has to stay below 32.
                                BitArray bitArray = new BitArray(new int[] { reader.ReadInt32() }); //Dohvaćanje podataka
                                bitArray.Length = geneLength;
                                Layer[j][k] = bitArray; //Pretvaranje u bit array
                            }
                        }
                        Chromosome.Add(Layer); //Pretvaranje na listu
                    }
                    // The three floats are read in argument order as X, Y and angle, the same
                    // order SavePopulation writes them.
                    Entity e = new Entity(new Vector2(reader.ReadSingle(), reader.ReadSingle()), reader.ReadSingle(), entityEnergy, entityRotateSpeed, entityForwardSpeed);
                    e.Nn = new NeuralNetwork(Chromosome, nnDesign, neuralNetworkMinWeight, neuralNetworkMaxWeight);
                    entitys.Add(e);
                }
                reader.Close();
                stream.Close();
                return ("Entity loading - Success! ");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        public string Load(string location, int number)
        {
            try
            {
                FileStream stream = new FileStream(location + ".parameters.bin", FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(stream);
                //Parametri
                entityEnergy = reader.ReadDouble();
                entityMaxEnergy = reader.ReadDouble();
                entityOverFeedingPenalty = reader.ReadDouble();
                entityForwardSpeed = reader.ReadDouble();
                entityRotateSpeed = reader.ReadDouble();
                entityTimeEnergyLoss = reader.ReadDouble();
                visibilityRange = reader.ReadDouble();
                // visibilityAngle is a float field, so it is stored and read as four bytes, unlike
                // its neighbours.
                visibilityAngle = reader.ReadSingle();
                foodEatingSpeed = reader.ReadDouble();
                entityEatingSpeed = reader.ReadDouble();
                foodNumber = reader.ReadInt32();
                foodEnergy = reader.ReadDouble();
                foodEnergyLoss = reader.ReadDouble();
                // foodScale was written as a float by Save, so ReadSingle is required here;
                // reading a double would shift every later field.
                foodScale = reader.ReadSingle();
                // The layer count comes first and drives how many layer sizes follow; nnDesign is
                // cleared so the loaded design replaces the current one rather than extending it.
                int n = reader.ReadInt32();
                nnDesign.Clear();
                for (int i = 0; i < n; i++)
                {
                    nnDesign.Add(reader.ReadInt32());
                }
                neuralNetworkMaxWeight = reader.ReadDouble();
                neuralNetworkMinWeight = reader.ReadDouble();
                populationNumber = reader.ReadInt32();
                geneLength = reader.ReadInt32();
                mutationRate = reader.ReadDouble();
                reader.Close();
                stream.Close();

                sumOfEnergyConsumed = 0;
                currentGeneration = 0;
                depletedEntitysCount = 0;
                eofTrial = false;

                food.Clear();
                entitys.Clear();

                ga = new GeneticAlgorithm(populationNumber, nnDesign, geneLength, mutationRate);

                CreateNewFood(foodNumber);

                // Population and food are loaded only after the parameters, because both readers
                // size their loops from nnDesign, geneLength and foodNumber that were just read.
                string result = (LoadPopulation(location, number)) + (LoadFood(location));
                // Update needs two parents and foodNumber food sources, so a short or missing file
                // leaves the run stopped.
                startedSimulation = entitys.Count >= 2 && food.Count == foodNumber;
                return result;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public void SaveFood(string location)
        {
            BinaryWriter writer = new BinaryWriter(File.Open(location + ".food.bin", FileMode.Create));
            foreach (Food f in food)
            {
                writer.Write(f.Energy);
                writer.Write(f.FoodPosition.X);
                writer.Write(f.FoodPosition.Y);

            }
            writer.Close();
        }

        public string LoadFood(string location)
        {
            try
            {
                FileStream stream = new FileStream(location + ".food.bin", FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(stream);
                food.Clear();
                // Exactly foodNumber records are read, each a double energy and two float
                // coordinates; a file with fewer records ends in an exception whose message is
                // returned, and the food list is left partly filled.
                for (int i = 0; i < foodNumber; i++)
                    food.Add(new Food(reader.ReadDouble(), new Vector2(reader.ReadSingle(), reader.ReadSingle())));
                stream.Close();
                reader.Close();
                return ("Food loading - Success!");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Copies the bits of a gene into one int; with 16 bit genes the upper bits stay zero.
        /// </summary>
        private static int getIntFromBitArray(BitArray bitArray)
        {
            int[] array = new int[1]; //Prebacivanje bit arraya u integer
            bitArray.CopyTo(array, 0);
            return array[0];
        }
    }
}
