using System;

using BattleLib.Core;

namespace BattleLib.Protocol.Actions {
    /**
     * Request to use an item in the inventory
     * */
    [Serializable]
    public class UseItemRequest {
        public UseItemRequest() {
        }

        /// <summary>
        /// ItemId names the inventory item; Targets holds the target ids, read according to
        /// TargetType.
        /// </summary>
        public String ItemId { get; set; }
        public Item.TargetTypeEnum TargetType { get; set; }
        public String[] Targets { get; set; }

    }
}
