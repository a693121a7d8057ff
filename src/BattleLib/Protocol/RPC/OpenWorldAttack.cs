/*
 * Open-world attack call. The request has no fields, and the reply holds the enemy's name and both
 * point totals.
 */
using System;

namespace BattleLib.Protocol.RPC
{
    [Serializable]
    public class OpenWorldAttackRequest
    {
    }

    public class OpenWorldAttackResponse
    {
        public string EnemyName { get; set; }
        public int EnemysPoints { get; set; }
        public int PlayersPoints { get; set; }
    }
}
