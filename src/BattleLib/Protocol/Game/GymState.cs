/*
 * Defines the gym contracts, which follow the dungeon ones. The request chooses an action and
 * names a code, level, target and room. The response returns a result code, a new battle id, enemy
 * trainers, a battlefield and a payout request.
 */
using System;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class GymStateRequest {
        /// <summary>
        /// Code is set to empty in the constructor, so it is not null unless assigned null.
        /// </summary>
        public GymStateRequest() {
            Code = String.Empty;
        }

        public enum RequestEnum {
            Info = 0,
            InviteToBattle,
            HallOfFame,
            Exit,
            SaveState,
        }

        public RequestEnum Request { get; set; }
        public string Code { get; set; }
        public int Level { get; set; }
        public string Target { get; set; }
        public int Room { get; set; }
    }

    [Serializable]
    public class GymStateResponse {
        public GymStateResponse() {
        }

        /// <summary>
        /// Unknow is 0 and OK is 4, while NeedLevels and NoFields extend the dungeon result list.
        /// </summary>
        public enum ResultEnum {
            Unknow = 0, AlreadyInBattle, MissingMinion,
            NeedWait, OK, NeedHeals, NeedLevels, NoFields,
        }

        [Serializable]
        public class TrainersInGym {
            public TrainersInGym() {
            }

            public string Id { get; set; }
            public string Name { get; set; }
            public string OverworldSprite { get; set; }
            public string ProfilePic { get; set; }
            public bool WinnedAgaints { get; set; }
            public bool PossibleBoss { get; set; }
            public TimeSpan WaitFor { get; set; }
            public string Battlefield { get; set; }
        }

        public ResultEnum Result { get; set; }
        public String NewBattleId { get; set; }
        public String Name { get; set; }
        public int Level { get; set; }
        public TrainersInGym[] Enemies { get; set; }
        public String Battlefield { get; set; }
        /// <summary>
        /// ShouldExit is an int here, unlike the byte in the dungeon response.
        /// </summary>
        public int ShouldExit { get; set; }
        public PayoutInformationRequest PayoutInformationRequest { get; set; }
    }
}
