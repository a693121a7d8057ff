/*
 * Egg that counts walked distance toward a required distance. Distance accrues only while
 * Incubated, and the egg is ready once the done distance reaches the requirement.
 */
using BattleLib.Core.Interface;
using System;

namespace BattleLib.Core.Entities
{
    /// <summary>
    /// Represent an eggs
    /// </summary>
    [Serializable]
    public class Egg : IStorableObject
    {

        public Egg() { }

        public string Id { get; set; }

        public double RequiredDistance { get; set; }

        public double DoneDistance { get; set; }

        public string Species { get; set; }

        public bool Incubated { get; set; }


        /// <summary>
        /// Returns readiness after adding. An egg that is not incubated ignores the distance and
        /// returns false, even if it is already complete.
        /// </summary>
        public bool Increment(double distance)
        {
            if (Incubated)
            {
                DoneDistance += distance;
                return CanBeHatched();
            }
            return false;
        }


        public bool CanBeHatched()
        {
            return DoneDistance >= RequiredDistance;
        }
    }
}
