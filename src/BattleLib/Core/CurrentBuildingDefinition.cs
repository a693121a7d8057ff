/*
 * Serializable record of a current building: two strings, a long and an untyped State object.
 */
using System;

namespace BattleLib.Core
{
    [Serializable]
    public class CurrentBuildingDefinition
    {

        public string TP { get; set; }
        public string Id { get; set; }
        public long IC { get; set; }

        public object State { get; set; }
    }
}
