/*
 * A request body naming a friends-list action and a target trainer id. List is 0 and is therefore
 * the default action.
 */
using System;

namespace BattleLib.Protocol.Friends {
    [Serializable]
    public class FriendsRequest {

        public enum ActionEnum {
            List = 0, Add, Remove,
        }

        public FriendsRequest() { }

        public ActionEnum Action { get; set; }
        public string TrainerId { get; set; }
    }
}
