/*
 * Checks two behaviours of Entity: that List.Sort puts the fittest entity first, and that Move
 * steps along an angle measured clockwise from up, with y growing downward as on screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZavrsniRad.Tests
{
    public class EntityTests
    {
        /// <summary>
        /// Every entity built here shares the same constructor arguments, so only the two energy
        /// counters can make the sort tell them apart.
        /// </summary>
        static Entity WithEnergy(double consumed, double fromOthers) =>
            new Entity(Vector2.Zero, 0, 500, 14, 12) { EnergyConsumed = consumed, EnergyFromOtherEntitys = fromOthers };

        [Fact]
        public void SortPutsFittestFirst()
        {
            Entity plantEater = WithEnergy(100, 0);
            Entity hunter = WithEnergy(100, 30);
            Entity hungry = WithEnergy(0, 60);
            var entitys = new List<Entity> { hungry, plantEater, hunter };

            entitys.Sort();

            // The expected order fits the sums of the two counters: hunter 100 + 30 = 130,
            // plantEater 100, hungry 0 + 60 = 60.
            Assert.Equal(new[] { hunter, plantEater, hungry }, entitys);
        }

        [Fact]
        public void MoveFollowsTheAngleClockwiseFromUp()
        {
            var up = new Entity(new Vector2(100, 100), 0, 500, 14, 10);
            var right = new Entity(new Vector2(100, 100), 90, 500, 14, 10);

            up.Move(1);
            right.Move(0.5);

            // Both entities get 10 as the last constructor argument, and the expected shifts, 10
            // up for Move(1) at angle 0 and 5 right for Move(0.5) at angle 90, each equal 10 times
            // the Move argument.
            Assert.Equal(100, up.EntityPosition.X, 3);
            Assert.Equal(90, up.EntityPosition.Y, 3);
            Assert.Equal(105, right.EntityPosition.X, 3);
            Assert.Equal(100, right.EntityPosition.Y, 3);
        }
    }
}
