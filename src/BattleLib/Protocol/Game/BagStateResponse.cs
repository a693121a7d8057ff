/*
 * A response body listing bag items together with an unsigned money amount, so money cannot be
 * negative.
 */
using BattleLib.Core;

using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.Game {

    [Serializable]
    public class BagStateResponse {
        public BagStateResponse() { }

        public uint Money { get; set; }
        public List<Item> Items { get; set; }
    }

}
