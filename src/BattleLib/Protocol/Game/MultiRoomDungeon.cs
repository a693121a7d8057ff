/*
 * Defines the multi-room dungeon contracts. The request selects Info, Move, Action or Exit and
 * carries a rooms packet, a code and a door id. The response returns doors, the room name, type
 * and data strings, an exit flag and a result code.
 */
using BattleLib.Protocol.World;

using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class MultiRoomDungeonProtocolRequest {
        public enum RequestEnum {
            Info = 0,
            Move,
            Action,
            Exit
        }

        public RequestEnum Request { get; set; }
        public String RoomsPacket { get; set; }
        /// <summary>
        /// Code and DoorId default to empty strings, while RoomsPacket starts null.
        /// </summary>
        public string Code { get; set; } = String.Empty;
        public string DoorId { get; set; } = String.Empty;
    }

    [Serializable]
    public class MultiRoomDungeonProtocolResponse {
        /// <summary>
        /// OK is 0, so an unset ResultCode reads as success.
        /// </summary>
        public enum ResultCodeEnum {
            OK = 0, Fail, RecoverableError, FatalError
        }

        /// <summary>
        /// Each door has a lock state and display text, plus an action string.
        /// </summary>
        public class DoorDescriptior {
            public DoorDescriptior() {
            }

            public String Id { get; set; }
            public bool IsLocked { get; set; }
            public String Name { get; set; }
            public String Icon { get; set; }
            public String Message { get; set; }
            public String ActionText { get; set; }
            public String Action { get; set; }
        }

        public List<DoorDescriptior> Doors { get; set; }
        public String Code { get; set; }
        public String RoomsName { get; set; }
        public String RoomsType { get; set; }
        public String RoomsData { get; set; }
        public byte ShouldExit { get; set; }
        public ResultCodeEnum ResultCode { get; set; }
    }
}
