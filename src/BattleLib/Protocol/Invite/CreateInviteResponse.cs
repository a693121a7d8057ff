/*
 * Reply to an invite creation, carrying a success flag, a message and the resulting invite group.
 */
using System;
using BattleLib.Core;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class CreateInviteResponse
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public InviteGroup Invite { get; set; }
    }
}
