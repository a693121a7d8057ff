using System;
using System.Collections.Generic;
using BattleLib.Core;
using BattleLib.Core.Database;

namespace BattleLib.Core.Database
{
    /// <summary>
    /// Species template from which monsters are built.
    /// </summary>
    [Serializable]
    public class MonsterDefinition : Entity
    {
        public Element[] Elements { get; set; }
        public Stats BaseStats { get; set; }
        public List<LearningDefinition> LearningDefinitions { get; set; }
        public List<EvolutionDefinition> EvolutionDefinition { get; set; }
        /// <summary>
        /// The more is high the more is possible to found it.
        /// 1 seems to be a desiderable value
        /// </summary>
        public float RarityValue { get; set; }
        /// <summary>
        /// Represents position where it is possible to found the monster
        /// </summary>
        public HabitatDefinition Habitat { get; set; }
        /// <summary>
        /// In percentual (0 to 1) &lt; 0 ==> Only Male ; 0-1 ==> mix of male and female
        /// </summary>
        public float Sex { get; set; }

        /// <summary>
        /// Weight in Kg
        /// </summary>
        public float Weight { get; set; }
    }
}
