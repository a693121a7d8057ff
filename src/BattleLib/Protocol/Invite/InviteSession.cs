/*
 * Invite session state: a validity flag, the trainers involved and the related invite group.
 */
using System;
using System.Collections.Generic;
using BattleLib.Core;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class InviteSession
    {
        public bool IsValid { get; set; }

        public List<Trainer> Trainers { get; set; }

        public InviteGroup Invite { get; set; }
    }
}
