/*
 * Owned monster instance built on Entity, with species, level and experience, moves, current and
 * base stats, statuses, elements, held item, trainer history, ability and sex. It adds an
 * experience curve and a minimum weight.
 */
using BattleLib.Core.Interface;
using System;
using System.Collections.Generic;

namespace BattleLib.Core
{
    [Serializable]
    public class Monster : Entity
    {
        public Monster() { }

        /// <summary>
        /// Avaible evolutions for me
        /// </summary>
        public List<int> AvailableEvolutions
        { get; set; }

        /// <summary>
        /// Special identifier for special species
        /// </summary>
        public int Species { get; set; }

        public int SpriteIndex { get; set; }

        public int Level { get; set; }

        public long TotalExp { get; set; }

        /// <summary>
        /// Total experience for level n is floor((1.2n³ − 15n² + 100n − 140) / 2). For n = 10 that
        /// is floor(560 / 2) = 280, and for n = 1 it is floor(−26.9) = −27. The method does not
        /// read Level or TotalExp.
        /// </summary>
        public long GetTotalExpForLevel(int n)
        {
            return (long)Math.Floor((1.2 * Math.Pow(n, 3) - 15 * n * n + 100 * n - 140) / 2);
        }


        public List<Move> Moves { get; set; }

        public Stats Stats { get; set; }

        public Stats BaseStats { get; set; }

        public Status Status { get; set; }

        public List<Status> VolatileStatus { get; set; }

        public Element[] Elements { get; set; }


        /// <summary>
        /// In Kg
        /// </summary>
        public float Weight
        {
            get { return _weight; }
            set
            {
                // Clamps to at least 0.1 kg, so setting 0 or −5 stores 0.1. Until the setter runs,
                // the backing field stays 0.
                _weight = Math.Max(0.1f, value);
            }
        }

        private float _weight;


        public Item HeldItem { get; set; }

        /// <summary>
        /// Monster is shiny (Usual shine: 1/8192)
        /// </summary>

        public bool IsShiny { get; set; }

        public List<AcquiredInformation> RefTrainersHistory { get; set; }


        public Ability Ability { get; set; }

        public enum SexEnum
        {
            Unknow, Male, Female
        }
        public SexEnum Sex { get; set; }
    }
}
