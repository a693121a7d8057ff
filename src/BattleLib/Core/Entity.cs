using BattleLib.Core.Interface;
using System;

namespace BattleLib.Core
{
    /// <summary>
    /// Base for anything placed on the map.
    /// </summary>
    [Serializable]
    public class Entity : IStorableObject, IEntity
    {
        public const string KeyName = "Id";

        public Entity() { }


        public string Id { get; set; }

        public string Name { get; set; }

        public double Latitudine { get; set; }

        public double Longitude { get; set; }


        /// <summary>
        /// Resource to display this object on the overworld map
        /// </summary>
        public string OverworldSprite { get; set; }


        public bool HasValidID()
        {
            // A null or empty Id fails.
            return !string.IsNullOrEmpty(Id);
        }


        public virtual void OnJoiningBattle()
        {
        }


        public virtual void OnLeavingBattle()
        {
        }


        /// <summary>
        /// ALERT!
        /// this is definitely too much, use this method only in the context of handling lists of stuff
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Throws on a null Id.
            return Id.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // Same concrete type and same Id count as equal.
            if ((obj.GetType() == this.GetType() && ((Entity)obj).Id == this.Id))
                return true;
            else
                return false;
        }


        public override string ToString()
        {
            return "@" + GetType().Name + ";" + Name + "[ID=" + Id + "]";
        }
    }
}
