using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BattleLib.Core.Interface;

namespace BattleLib.Core
{
    /// <summary>
    /// Invite shared among several recipients.
    /// </summary>
    [Serializable]
    public class InviteGroup
    {
        public string Id { get; set; }

        public Recipient Creator { get; set; }

        /// <summary>
        /// Group may be removed if it is non completed and expirity time is over
        /// Updated time must be stricly monotonytically crescent.
        /// </summary>
        public HashSet<Recipient> Recipients { get; set; } = new HashSet<Recipient>();

        public DateTime UpdateTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Wether the invite is completed or not
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// This value is ignored if IsCompleted is false or this is
        /// a completed group
        /// </summary>
        public DateTime? ExpireTime { get; set; } = DateTime.UtcNow.AddMinutes(15);

        /// <summary>
        /// Kind of group
        /// </summary>
        public string Kind { get; set; }


        /// <summary>
        /// Points at an entity by its Id and runtime type name.
        /// </summary>
        [Serializable]
        public class Recipient
        {
            public Recipient() { }
            public string ID { get; set; }

            public string TypeName { get; set; }

            public bool IsSameTarget(IEntity e)
            {
                if (e == null) return false;

                // Both type name and Id must match, unlike Equals, which checks ID alone.
                return (e.GetType().Name == TypeName && e.Id == ID);
            }

            public void SetTo(IEntity e)
            {
                // A null entity throws here.
                ID = e.Id;
                TypeName = e.GetType().Name;
            }

            public static Recipient From(IEntity createdBy)
            {
                var recipient = new Recipient();
                recipient.SetTo(createdBy);
                return recipient;
            }



            public static Recipient From(string Id, string TypeName)
            {
                return new Recipient { ID = Id, TypeName = TypeName };
            }

            public enum InviteState
            {
                Pending,
                Accepted,
                Declined,
                Deleted,
                CompletedAccepted,
                CompletedRefused
            }

            public InviteState State
            {
                get; set;
            }

            //**** Compare


            public override bool Equals(object obj)
            {
                // If parameter is null return false.
                if (obj == null)
                {
                    return false;
                }
                Recipient other = obj as Recipient;
                if ((Object)other == null)
                    return false;

                return other.ID == ID;
            }

            public override int GetHashCode()
            {
                // A null ID throws, and so does adding such a recipient to Recipients.
                return ID.GetHashCode();
            }

            //**** PayloadPart
           

            public object Payload { get; set; }

            /// <summary>
            /// Payload is read by serializing it to text and parsing that text as T; a null Payload
            /// gives default(T).
            /// </summary>
            public T GetPayload<T>()
            {
                if (Payload == null)
                    return default(T);

                // This needs Payload.ToString() to produce JSON, as a parsed JSON token does.
                return JsonConvert.DeserializeObject<T>(Payload.ToString());
            }
        }


    }
}
