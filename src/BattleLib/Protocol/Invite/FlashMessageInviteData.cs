/*
 * Data for a flash-message invite: text, a badge flag and an icon.
 */
using System;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class FlashMessageInviteData
    {
        public string Message { get; set; }
        public bool IsBadge { get; set; }
        public string Icon { get; set; }
    }
}
