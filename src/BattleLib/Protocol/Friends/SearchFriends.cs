/*
 * Supports paged friend search. The request carries a name and page settings, and the response
 * adds total and page counts to FriendsResponse.
 */
using System;

namespace BattleLib.Protocol.Friends {
    [Serializable]
    public class SearchFriendsRequest {
        public SearchFriendsRequest() {
        }

        public string Name { get; set; }
        public int Page { get; set; }
        public int PerPage { get; set; }
    }

    [Serializable]
    public class SearchFriendsResponse : FriendsResponse {
        public SearchFriendsResponse() {
        }

        public int Totals{ get; set; }
        public int Pages{ get; set; }
    }
}
