/*
 * A payout record with an id, a state, a kind, text and string parameters.
 */
using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class PayoutInformationRequest {
        public PayoutInformationRequest() { }

        public enum StateEnum {
            Pending = 0,
            Done,
            Refused,
            Expired,
        }

        public string Id { get; set; }
        public StateEnum State { get; set; }
        public string Kind { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Params starts as an empty dictionary, so readers can add to it or enumerate it without a
        /// null check.
        /// </summary>
        public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();
    }
}
