/*
 * Defines the raid tower contracts. The request sends an action code with a free-form Data string.
 * The response describes the raid, its start time, team members with their team state, a pending
 * request, the main enemy and battle progress.
 */
using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class RaidTowerRequest {
        public enum ActionEnum {
            Exit = 0, Inspect, ToggleState, SetSecretCode, InviteToTeam, RemoveFromTeam
        }

        public ActionEnum Action { get; set; }

        /// <summary>
        /// Data is a public field rather than a property, and it holds a single string for every
        /// action.
        /// </summary>
        public string Data;
    }

    [Serializable]
    public class RaidTowerResponse {

        public class PendingRequestDefinition {
            public PendingRequestDefinition() { }

            public int Code { get; set; }
            public string FromId { get; set; }
            public string FromName { get; set; }
        }

        public class TrainerDefinition {
            public enum TeamStateEnum {
                /// <summary>
                /// Waiting is -1, so the default of 0 is None, not Waiting.
                /// </summary>
                Waiting = -1, None = 0, InYourTeam, NotInYourTeam,
            }

            public TrainerDefinition() { }

            public string Id { get; set; }
            public string Name { get; set; }
            public string ProfilePic { get; set; }
            /// <summary>
            /// Level is a string here, as in the battle tower trainer definition.
            /// </summary>
            public string Level { get; set; }
            public TeamStateEnum TeamState { get; set; }
        }

        public class EnemyDefinition {
            public EnemyDefinition() { }

            public string Name { get; set; }
            public int Species { get; set; }
            public bool IsFemale { get; set; }
            public bool IsShiny { get; set; }
            public int Level { get; set; }
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string HexDescription { get; set; }
        public string Background { get; set; }
        public DateTime StartsAt { get; set; }
        public int Totals { get; set; }
        public string SecretCode { get; set; }
        public bool IsTeamLeader { get; set; }
        /// <summary>
        /// Trainers and MainEnemy start as new instances, so a fresh response has an empty team
        /// list and a blank enemy rather than nulls. PendingRequest starts null.
        /// </summary>
        public List<TrainerDefinition> Trainers { get; set; } = new List<TrainerDefinition>();
        public string BattleRefId { get; set; }
        public bool IsStarted { get; set; }
        public PendingRequestDefinition PendingRequest { get; set; }
        public EnemyDefinition MainEnemy { get; set; } = new EnemyDefinition();
    }
}
