/*
 * Serializable move entry with display name, PP and maximum PP, target type, power, accuracy,
 * description and a category from Move.CategoryEnum.
 */
using System;
using static BattleLib.Core.Move;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteMoveDescriptor
    {
        public String DisplayName;
        public Int32 PP;
        public Int32 PPMax;
        public byte TargetType;
        public Int32 Power;
        public Single Accurancy;
        public String Description;
        public CategoryEnum Category;

        /// <summary>
        /// Starts with two slots, both null until filled; each nested TypesDescriptor pairs a type
        /// name with a background string.
        /// </summary>
        public TypesDescriptor[] Types = new TypesDescriptor[2];

        [Serializable]
        public class TypesDescriptor
        {
            public String Name;
            public String Background;
        }
    }
}
