/*
 * Stored badge record with gym and location details; identity rests on Name alone, and Equals and
 * GetHashCode agree on that.
 */
using System;
using BattleLib.Core.Interface;

namespace BattleLib.Core
{
    [Serializable]
    public class Badge : IStorableObject
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime AcquiredTime { get; set; }

        public string PictureUrl { get; set; }

        public int Level { get; set; }

        public string GymName { get; set; }

        public string GymBoss { get; set; }

        public string GymId { get; set; }

        // Geo
        public string Country { get; set; }

        public string Region { get; set; }

        public string Province { get; set; }

        public override string ToString()
        {
            return "Badge@" + Name;
        }


        /// <summary>
        /// Hashes "Badge@" plus Name, so badges with equal Names hash alike, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // Exact type match: an instance of a subclass never equals a Badge, even with the same
            // Name.
            if (obj.GetType() != typeof(Badge))
                return false;

            Badge m = obj as Badge;
            if ((Object)m == null)
                return false;

            return (m.Name == Name);
        }
    }
}
