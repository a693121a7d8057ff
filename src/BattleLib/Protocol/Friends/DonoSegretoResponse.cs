/*
 * The response to a code redemption, holding the caller's own code, a remaining count and a
 * RedeemEnum outcome. The default value 0 means CodeNotFound.
 */
using System;

namespace BattleLib.Protocol.Friends {
    [Serializable]
    public class DonoSegretoResponse {
        public DonoSegretoResponse() {

        }

        public enum RedeemEnum {
            CodeNotFound = 0, WaitTime, Full, RedeemOK, Inspecting,
        }

        public string YourCode { get; set; }
        public int Remaining { get; set; }
        public RedeemEnum Result { get; set; }
    }
}
