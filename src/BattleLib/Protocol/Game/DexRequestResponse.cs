/*
 * The dex listing response: a total count and an array of entries, each with elements, weight,
 * description, sprite number, name, seen flag and ownership.
 */
using System;

using BattleLib.Core;

namespace BattleLib.Protocol.Game {

    [Serializable]
    public class DexRequestResponse {
        public DexRequestResponse() {
        }

        [Serializable]
        public class DexEntry {
            /// <summary>
            /// The numbers combine: AcquiredAndCatched, 3, equals Acquired, 1, combined with
            /// Catched, 2.
            /// </summary>
            public enum OwnedEnum {
                No = 0, Acquired = 1, Catched = 2, AcquiredAndCatched = 3,
            }

            public Element[] Elements;
            public float Weight;
            public string Description;
            public int Sprite;
            public string Name;
            public bool Seen;
            public OwnedEnum Owned;
            
            public int CatchRate { get; set; }
        }

        public int Total { get; set; }
        public DexEntry[] Entries { get; set; }
    }
}
