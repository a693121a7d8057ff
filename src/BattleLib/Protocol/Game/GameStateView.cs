/*
 * Defines the game-state polling contracts. The request carries a position update, a prefetch flag
 * and two integer fields. The response returns level, invite groups, heal and cover flags, zone
 * information, string tags, a flight value, a battle id and the current building.
 */
using BattleLib.Protocol.World;
using System;
using System.Collections.Generic;
using BattleLib.Core;

namespace BattleLib.Protocol.Game {

    [Serializable]
    public class GameStateViewRequest {
        public PositionUpdate Position { get; set; }
        public bool PrefretchDetails { get; set; }
        public int ZoneMagicNumber { get; set; }
        public int MEM { get; set; }
    }

    [Serializable]
    public class GameStateViewResponse {
        public int Level { get; set; }
        public List<InviteGroup> PendingRequests { get; set; }
        public List<InviteGroup> InviteToHandles { get; set; }
        public bool NeedHeal { get; set; }
        public bool Covered { get; set; }
        public ZoneInformation Zone { get; set; }
        public Dictionary<string, string> Tags { get; set; }
        public int Flight { get; set; }
        public string BattleId { get; set; }
        public CurrentBuildingDefinition CurrentBuilding { get; set; }
    }
}
