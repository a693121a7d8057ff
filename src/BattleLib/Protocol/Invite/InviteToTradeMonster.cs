/*
 * Payload for a monster trade invite: the traded monster, an evolution flag and an id.
 */
using System;
using BattleLib.Core;

namespace BattleLib.Protocol.Invite
{
    [Serializable]
    public class InviteToTradeMonster
    {
        public Monster TradedMonster { get; set; }

        public bool NewEvolutionsAfterTrade { get; set; }

        public string MID { get; set; }
    }
}
