/*
 * Simulates a creature whose neural network turns sensor inputs into turning and forward movement,
 * while energy counters feed a fitness score. ThinkAndAct runs the network and passes its outputs
 * to the rotate and move methods, which update the shared angle and position. CompareTo ranks
 * entities by fitness, highest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZavrsniRad
{
    class Entity : IComparable
    {
        NeuralNetwork _nn;

        double _energyConsumed;
        double _energyDepleted;
        List<double> outputs;
        public NeuralNetwork Nn { get => _nn; set => _nn = value; }
        public double EnergyConsumed { get => _energyConsumed; set => _energyConsumed = value; }
        public double EnergyDepleted { get => _energyDepleted; set => _energyDepleted = value; }
        double _energyFromOtherEntitys;
        float pocetniKut;
        float _angleOfMovement;
        public double EnergyFromOtherEntitys { get => _energyFromOtherEntitys; set => _energyFromOtherEntitys = value; }
        /// <summary>
        /// Fitness is total consumed energy times one more than energy from other entities. For
        /// example, 10 consumed and 2 from others scores 30, and an entity that consumed nothing
        /// scores 0.
        /// </summary>
        public double Fitness {
            get {
                return (EnergyFromOtherEntitys+1)*EnergyConsumed;
            }
        }
        public double Energy { get => _energy; set => _energy = value; }

        /// <summary>
        /// The C# remainder keeps the sign, so turning left past zero gives angles such as -30
        /// rather than 330.
        /// </summary>
        public float AngleOfMovement { get => _angleOfMovement; set { _angleOfMovement = value % 360; } }


        Vector2 pomak;
        double _energy;

        double _rotatingSpeed;
        double _forwardSpeed;
        Vector2 _EntityPosition;

        public Vector2 EntityPosition { get => _EntityPosition; set => _EntityPosition = value; }

        /// <summary>
        /// This writes the backing field because Vector2 is a struct, and assigning X through the
        /// property would only change a copy.
        /// </summary>
        public void PozicijaX(float x)
        {
            _EntityPosition.X = x;
        }
        public void PozicijaY(float y)
        {
            _EntityPosition.Y = y;
        }

        public Entity(Vector2 pozicija, float kut, double energy,double rotatingSpeed, double forwardSpeed)
        {
            EnergyFromOtherEntitys = 0;
            EnergyConsumed = 0;
            EnergyDepleted = 0;
            _rotatingSpeed = rotatingSpeed; _forwardSpeed = forwardSpeed;
            _energy = energy;
            outputs = new List<double>();
            _EntityPosition = pozicija;
            AngleOfMovement = kut;
            pocetniKut = kut;
        }
        public double MeatToVegetableRatio()
        {
            // When EnergyConsumed is zero, this double division gives NaN or infinity rather than
            // throwing.
            return EnergyFromOtherEntitys/EnergyConsumed;
        }
        public void RotateRight(double input)
        {
            AngleOfMovement += (float)(input*_rotatingSpeed);
        }
        public void RotateLeft(double input)
        {
            AngleOfMovement -= (float)(input*_rotatingSpeed);

        }
        public void Move(double input)
        {
			// The 90-degree offset makes angle 0 move along (0, -1) and angle 90 along (1, 0); the
			// step length is forward speed times input.
			pomak.X = (float)(Math.Cos(MathHelper.ToRadians(AngleOfMovement - 90)) * _forwardSpeed * input);
			pomak.Y = (float)(Math.Sin(MathHelper.ToRadians(AngleOfMovement - 90)) * _forwardSpeed * input);
			EntityPosition += pomak;
        }
        /// <summary>
        /// Nn must be set before calling, and any output count other than three leaves the entity
        /// unchanged. Both rotations apply, so the net turn is (outputs[0] - outputs[1]) times the
        /// rotating speed.
        /// </summary>
        public void ThinkAndAct(List<double> inputs)
        {
            outputs = Nn.CalculateOutput(inputs);

            if (outputs.Count() == 3)
            {
                RotateRight(outputs[0]);
                RotateLeft(outputs[1]);
                Move(outputs[2]);
            }
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return -1; else 
            {
                Entity otherEntity = obj as Entity;
                if (otherEntity != null)
                    return otherEntity.Fitness.CompareTo(Fitness);
                else
                    throw new ArgumentException("Object is not a Entity");
            }
        }
    }
}
