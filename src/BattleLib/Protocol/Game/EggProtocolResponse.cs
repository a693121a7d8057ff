using System;

using BattleLib.Core;
using BattleLib.Core.Entities;

namespace BattleLib.Protocol.Game {
    [Serializable]
    public class EggProtocolResponse {
        public EggProtocolResponse() {
        }

        /// <summary>
        /// OK is the zero default.
        /// </summary>
        public enum ResultEnum {
            OK = 0, FAILS
        }

        public ResultEnum Result { get; set; }

        public String Message { get; set; }

        /// <summary>
        /// Monster is set only for a hatch, for showing the hatch event.
        /// </summary>
        public Egg Egg { get; set; }

        //O monstro que saiu do ovo para exbibicao do evento.
        public Monster Monster { get; set; }
    }
}
