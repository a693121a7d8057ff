using BattleServer.Remote;
using BattleServer.Remote.Data;
using Newtonsoft.Json;
using System;
using BattleLib.Core.Database;

namespace BattleLib.Core
{
    /// <summary>
    /// Represents a reward that the server can actually expand - or consume - in
    /// favor of the Trainer.
    /// </summary>
    [Serializable]
    public abstract class Reward
    {

        public string Message { get; set; }

        /// <summary>
        /// Go through a set of game items and expand / update them.
        /// </summary>
        /// <param name="TrainerId">Trainer replicate identifier</param>
        public abstract bool Use(string TrainerId);

        /// <summary>
        /// Payloads of the reward; each may be null.
        /// </summary>
        public Bag Bag { get; set; }
        public Badge Badge { get; set; }
        public long ExpForTrainer { get; set; }
    }
}
