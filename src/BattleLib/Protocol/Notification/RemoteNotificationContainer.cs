/*
 * Push-notification envelope. Title and text map to the JSON names "content_title" and
 * "content_text". A payload object is flattened into two fields: its full type name in TN and its
 * JSON text in PL.
 */
using System;
using Newtonsoft.Json;

namespace BattleLib.Protocol.Notification
{
    [Serializable]
    public class RemoteNotificationContainer
    {
        /// <summary>
        /// The parameterless constructor leaves TN null, while the three-argument constructor sets
        /// it to an empty string when there is no payload. Code reading TN should treat both as
        /// meaning "no payload".
        /// </summary>
        public RemoteNotificationContainer()
        {
            this.TN = null;
            this.PL = null;
        }

        public RemoteNotificationContainer(string Title, string Message, object Payload)
        {
            this.Title = Title;
            this.Message = Message;

            if (Payload == null)
            {
                this.TN = string.Empty;
                this.PL = null;
            }
            else
            {
                // PL holds the JSON string produced by Newtonsoft, not the original object.
                // Rebuilding the payload needs the type named by TN. Ticker is never set by either
                // constructor.
                this.TN = Payload.GetType().FullName;
                this.PL = JsonConvert.SerializeObject(Payload);
            }
        }

        [JsonProperty(PropertyName = "ticker")]
        public string Ticker { get; set; }

        [JsonProperty(PropertyName = "content_title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "content_text")]
        public string Message { get; set; }

        public string TN { get; private set; }

        public object PL { get; private set; }
    }
}
