/*
 * Holds a server reply's payload with its error text and code; IsError logs and reports failure
 * when the payload is null or any error text is set.
 */
using UnityEngine;

namespace BattleClient.Remote
{
    public class ServerResponseHolder<T>
    {
        public ServerResponseHolder()
        {
        }

        public T Data { get; set; }

        public string Error { get; internal set; }
        public long ErrorCode { get; set; }

        internal bool IsError()
        {
            if (Data == null || !string.IsNullOrEmpty(Error))
            {
                Debug.LogError("Response error: [" + Data + "] " + Error);
                return true;
            }

            return false;
        }
    }
}
