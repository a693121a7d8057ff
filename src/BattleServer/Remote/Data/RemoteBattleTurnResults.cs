/*
 * Serializable batch of turn results with a processed flag, follow-up questions and a list of
 * strings named NeedChanges.
 */
using BattleLib;
using System;
using System.Collections.Generic;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteBattleTurnResults
    {
        public Boolean Processed;
        public RemoteBattleTurnResult[] Results;
        public RemoteBattleQuestion[] Questions;
        public List<string> NeedChanges;
    }
}
