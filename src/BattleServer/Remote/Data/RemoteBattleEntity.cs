/*
 * Serializable snapshot of one battle participant. It holds identity and display fields, hit
 * points, level and experience counters, and status text. It also carries nested arrays of
 * rewards, moves, party members and items, plus its current choice.
 */
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]

    public class RemoteBattleEntity
    {
        public string ProfilePic;
        public string OwnerID;
        public string EntityID;
        public string DisplayName;
        /// <summary>
        /// Hp and MaxHp are floats here, while the party descriptor stores them as integers.
        /// </summary>
        public float Hp;
        public float MaxHp;
        public int SpriteIndex;
        public int Level;
        public RemoteRewardRowDescriptor[] Rewards;
        public RemoteMoveDescriptor[] Moves;
        public RemotePartyDescriptor[] Party;
        public RemoteItemDescriptor[] Items;
        public RemoteChoice Choice;
        public bool Catchable;
        public bool NeedChange;
        public long ToNextLevel;
        public long TotalExp;
        public string Status;
        public string StatusBackground;
        public int Elevation;
        public bool Unswitchable;
        public bool IsShiny;
        public int Sex;
    }
}
