using BattleLib.Core;
using System;
using static BattleLib.Core.Move;

namespace BattleServer.Remote.Data
{
    /// <summary>
    /// A player's action for a turn. Value and Targets are read according to Type.
    /// </summary>
    [Serializable]
    public class RemoteChoice
    {
        public Int32 Turn;

        /// <summary>
        /// 1 => Move
        /// 2 => Item
        /// 3 => Change
        /// 4 => Escape
        /// </summary>
        public Int32 Type;

        public Int32 Value;

        public String[] Targets;

        /// <summary>
        /// ID Code of choice
        /// </summary>
        public enum TypeEnum
        {
            Move = 1,
            Item = 2,
            Change = 3,
            Escape = 4
        }
    }
}
