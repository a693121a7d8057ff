/*
 * Serializable outcome of one turn step: a message, an animation and a snapshot of entities.
 */
using BattleLib;
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteBattleTurnResult
    {
        public string Message;
        public RemoteBattleAnim Animation;
        public RemoteBattleEntity[] Entities;

    }
}
