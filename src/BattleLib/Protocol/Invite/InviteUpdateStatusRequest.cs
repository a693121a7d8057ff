/*
 * Request to change an invite recipient's state, with an untyped payload attached.
 */
using System;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class InviteUpdateStatusRequest
    {
        public BattleLib.Core.InviteGroup.Recipient.InviteState State { get; set; }

        public object Payload { get; set; }
    }
}
