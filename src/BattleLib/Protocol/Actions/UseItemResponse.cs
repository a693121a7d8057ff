using System;

namespace BattleLib.Protocol.Actions {
    /**
     * Response for the request of using an {@link Item}
     * */
    [Serializable]
    public class UseItemResponse {
        public string Message { get; set; }
        public bool Result { get; set; }
        public ReloadPair[] Reloads { get; set; }

        /// <summary>
        /// Tells the client which state to refresh after an item is used; Unknow is the zero
        /// default.
        /// </summary>
        public enum ReloadMotivationEnum {
            Unknow = 0, Evolution = 1, StatsUpdate = 2, NewMove = 3,
            PlayersUpdate = 4, ForcedEncounter = 5, BagUpdate = 6,
        }

        /**
         * Class for storing the relation between an ID and several options
         * */
        [Serializable]
        public class ReloadPair {
            public string ID { get; set; }
            public string[] Options { get; set; }
            public ReloadMotivationEnum Motivation { get; set; }
        }
    }
}
