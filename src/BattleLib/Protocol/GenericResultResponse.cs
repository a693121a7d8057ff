/*
 * Wraps a single result of any type T in a serializable response body.
 */
using System;

namespace BattleLib.Protocol {
    [Serializable]
    public class GenericResultResponse<T> {
        public T Result { get; set; }
    }
}
