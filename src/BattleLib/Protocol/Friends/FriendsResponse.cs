/*
 * The response to a friends action: an OK or Fail code, a message, and a list of Friend entries
 * with profile, level, online flag and chat session.
 */
using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.Friends {
    [Serializable]
    public class FriendsResponse {
        public enum ResponseEnum {
            OK = 0, Fail,
        }

        [Serializable]
        public class Friend {
            public string Id { get; set; }
            public string ProfilePicture { get; set; }
            public string Name { get; set; }
            public int Level { get; set; }
            public bool IsOnline { get; set; }
            public string ChatSession { get; set; }
        }

        public FriendsResponse() {

        }

        /// <summary>
        /// OK is 0, so an unset Response reads as success.
        /// </summary>
        public ResponseEnum Response { get; set; }
        public string Message { get; set; }
        public List<Friend> Friends { get; set; }
    }
}
