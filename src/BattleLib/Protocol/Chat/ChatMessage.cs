/*
 * Defines the chat data contracts: a room summary that embeds its most recent ChatMessage, and the
 * message itself with sender details and text.
 */
using System;

namespace BattleLib.Protocol.Chat {
    [Serializable]
    public class ChatRoomInformation {
        public ChatRoomInformation() {
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public ChatMessage LastMessage { get; set; }
    }

    [Serializable]
    public class ChatMessage {
        /// <summary>
        /// Set to the current UTC time at construction. Assigning When afterwards, as a
        /// deserializer does when the value is present, replaces it.
        /// </summary>
        public DateTime When { get; set; } = DateTime.UtcNow;

        public ChatMessage() {
        }

        public string Id { get; set; }
        public string SessionId { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string ProfilePic { get; set; }
        public string SenderId { get; set; }
        public string Text { get; set; }
    }
}
