/*
 * Friend-list invite payload. The list name "party" marks a team request and null marks a plain
 * friend request, and the three methods read or set that value.
 */
using System;
using BattleLib.Core;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class InviteToAddToFriendList
    {
        public string FriendListName { get; set; }

        public bool IsTeamRequest()
        {
            // The comparison is exact and case-sensitive, so "Party" or any other non-null name
            // does not count as a team request.
            return this.FriendListName == "party";
        }

        public void SetAsTeamRequest()
        {
            this.FriendListName = "party";
        }

        public void SetAsSimpleFriend()
        {
            this.FriendListName = null;
        }
    }
}
