/*
 * An egg request naming an egg by ID and an action; INSPECT is 0 and is the default.
 */
using System;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class EggProtocolRequest {
        public enum ActionEnum {
            INSPECT = 0, REQUEST_HATCH
        }

        public EggProtocolRequest() {
        }

        public String ID { get; set; }
        public ActionEnum Action { get; set; }

    }
}
