using System;

namespace BattleLib.Core
{
    /// <summary>
    /// Ability of a monster
    /// </summary>
    [Serializable]
    public class Ability
    {
        /// <summary>
        /// Monster ability; described by name, tag and text.
        /// </summary>
        public Ability() { }


        public string Name { get; set; }
        public string TagName { get; set; }
        public string Description { get; set; }
    }
}
