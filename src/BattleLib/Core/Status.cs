using System;

namespace BattleLib.Core
{
    /// <summary>
    /// A monster's status condition, e.g. a poisoning; Background is its colour as hex without '#'.
    /// </summary>
    [Serializable]
    public class Status
    {
        public Status() { }

        public string Name { get; set; }

        public string Background { get; set; }
    }
}
