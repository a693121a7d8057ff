/*
 * Defines the battle tower contracts: a request with an action code and a flag, and a response
 * bundling a hall of fame, totals and matchmaking state.
 */
using System;

using BattleLib.Protocol.Game;

namespace BattleLib.Protocol.Game {

    [Serializable]
    public class BattleTowerRequest {
        /// <summary>
        /// Exit is 0, so a request with no action set reads as Exit.
        /// </summary>
        public enum ActionEnum {
            Exit = 0, Inspect, Matchmaking, StopMatchmakimg, AcceptMatchmakingInvite, RefuseMatchmakingInvite, ToggleSubscription
        }

        public ActionEnum Action { get; set; }

        public bool EnableRealTrainers { get; set; }
    }

    [Serializable]
    public class BattleTowerResponse {
        /// <summary>
        /// TrainerDefinition carries Level as a string rather than a number.
        /// </summary>
        public class TrainerDefinition {
            public TrainerDefinition() { }

            public string Name { get; set; }
            public string ProfilePic { get; set; }
            public string Level { get; set; }
        }

        public BattleTowerResponse() {
        }

        public HallOfFameResponse HallOfFame { get; set; }
        public int Totals { get; set; }
        /// <summary>
        /// Quando em matchmaking
        /// </summary>
        public string MatchmakingId { get; set; }
        /// <summary>
        /// Quando em matchmaking
        /// </summary>
        public bool IsRealPlayer { get; set; }
        /// <summary>
        /// IsMatchmaking and IsSubscriber are ints rather than bools, so callers compare them
        /// against numeric values.
        /// </summary>
        public int IsMatchmaking { get; set; }
        public string MatchmakingBattleRefId { get; set; }
        public int IsSubscriber { get; set; }
        public bool AwaitingMatch { get; set; }
    }
}
