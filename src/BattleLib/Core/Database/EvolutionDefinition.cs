using BattleLib.Core.Interface;
using System;

namespace BattleLib.Core.Database
{
    /// <summary>
    /// One evolution path from SourceId to DestinationId; which condition fields matter depends on
    /// Trigger.
    /// </summary>
    [Serializable]
    public class EvolutionDefinition : IStorableObject
    {
        public EvolutionDefinition() { }
        public string Id { get; set; }

        //Base id who evolves
        public int SourceId { get; set; }

        //Id of monster who evolve
        public int DestinationId { get; set; }

        //Trigger for the evolution

        //If TriggerCondition is "UseItem" the required item id
        public string TriggerItemId { get; set; }
        //If TriggerCondition is "LevelUp" the required level
        public int MinimumLevel { get; set; }
        //If TriggerCondition is "Trade" or "Special" the required gender
        public Monster.SexEnum Gender { get; set; }
        //If TriggerCondition is ""Trade" or "Special" the oitem who monster have to hold
        public string HeldItemId { get; set; }
        //If TriggerCondition is "LevelUp" the requested day time, null for any time, day for 6:00 to 18:00, night for 18:00 to 6:00
        public EvolutionDayTimeEnum TimeOfDay { get; set; }

        /// <summary>
        /// The comments above name "Special", which is not a member of EvolutionTriggerEnum.
        /// </summary>
        public EvolutionTriggerEnum Trigger { get; set; }

        /// <summary>
        /// None means any time of day.
        /// </summary>
        public enum EvolutionDayTimeEnum
        {
            None,
            Day,
            Night
        }

        public enum EvolutionTriggerEnum
        {
            LevelUp,
            Trade,
            UseItem,
            Shed
        }
    }
}
