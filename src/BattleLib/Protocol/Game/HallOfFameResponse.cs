/*
 * The hall of fame response: an id, name and background with an array of trainer elements. Each
 * element holds points, a time, profile data, battle counts, a rank string and a squad of
 * SquadElement entries. Each squad entry describes a monster by id, species, name, level, shiny
 * flag and sex.
 */
using System;
using BattleLib.Core;

namespace BattleLib.Protocol.Game {

    [Serializable]
    public class HallOfFameResponse {
        public HallOfFameResponse() {
        }

        [Serializable]
        public class Element {
            public Element() {
            }

            /// <summary>
            /// SquadElement uses Monster.SexEnum, so it depends on the core Monster type.
            /// </summary>
            [Serializable]
            public class SquadElement {
                public SquadElement() {
                }

                public string MonsterId { get; set; }
                public int Species { get; set; }
                public string Name { get; set; }
                public int Level { get; set; }
                public bool IsShiny { get; set; }
                public Monster.SexEnum Sex { get; set; }
            }

            public long Points { get; set; }
            public DateTime When { get; set; }
            public string TrainerId { get; set; }
            public string TrainerClass { get; set; }
            public string ProfilePic { get; set; }
            public string OverworldSprite { get; set; }
            public string Name { get; set; }
            public int Level { get; set; }
            public SquadElement[] Squad { get; set; }
            /// <summary>
            /// Victories, losses, escapes, tied and totals are separate ints, and nothing here ties
            /// Totals to their sum.
            /// </summary>
            public int Victories { get; set; }
            public int Losses { get; set; }
            public int Escapes { get; set; }
            public int Tied { get; set; }
            public int Totals { get; set; }
            public string Rank { get; set; }
        }

        public string Id { get; set; }

        public Element[] Trainers {
            get; set;
        }

        public string Name { get; set; }
        public string Background { get; set; }
    }
}
