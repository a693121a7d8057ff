/*
 * Serializable summary of one party member: id, sprite index and shiny flag, name, integer hit
 * points, level, experience progress, status text and sex.
 */
using BattleLib.Core;
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemotePartyDescriptor
    {
        public String Id;
        public int SpriteIndex;
        public bool IsShiny;
        public String DisplayName;
        public Int32 Hp;
        public Int32 MaxHp;
        public Int32 Level;
        public long Exp;
        public long MaxExp;
        public string Status;
        public string StatusBackground;
        public int Sex;
    }
}
