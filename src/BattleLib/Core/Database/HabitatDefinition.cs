/*
 * Names a habitat; two definitions are equal when their Names match.
 */
using System;

namespace BattleLib.Core.Database
{
    [Serializable]
    public class HabitatDefinition
    {
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null || !(obj is HabitatDefinition))
            {
                return false;
            }

            // Return true if the fields match:
            HabitatDefinition other = (HabitatDefinition)obj;
            if (other.Name == Name)
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // XORs the character codes, so order is lost and "ab" hashes like "ba"; null and
                // empty Names both give 0. Equal Names always give equal hashes, which keeps it
                // consistent with Equals.
                int hash = 0;

                if (!string.IsNullOrEmpty(Name))
                    foreach (var b in Name)
                        hash ^= b;

                return hash;
            }
        }

    }
}
