/*
 * A request body carrying one string, SeenUnit, and marked serializable for transport.
 */
using System;

namespace BattleLib.Protocol.Ads {
    [Serializable]
    public class AdRequest {
        public string SeenUnit { get; set; }
    }
}
