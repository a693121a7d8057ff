/*
 * Serializable battle question with an index, a For value, a message and a response text.
 */
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteBattleQuestion
    {
        public int Index;
        public string For;
        public string Message;
        public string Response;
    }
}
