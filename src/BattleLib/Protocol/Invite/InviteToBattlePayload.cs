/*
 * Payload for a battle invite: the trainer ids, a side number and the id of the new battle.
 */
using System;
using BattleLib.Core;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class InviteToBattlePayload
    {
        public string TrainersId { get; set; }
        public int Side { get; set; }
        public string NewBattleId { get; set; }
    }
}
