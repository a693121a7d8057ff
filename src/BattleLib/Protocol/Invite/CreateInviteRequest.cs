/*
 * An invite request carrying recipients, a payload of type T, a message and a flag. T must have a
 * public parameterless constructor.
 */
using BattleLib.Core;

using System;

namespace BattleLib.Protocol.Invite {
    [Serializable]
    public class CreateInviteRequest<T> where T : new() {
        public CreateInviteRequest() {
        }

        public InviteGroup.Recipient[] Destinations { get; set; }
        public T Payload { get; set; }
        public String Message { get; set; }
        public bool AvoidFlash { get; set; }
    }
}
