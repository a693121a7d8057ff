/*
 * Element mastery experience and levels, plus trainer class and bonus data. A static table of
 * cumulative experience thresholds is built once. GetLevel, GetTotalExpForLevel and Increment all
 * read that table against the per-element totals in Elements, so Elements must hold an entry for
 * every element index passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BattleLib.Protocol.UserIdentity
{
    [Serializable]
    public class ElementMastery
    {
        private const int MAX_LEVEL = 10;
        /// <summary>
        /// Indexed by element id and holding accumulated experience. It is null until assigned, and
        /// every method that takes an element index reads it.
        /// </summary>
        public List<int> Elements;

        /// <summary>
        /// Each step adds i*100, giving thresholds 0, 100, 300, 600, 1000, 1500, 2100, 2800, 3600
        /// and 4500 for levels 1 to 10.
        /// </summary>
        static ElementMastery()
        {
            ExpForLevel = new int[MAX_LEVEL];

            ExpForLevel[0] = 0;
            for(int i = 1; i < ExpForLevel.Length;i++)
            {
                ExpForLevel[i] = ExpForLevel[i - 1] + i * 100;
            }
        }

        public static int[] ExpForLevel { get; private set; }

        /// <summary>
        /// Scans thresholds from the top and returns the first one not above the element's
        /// experience, plus one. With 350, the first match is 300 at index 2, so the level is 3.
        /// Negative experience matches nothing, gives 0, and is reported as level 1.
        /// </summary>
        public int GetLevel(int e)
        {
            int line = 0;
            for (int i = ExpForLevel.Length - 1; i >= 0; i--)
            {
                if (Elements[e] >= ExpForLevel[i])
                {
                    line = i + 1;
                    break;
                }
            }

            return line == 0 ? 1 : line;
        }

        /// <summary>
        /// Takes a level from 1 upwards; l = 0 indexes -1 and throws. Values above 10 are capped at
        /// 10, so the result is at most 4500.
        /// </summary>
        public int GetTotalExpForLevel(int l)
        {

            if (l > ExpForLevel.Length)
                l = ExpForLevel.Length;

            return ExpForLevel[l - 1];
        }

        /// <summary>
        /// Returns whether the level changed. Starting at 250 (level 2) and adding 100 gives 350
        /// (level 3), so the result is true. A negative Exp can lower the level and also return
        /// true.
        /// </summary>
        public bool Increment(int e,int Exp)
        {
            var oldLevel = GetLevel(e);
            // The experience goes to element e and is capped at the last level's threshold.
            Elements[e] += Exp;

            // The cap at 4500 keeps GetLevel at 10 or below however much experience is added.
            if (Elements[e] >= ExpForLevel.Last())
                Elements[e] = ExpForLevel.Last();

            return this.GetLevel(e) != oldLevel;
        }
    }

    [Serializable]
    public class MonstersBonus
    {
        /// <summary>
        /// Element ids this bonus applies to. The flat stat boosts below are public fields rather
        /// than properties.
        /// </summary>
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

    [Serializable]
    public class TrainerClass
    {
        public string InternalName { get; set; }
        
        public string Name { get; set; }
        
        public MonstersBonus[] Bonus { get; set; }
        
        public int Level { get; set; }
    }
}
