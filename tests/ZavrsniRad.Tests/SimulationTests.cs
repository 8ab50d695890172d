/*
 * Drives a real Simulation frame by frame through RunOneFrame and reads its private fields by
 * reflection, so the tests depend on field names such as entitys, food and pausedSimulation. Keys
 * are sent by calling the private CheckKeyboardInput with a built KeyboardState, not through an
 * input device. The tests cover starting a run, wrapping at the edges, eating food and other
 * entities, replacing dead entities with children, ending a trial, key commands, checking Start's
 * parameters and a Save/Load round trip. Each test disposes its Simulation before the next one
 * starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ZavrsniRad.Tests
{
    /// <summary>
    /// Runs the real Simulation with its GraphicsDevice (under Xvfb where there is no display),
    /// one Game at a time.
    /// </summary>
    [Collection("Simulation")]
    public class SimulationTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// In MonoGame the first RunOneFrame also runs the Game's initialisation and content
        /// loading. With IsFixedTimeStep off, each frame runs one Update without waiting for or
        /// catching up on a fixed step.
        /// </summary>
        static Simulation NewSimulation()
        {
            var sim = new Simulation { IsFixedTimeStep = false };
            sim.RunOneFrame();
            return sim;
        }

        /// <summary>
        /// GetField gives null for a name that no longer exists, so a renamed field fails here with
        /// a NullReferenceException rather than a clear message.
        /// </summary>
        static T Field<T>(Simulation sim, string name) => (T)typeof(Simulation).GetField(name, Private).GetValue(sim);

        /// <summary>
        /// KeyboardState(key) reports only that one key as down.
        /// </summary>
        static void Press(Simulation sim, Keys key) =>
            typeof(Simulation).GetMethod("CheckKeyboardInput", Private).Invoke(sim, new object[] { new KeyboardState(key) });

        static void Frames(Simulation sim, int n)
        {
            for (int i = 0; i < n; i++)
                sim.RunOneFrame();
        }

        [Fact]
        public void KeySStartsRunWhereEntitiesMoveAndLoseEnergy()
        {
            using var sim = NewSimulation();
            Press(sim, Keys.S);
            var entitys = Field<List<Entity>>(sim, "entitys");
            // Pressing S is expected to start a default run with 50 entities and 40 pieces of
            // food.
            Assert.Equal(50, entitys.Count);
            Assert.Equal(40, Field<List<Food>>(sim, "food").Count);
            var start = entitys.ToDictionary(e => e, e => e.EntityPosition);

            Frames(sim, 5);

            Assert.Equal(50, entitys.Count);
            // A network whose move output is close to 0 may leave its entity standing.
            Assert.True(entitys.Count(e => start[e] != e.EntityPosition) > 25);
            // After 5 frames each entity's EnergyDepleted must be 5 × 0.95, a loss of 0.95 per
            // frame.
            Assert.All(entitys, e => Assert.Equal(5 * 0.95, e.EnergyDepleted, 6));
        }

        [Fact]
        public void PositionsWrapAtTheEdges()
        {
            using var sim = NewSimulation();

            // A coordinate below 0 moves to the far edge, and one above 1024 (x) or 768 (y) moves
            // to 0, while exactly 1024 and 768 stay where they are, so the bounds count as inside
            // the field.
            Assert.Equal(new Vector2(1024, 0), sim.CalculatePositionAdjustment(new Vector2(-1, 769)));
            Assert.Equal(new Vector2(0, 768), sim.CalculatePositionAdjustment(new Vector2(1025, -1)));
            Assert.Equal(new Vector2(1024, 768), sim.CalculatePositionAdjustment(new Vector2(1024, 768)));
        }

        [Fact]
        public void DeadEntitiesAreReplacedByChildrenOfTheTwoFittest()
        {
            using var sim = NewSimulation();
            var design = new List<int> { 8, 5, 3 };
            sim.Start(10, design, 16, 0);
            var entitys = Field<List<Entity>>(sim, "entitys");
            Entity first = entitys[0], second = entitys[1];
            // Giving first an all-ones chromosome and second an all-zeros one makes the origin of
            // each child bit visible, and the large EnergyConsumed values make these two the
            // fittest.
            first.Nn = new NeuralNetwork(GeneticAlgorithmTests.Chromosome(design, 16, true), design, -4, 4);
            second.Nn = new NeuralNetwork(GeneticAlgorithmTests.Chromosome(design, 16, false), design, -4, 4);
            first.EnergyConsumed = 100000;
            second.EnergyConsumed = 90000;

            // Each round pushes the other eight entities' Energy far below zero, so that frame
            // must replace all eight, and the second round also replaces the first round's
            // children.
            for (int round = 0; round < 2; round++)
            {
                foreach (Entity e in entitys.Where(e => e != first && e != second))
                    e.Energy = -1000;
                sim.RunOneFrame();
            }

            Assert.Equal(10, entitys.Count);
            Assert.Contains(first, entitys);
            Assert.Contains(second, entitys);
            // 26 = 10 initial entities + 2 rounds × 8 children.
            Assert.Equal(26, Field<int>(sim, "numberOfEntityCreated"));
            Assert.Equal(1, Field<int>(sim, "currentGeneration"));
            // With no mutation, every child gene is the second parent's zeros up to a point and
            // the first parent's ones after it.
            foreach (Entity child in entitys.Where(e => e != first && e != second))
                foreach (BitArray gene in GeneticAlgorithmTests.Genes(child.Nn.Chromosome))
                {
                    bool[] bits = gene.Cast<bool>().ToArray();
                    // A false first bit means every child gene starts with at least one bit from
                    // the all-zeros parent.
                    Assert.False(bits[0]);
                    Assert.All(bits.SkipWhile(b => !b), Assert.True);
                }
        }

        [Fact]
        public void EntitiesEatFoodAndEmptyFoodIsReplaced()
        {
            using var sim = NewSimulation();
            Press(sim, Keys.S);
            var entitys = Field<List<Entity>>(sim, "entitys");
            var food = Field<List<Food>>(sim, "food");
            Entity eater = entitys[0];
            Food meal = food[0], empty = food[1];
            // Off the field, so no other food is within reach.
            meal.FoodPosition = eater.EntityPosition = new Vector2(-500, -500);
            // An Energy of 0.1 is expected to leave this food emptied within the frame, so it must
            // be removed and replaced, keeping the count at 40.
            empty.Energy = 0.1;

            sim.RunOneFrame();

            // The meal must end at or below 200 - 15 - 0.2 = 184.8, and 1e-9 absorbs
            // floating-point error.
            Assert.True(meal.Energy <= 200 - 15 - 0.2 + 1e-9);
            // Subtracting EnergyFromOtherEntitys leaves only what the eater took from food, which
            // must be exactly 15.
            Assert.Equal(15, eater.EnergyConsumed - eater.EnergyFromOtherEntitys);
            Assert.DoesNotContain(empty, food);
            Assert.Equal(40, food.Count);
        }

        [Fact]
        public void EntityEatsTheEntityInFrontOfIt()
        {
            using var sim = NewSimulation();
            sim.Start(2, new List<int> { 8, 5, 3 }, 16, 0.05);
            var entitys = Field<List<Entity>>(sim, "entitys");
            Entity hunter = entitys[0], prey = entitys[1];
            // The prey is 5 units above the hunter, and at angle 0 the hunter faces up, as the
            // Move test shows, so the prey is straight ahead.
            hunter.EntityPosition = new Vector2(500, 400);
            prey.EntityPosition = new Vector2(500, 395);

            // No frame runs, so the asserts show that CalculateInputs alone is expected to do the
            // eating: it returns 8 inputs with index 3 at 1 and moves 30 energy from prey to
            // hunter, 500 to 530 and 500 to 470.
            List<double> inputs = sim.CalculateInputs(0, hunter.EntityPosition, 0);

            Assert.Equal(8, inputs.Count);
            Assert.Equal(1, inputs[3]);
            Assert.Equal(530, hunter.Energy);
            Assert.Equal(470, prey.Energy);
            Assert.Equal(30, hunter.EnergyFromOtherEntitys);
        }

        [Fact]
        public void TrialEndsWhenBestEntityPassesStopEnergy()
        {
            using var sim = NewSimulation();
            Press(sim, Keys.S);
            var entitys = Field<List<Entity>>(sim, "entitys");
            // One entity is given a fitness just over 30 × 5000 so that the trial must stop in the
            // next frame.
            entitys[0].EnergyConsumed = 30 * 5000 + 1;
            // F5 sets five steps per frame, as F3 sets 3 below, which gives the five steps in the
            // comment further down.
            Press(sim, Keys.F5);

            sim.RunOneFrame();
            var positions = entitys.Select(e => e.EntityPosition).ToList();
            // The trial has already ended in the first frame, so a paused simulation must leave
            // positions unchanged through the second one.
            sim.RunOneFrame();

            Assert.True(Field<bool>(sim, "pausedSimulation"));
            // The single large value spread over 50 entities sets the lower bound for the average.
            Assert.True(Field<double>(sim, "avgEnergy") >= (30 * 5000 + 1) / 50.0);
            // Counted once, though the loop ran on for the rest of the five steps.
            Assert.True(Field<double>(sim, "sumOfEnergyConsumed") < 2 * (30 * 5000 + 1));
            Assert.Equal(positions, entitys.Select(e => e.EntityPosition));

            // U must resume the run, and the next frame moves the entities again.
            Press(sim, Keys.U);
            sim.RunOneFrame();
            Assert.False(Field<bool>(sim, "pausedSimulation"));
            Assert.NotEqual(positions, entitys.Select(e => e.EntityPosition));
        }

        [Fact]
        public void KeysSetSpeedChromosomeAndPause()
        {
            using var sim = NewSimulation();
            Press(sim, Keys.S);
            var entitys = Field<List<Entity>>(sim, "entitys");

            // F3 sets the speed to 3, C turns on showing the chromosome, a frame is drawn with it
            // on, and H turns it off.
            Press(sim, Keys.F3);
            Assert.Equal(3, Field<int>(sim, "speedOfSimulation"));
            Press(sim, Keys.C);
            Assert.True(Field<bool>(sim, "showCromosome"));
            sim.RunOneFrame();
            Press(sim, Keys.H);
            Assert.False(Field<bool>(sim, "showCromosome"));

            // P must freeze positions through one frame, and U must let them change in the next
            // one.
            Press(sim, Keys.P);
            var positions = entitys.Select(e => e.EntityPosition).ToList();
            sim.RunOneFrame();
            Assert.Equal(positions, entitys.Select(e => e.EntityPosition));
            Press(sim, Keys.U);
            sim.RunOneFrame();
            Assert.NotEqual(positions, entitys.Select(e => e.EntityPosition));
        }

        [Fact]
        public void StartChecksItsParameters()
        {
            using var sim = NewSimulation();

            // Start rejects a population of 1, a design with a single layer and 32-bit genes, and
            // none of these may mark the simulation as started.
            Assert.Equal("Starting parameters not valid!", sim.Start(1, new List<int> { 8, 5, 3 }, 16, 0.05));
            Assert.Equal("Starting parameters not valid!", sim.Start(20, new List<int> { 8 }, 16, 0.05));
            Assert.Equal("Starting parameters not valid!", sim.Start(20, new List<int> { 8, 5, 3 }, 32, 0.05));
            Assert.False(Field<bool>(sim, "startedSimulation"));

            Assert.Equal("Simulation started!", sim.Start(20, new List<int> { 8, 6, 3 }, 12, 0.1));
            var entitys = Field<List<Entity>>(sim, "entitys");
            Assert.Equal(20, entitys.Count);
            Assert.All(entitys, e => Assert.Equal(new[] { 8, 6, 3 }, e.Nn.MatrixDesign));
            // Chromosome[1][5][2] is the gene from the sixth hidden neuron to the third output,
            // the last of each layer, so indexing it also confirms the 8-6-3 layout.
            Assert.All(entitys, e => Assert.Equal(12, e.Nn.Chromosome[1][5][2].Count));
            Assert.Equal(0.1, Field<GeneticAlgorithm>(sim, "ga").MutationRate);
            // One frame on the new population must run without throwing.
            sim.RunOneFrame();
        }

        [Fact]
        public void SaveThenLoadBringsTheRunBack()
        {
            // A unique name in the temp folder keeps runs apart, and Save writes several files
            // whose names start with this location and a dot.
            string location = Path.Combine(Path.GetTempPath(), "zavrsni-" + Guid.NewGuid());
            List<(Vector2, float, int[])> savedEntitys;
            List<(double, Vector2)> savedFood;
            using (var sim = NewSimulation())
            {
                sim.Start(20, new List<int> { 8, 6, 3 }, 12, 0.1);
                sim.RunOneFrame();
                sim.Save(location);
                savedEntitys = Field<List<Entity>>(sim, "entitys").Select(Snapshot).ToList();
                savedFood = Field<List<Food>>(sim, "food").Select(f => (f.Energy, f.FoodPosition)).ToList();
            }

            using (var sim = NewSimulation())
            {
                // The fresh Simulation must take its design, gene length, population size and
                // mutation rate from the saved files and not from its own defaults.
                Assert.Equal("Entity loading - Success! Food loading - Success!", sim.Load(location, 20));

                Assert.Equal(new[] { 8, 6, 3 }, Field<List<int>>(sim, "nnDesign"));
                Assert.Equal(12, Field<int>(sim, "geneLength"));
                Assert.Equal(20, Field<int>(sim, "populationNumber"));
                Assert.Equal(0.1, Field<double>(sim, "mutationRate"));
                var entitys = Field<List<Entity>>(sim, "entitys");
                Assert.Equal(savedEntitys.Count, entitys.Count);
                for (int i = 0; i < entitys.Count; i++)
                {
                    // Entities are compared in list order by position, angle and every gene's
                    // bits.
                    var (position, angle, genes) = Snapshot(entitys[i]);
                    Assert.Equal(savedEntitys[i].Item1, position);
                    Assert.Equal(savedEntitys[i].Item2, angle);
                    Assert.Equal(savedEntitys[i].Item3, genes);
                }
                Assert.Equal(savedFood, Field<List<Food>>(sim, "food").Select(f => (f.Energy, f.FoodPosition)));
                sim.RunOneFrame();
                Assert.True(Field<bool>(sim, "startedSimulation"));
            }
            DeleteRun(location);
        }

        static void DeleteRun(string location)
        {
            // Deletes every file in the temp folder whose name is the run's name followed by a dot
            // and any suffix, which covers each file Save wrote.
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(location) + ".*"))
                File.Delete(file);
        }

        /// <summary>
        /// BitArray.CopyTo packs each gene into one int, so genes of up to 32 bits (12 here)
        /// compare as plain numbers.
        /// </summary>
        static (Vector2, float, int[]) Snapshot(Entity e) => (e.EntityPosition, e.AngleOfMovement,
            GeneticAlgorithmTests.Genes(e.Nn.Chromosome).Select(g => { var a = new int[1]; g.CopyTo(a, 0); return a[0]; }).ToArray());

        [Fact]
        public void LoadOfMissingFileReturnsItsError()
        {
            using var sim = NewSimulation();

            string message = sim.Load(Path.Combine(Path.GetTempPath(), "zavrsni-missing"), 10);

            // Loading a location with no files must return an error that names the first file it
            // looks for, the parameters file.
            Assert.Contains("zavrsni-missing.parameters.bin", message);
            Assert.False(Field<bool>(sim, "startedSimulation"));

            // Saved before S, so the population file holds no entity.
            string location = Path.Combine(Path.GetTempPath(), "zavrsni-" + Guid.NewGuid());
            sim.Save(location);
            // Loading a save with no entities must not report entity success, must leave the run
            // unstarted, and must still let the next frame run.
            Assert.DoesNotContain("Entity loading - Success!", sim.Load(location, 10));
            Assert.False(Field<bool>(sim, "startedSimulation"));
            sim.RunOneFrame();
            DeleteRun(location);
        }
    }
}
