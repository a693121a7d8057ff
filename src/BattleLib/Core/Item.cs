using BattleLib.Core.Interface;
using System;

namespace BattleLib.Core
{
    /// <summary>
    /// Identifies a thing in a shared static way
    /// </summary>
    [Serializable]
    public class Item : IStorableObject
    {

        public string Id { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Unknow is -1, outside the 0–5 rarity scale; Legendary jumps to 99.
        /// </summary>
        public ItemRarityLevel Rarity { get; set; } = ItemRarityLevel.Unknow;

        public bool Holdable { get; set; }
        public uint MaxQuantity { get; set; }

        /// <summary>
        /// Wether this item can be used while battling
        /// </summary>
        public bool UsableInBattle { get; set; }

        public bool UsableOutside { get; set; }

        public TargetTypeEnum TargetType { get; set; }

        public CategoryEnum Category { get; set; }

        /// <summary>
        /// Price used when none is given.
        /// </summary>
        public float BasePrice { get; set; } = 500F; //When not specified

        public bool Sellable { get; set; } = true;

        /// <summary>
        /// the quantity is taken from inventory if item is used
        /// -1 means infinite use (Bicicle f.ex.)
        /// olny values 1 and -1 is supported at the moment
        /// </summary>
        public int Consumable { get; set; } = 1;

        public enum ItemRarityLevel
        {
            /// <summary>
            /// Unknow value
            /// </summary>
            Unknow = -1,
            /// <summary>
            /// This kind of item can be foundm many times and in any place;
            /// </summary>
            VeryCommon = 0,
            /// <summary>
            /// This item has a common rarity and can be found in place
            /// </summary>
            Common = 1,
            /// <summary>
            /// Item rarity is uncommon, this type of item is not very easy to find.
            /// </summary>
            Uncommon = 2,
            /// <summary>
            /// Item can be found here and there but on less frequently and on specific kind of place
            /// </summary>
            Rare = 3,
            /// <summary>
            /// Item is really hard to add
            /// </summary>
            SuperRare = 4,
            /// <summary>
            /// Item is one of the best if not the exact best (Also very difficult to found).
            /// </summary>
            Epic = 5,
            /// <summary>
            /// Item is one of the very few cases that never appear, it excist but for now is lime a "god thing"
            /// </summary>
            Legendary = 99
        }

        public enum CategoryEnum
        {
            Generic,
            Capture,
            Moves,
            Quests,
            Specials
        }

        public enum TargetTypeEnum
        {
            None, OwnerTrainer, OwnedMonster, OwnedSquad, EnemyMonster
        }

        /// <summary>
        /// Base items return false; subclasses may override this.
        /// </summary>
        public virtual bool CanBeUsedOnlyOnAlive()
        {
            return false;
        }
    }
}
