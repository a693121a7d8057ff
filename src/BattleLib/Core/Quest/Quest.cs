using BattleServer.Remote;
using BattleServer.Remote.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BattleLib.Core.Quest
{
    [Serializable]
    /// <summary>
    /// Class representing a quest. It is an oriented object class extender which takes
    /// care of all the details of questing, without specifying what type of questing
    /// is being performed.
    /// </summary>
    public abstract class Quest
    {

        [Serializable]
        /// <summary>
        /// Server-side compliant class containing the details of a quest. Who receives a preview
        /// detail object does not know anything at all about the structure of a quest object (excluding
        /// <pre>GuideGoals()</pre>, useful for "naming" of the goals, sort of)
        /// </summary>
        public class PreviewDetails
        {

            public PreviewDetails() { }

            /// <summary>
            /// Unique identifier of the quest (also as <pre>Class</pre> type)
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// Quest formal name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Complete quest description
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// <pre>GoalRow</pre> object list containing the goals of the quests.
            /// </summary>
            public List<GoalRow> Goals { get; set; }

            /// <summary>
            /// Remote quest reward list containing quest rewards
            /// </summary>
            public List<RemoteRewardRowDescriptor> Rewards { get; set; }

            /// <summary>
            /// Minimum level required to partake in the quest.
            /// </summary>
            public int RequestedLevel { get; set; }

            /// <summary>
            /// Global state check
            /// </summary>
            public StateEnum State { get; set; }

            /// <summary>
            /// Boolean that indicate whether the quest is takeable or not. Reward
            /// card must appear as well as the accept button.
            /// </summary>
            public bool CanTakeReward { get; set; }

            public enum StateEnum
            {
                /// <summary>
                /// Member order sets the stored numeric values; append, don't reorder.
                /// </summary>
                Acceptable, WorkingOnIn, CompletedWithSuccess, CompletedWithFailure
            }

            [Serializable]
            /// <summary>
            /// Small class container used to "guide" the quest client. Please insert the goals in the same
            /// order of <pre>IsGoalAchieved()</pre>, otherwise wrong goals names will be displayed
            /// </summary>
            public class GoalRow
            {
                public GoalRow() { }

                /// <summary>
                /// Informative text
                /// </summary>
                public string Text { get; set; }

                /// <summary>
                /// Quest step
                /// </summary>
                public string State { get; set; }

                public string Color { get; set; }
            }
        }
    }
}
