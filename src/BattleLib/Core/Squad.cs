/*
 * Ordered monster ids forming a trainer's squad, where list position is the slot.
 */
namespace BattleLib.Core
{
    /// <summary>
    /// List that holds the monsters in trainer squad
    /// </summary>
    [System.Serializable]
    public class Squad : System.Collections.Generic.List<System.String>
    {
        public Squad()
        { }

        /// <summary>
        /// Swaps rather than inserts: for [a, b, c], moving c to slot 0 gives [c, b, a]. An absent
        /// id, or a destination at or past Count, returns false and changes nothing.
        /// </summary>
        public bool MoveMonstersAtSlot(string MonstersId, int DestinationSlot)
        {
            if (!Contains(MonstersId))
                return false;

            int currentSlot = FindIndex(m => m == MonstersId);

            if (currentSlot == -1)
                return false;
            if (DestinationSlot < Count)
            {
                this[currentSlot] = this[DestinationSlot];
                this[DestinationSlot] = MonstersId;
                return true;
            }

            return false;
        }
    }
}
