/*
 * The evolution response, describing the current form by name, sprite number and shiny and female
 * flags, plus an array of possible next forms.
 */
using System;

namespace BattleLib.Protocol.Game {

    [Serializable]
    public class EvolutionStateResponse {
        public EvolutionStateResponse() {
        }

        /// <summary>
        /// NextState repeats the parent's four display fields.
        /// </summary>
        public class NextState {
            public NextState() { }

            public string Name { get; set; }
            public int Sprite { get; set; }
            public bool IsShiny { get; set; }
            public bool IsFemale { get; set; }
        }

        public string Name { get; set; }
        public int Sprite { get; set; }
        public bool IsShiny { get; set; }
        public bool IsFemale { get; set; }
        public NextState[] Nexts { get; set; }
    }
}
