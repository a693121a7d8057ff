/*
 * Base type for real-time commands and the message they act on. A caller assigns Request before
 * calling Execute, because every command reads its parameters from Request.Params. Execute
 * receives the RTEClient and returns a bool.
 */
using System;
using System.Collections.Generic;
using BattleLib.Remote;

namespace BattleServer.Core.RTE
{
    [Serializable]
    public abstract class RTECommand
    {
        public RTECommandDefinition Request { get; set; }
        public abstract bool Execute(RTEClient client);
    }

    [Serializable]
    public class RTECommandDefinition
    {
        /// <summary>
        /// Params is stored as given, not copied, so later changes to the caller's dictionary show
        /// through Request.Params.
        /// </summary>
        public RTECommandDefinition(int Number, string Command, Dictionary<string, string> Params)
        {
            this.Number = Number;
            this.Command = Command;
            this.Params = Params;
        }

        public int Number { get; set; }

        public string Command { get; set; }

        /// <summary>
        /// String keys and values. Each command decides which keys it requires, and reading a
        /// missing one through the indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> Params { get; set; }
    }
}
