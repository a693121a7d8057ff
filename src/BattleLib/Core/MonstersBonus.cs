/*
 * Bonus tied to a set of element ids, with fractional and constant experience bonuses and constant
 * per-stat bonuses held as public fields.
 */
using System;

namespace BattleLib.Core
{
    [Serializable]
    public class MonstersBonus
    {
        public int[] ElementsId { get; set; }
        public string Description { get; set; }
        public float ExpBonus { get; set; }
        public int ConstExpBonus { get; set; }
        public int ConstAttack;
        public int ConstDefense;
        public int ConstSpecialAttack;
        public int ConstSpecialDefense;
        public int ConstSpeed;
    }
}
