/*
 * Client-facing trainer class definition. It can be built empty for deserialization or copied from
 * a TrainerClass, and it adds male and female overworld sprite lists.
 */
using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.UserIdentity
{
    [Serializable]
    public class TrainerClassDefinition
    {
        public TrainerClassDefinition(){

        }

        /// <summary>
        /// Copies the name, internal name and level, and wraps the bonus array in a new list.
        /// Changes to the list do not touch the source array, but the MonstersBonus objects are
        /// shared. A null tClass.Bonus makes the List constructor throw ArgumentNullException. The
        /// sprite lists are left null.
        /// </summary>
        public TrainerClassDefinition(TrainerClass tClass)
        {
            this.InternalName = tClass.InternalName;
            this.Level = tClass.Level;
            this.Name = tClass.Name;
            this.Bonus = new List<MonstersBonus>(tClass.Bonus);
        }

        public List<string> MaleOverworldSprite { get; set; }
        public List<string> FemaleOverworldSprite { get; set; }

        public string InternalName { get; set; }
        public string Name { get; set; }
        public List<MonstersBonus> Bonus { get; set; }
        public int Level { get; set; }
    }
}
