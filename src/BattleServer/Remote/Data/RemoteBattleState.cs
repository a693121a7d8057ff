/*
 * Serializable battle state: scene background and song, turn and phase counters, both teams,
 * outcome flags with loser and winner lists, and pending questions.
 */
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteBattleState
    {
        public string Background;
        public int Song;
        public string TurnEndsAt;
        public int Turn;
        public int Phase;
        public RemoteBattleEntity[] TeamA;
        public RemoteBattleEntity[] TeamB;
        public bool IsOver;
        public string[] Losers;
        public string[] Winners;
        public bool IsTied;
        public RemoteBattleQuestion[] Questions;
    }
}
