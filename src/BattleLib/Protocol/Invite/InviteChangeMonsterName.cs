/*
 * Data for an invite to rename a monster: its id, the new name, a sprite index and a message.
 */
using System;
using BattleLib.Core;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class InviteChangeMonsterName
    {
        public string MonstersId { get; set; }
        public string NewName { get; set; }
        public string SpriteIndex { get; set; }
        public string Message { get; set; }
    }
}
