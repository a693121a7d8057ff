/*
 * Data for an invite to enter a building: building id, building type and message.
 */
using System;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class EnterInBuildingInviteData
    {
        public string BuildingId { get; set; }
        public string BuildingType { get; set; }
        public string Message { get; set; }
    }
}
