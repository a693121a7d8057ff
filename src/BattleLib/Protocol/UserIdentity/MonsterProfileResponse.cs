/*
 * Monster profile reply: the ownership history, the monster itself, its happiness, a CV value and
 * its stats. Each history row adds an owner name and profile picture to AcquiredInformation.
 */
using System;
using System.Collections.Generic;
using BattleLib.Core;

namespace BattleLib.Protocol.UserIdentity
{
    [Serializable]
    public class MonsterProfileResponse
    {
        [Serializable]
        public class HistoryRow : AcquiredInformation
        {
            public string Name { get; set; }
            public string ProfilePic { get; set; }
        }

        public List<HistoryRow> Owners { get; set; }

        public Monster Profile { get; set; }

        public int Happiness { get; set; }

        public int CV { get; set; }

        public Stats Stats { get; set; }
    }
}
