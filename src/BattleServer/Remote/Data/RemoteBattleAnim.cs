/*
 * Serializable record of an animation name, its source, its destinations and one integer value.
 */
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteBattleAnim
    {
        public string Source;
        public string[] Destination;
        public string AnimationName;
        public int IntValue;
    }
}
