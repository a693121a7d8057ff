/*
 * A request body carrying a single friends code string as its only field.
 */
using System;

namespace BattleLib.Protocol.Friends {
    [Serializable]
    public class DonoSegretoRequest {
        public DonoSegretoRequest() {

        }

        public string FriendsCode { get; set; }
    }
}
