/*
 * A response body with a title, a description and an identifier, all plain strings with no
 * defaults.
 */
using System;

namespace BattleLib.Protocol.Ads {
    [Serializable]
    public class AdResponse {
        public AdResponse() {
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
    }
}
