/*
 * Holds one food item's position and energy amount as plain settable values; the constructor takes
 * the energy first, then the position.
 */
using Microsoft.Xna.Framework;

namespace ZavrsniRad
{
    class Food
    {
        Vector2 foodPosition;
        double _energy;
        public Vector2 FoodPosition { get => foodPosition; set => foodPosition = value; }
        public double Energy { get => _energy; set => _energy = value; }

        public Food(double energy, Vector2 _position)
        {
            Energy = energy;
            FoodPosition = _position;
        }
    }
}
