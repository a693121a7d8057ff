/*
 * Defines the dungeon contracts. The request picks an action by RequestEnum and names a code, room
 * and target. The response returns a result code, any new battle id, the enemy trainers and items
 * in the dungeon, a room count and an exit flag.
 */
using System;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class DungeonStateRequest {
        public DungeonStateRequest() {
        }

        /// <summary>
        /// Info is 0, so a request left unset asks for information.
        /// </summary>
        public enum RequestEnum {
            Info = 0,
            InviteToBattle,
            PickItem,
            SaveState,
            Exit,
        }

        /// <summary>
        /// Code starts empty rather than null, so it serializes as an empty string when never
        /// assigned.
        /// </summary>
        public string Code { get; set; } = String.Empty;
        public RequestEnum Request { get; set; }
        public int Room { get; set; }
        public string Target { get; set; }
    }

    [Serializable]
    public class DungeonStateResponse {
        public DungeonStateResponse() {
        }

        /// <summary>
        /// Unknow is 0 and OK is 4, so a default response does not read as success.
        /// </summary>
        public enum ResultEnum {
            Unknow = 0, AlreadyInBattle, MissingMinion,
            NeedWait, OK, NeedHeals,
        }

        [Serializable]
        public class TrainersInDungeon {
            public TrainersInDungeon() {
            }

            /// <summary>
            /// ColorHex and Battlefield have defaults, while the other strings start null.
            /// </summary>
            public string ColorHex { get; set; } = "#FFF";
            public string Battlefield { get; set; } = "Cave";
            public string Id { get; set; }
            public string Name { get; set; }
            public string OverworldSprite { get; set; }
            public string ProfilePic { get; set; }
            public bool WinnedAgaints { get; set; }
            public bool PossibleBoss { get; set; }
            public TimeSpan WaitFor { get; set; }
            public string Description { get; set; }
        }

        [Serializable]
        public class ItemInDungeon {
            public ItemInDungeon() {
            }

            public string Id { get; set; }
            public string Name { get; set; }
            public string Icon { get; set; }
        }

        public ResultEnum Result { get; set; }
        public String NewBattleId { get; set; }
        public String Name { get; set; }
        public int Level { get; set; }
        public TrainersInDungeon[] Enemies { get; set; }
        public ItemInDungeon[] Items { get; set; }
        public int TotalRooms { get; set; }
        public byte ShouldExit { get; set; }
    }
}
