using BattleLib.Core.Geo;
using System;

namespace BattleLib.Core.Events
{
    /// <summary>
    /// Timed event; the times are compared against UTC.
    /// </summary>
    [Serializable]
    public class GameEvent
    {

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Background defaults to a colour string; the image defaults to empty.
        /// </summary>
        public string Background { get; set; } = "#CCC";
        public string BackgroundImage { get; set; } = string.Empty;


        public string MoreInfo { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }

        public int MaxPlayers { get; set; }


        public TextualLocation Location { get; set; }
        public ActionDefinition Action { get; set; }

        /// <returns>Wether event is started</returns>
        public bool IsStarted()
        {
            // StartTime and FinishTime must be UTC for these checks to be right.
            return DateTime.UtcNow >= StartTime;
        }

        /// <returns>Wether event is finished</returns>
        public bool IsFinished()
        {
            // Finished from the exact FinishTime on.
            return DateTime.UtcNow >= FinishTime;
        }

        [Serializable]
        public class ActionDefinition
        {
            public ActionDefinition() { }
            public ActionTypeEnum Action { get; set; }
            /// <summary>
            /// the Type of the entity. Eg.: if Action == OpenEntity => Monster or Trainer
            /// </summary>
            public string EntityType { get; set; }
            /// <summary>
            /// the ID of the entity. 
            /// </summary>
            public string Id { get; set; }


            public enum ActionTypeEnum
            {
                OpenEntity
            }
        }
    }
}
