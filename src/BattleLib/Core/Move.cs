using System;

namespace BattleLib.Core
{
    /// <summary>
    /// Move starts with 35 PP and 35 MaxPP.
    /// </summary>
    [Serializable]
    public class Move : Entity
    {
        public int Power { get; set; }

        public float Accurancy { get; set; }

        public string Description { get; set; }

        public Element Element { get; set; }

        public CategoryEnum Category { get; set; }

        public float CriticalRate { get; set; }

        private int pp = 35;

        private int maxpp = 35;

        public int MaxPP
        {
            get { return maxpp; }
            set
            {
                // Lowering MaxPP does not clamp the current Pp; that happens only when Pp is next
                // set.
                maxpp = value;
            }
        }


        public int Pp
        {
            get { return pp; }
            set
            {
                // Clamped to 0..MaxPP; for example, with MaxPP 35, setting 40 stores 35 and
                // setting -3 stores 0.
                pp = value;
                if (pp > maxpp)
                    pp = maxpp;
                if (pp < 0)
                    pp = 0;
            }
        }

        public int Priority { get; set; }

        public TargetEnum Target { get; set; }

        public enum CategoryEnum
        {
            Physical, Special, Status
        }

        /// <summary>
        /// Target enum on when an attack should be used
        /// </summary>
        public enum TargetEnum
        {
            /// <summary>
            /// Chose one enemy when using
            /// </summary>
            OneEnemy,
            /// <summary>
            /// Chose one ally when using
            /// </summary>
            OneAlly,
            /// <summary>
            /// Do Damage passively to ALL enemies presents (No choose)
            /// </summary>
            AllEnemies,
            /// <summary>
            /// Heal passively to ALL allies presents (No choose)
            /// </summary>
            AllAllies,
            /// <summary>
            /// All and User carry no description.
            /// </summary>
            All,
            User
        }
    }
}
