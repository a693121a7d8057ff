/*
 * Defines the territory contracts: an info-only request, and a response naming the territory, its
 * owner, a SinceWhen time and per-group points.
 */
using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class TerritoryInformationRequest {
        public enum RequestEnum {
            Info = 0,
        }

        public TerritoryInformationRequest() {
        }

        public RequestEnum Request { get; set; }
    }

    [Serializable]
    public class TerritoryInformationResponse {
        [Serializable]
        public class TerritoryGroupPoints {
            public TerritoryGroupPoints() {
            }

            public string Name { get; set; }
            public string Id { get; set; }
            public string Icon { get; set; }
            public int Points { get; set; }
        }

        public TerritoryInformationResponse() {
        }

        public String Id { get; set; }
        public String OwnerId { get; set; }
        public DateTime SinceWhen { get; set; }
        /// <summary>
        /// Points has a private setter and starts as an empty list, so outside code adds groups to
        /// it rather than replacing it.
        /// </summary>
        public List<TerritoryGroupPoints> Points { get; private set; } = new List<TerritoryGroupPoints>();
    }
}
