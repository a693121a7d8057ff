/*
 * Defines the quest contracts using public fields. The request names an action and a quest id, and
 * the response returns previews, a result and a message.
 */
using BattleLib.Core.Quest;

using System;

namespace BattleLib.Protocol.Game {
    #region First Load
    [Serializable]
    public class QuestInformationRequest {
        public enum ActionQuestEnum { INSPECT = 0, ACCEPT, LEAVE, ASK_REWARD }
        public ActionQuestEnum Action;
        public String ID;
    }

    [Serializable]
    public class QuestInformationResponse {

        public enum ResultEnum { OK = 0, FAILS }

        public Quest.PreviewDetails[] List;
        public ResultEnum Result;

        public String Message;
    }
    #endregion
}
