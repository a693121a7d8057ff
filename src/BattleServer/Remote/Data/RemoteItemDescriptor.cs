/*
 * Serializable item entry with icon, name, description and quantity, a usable flag, an integer
 * target type and a flag for targeting only living entities.
 */
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteItemDescriptor
    {
        public String Id;
        public String Icon;
        public String Name;
        public String Description;
        public Int32 Quantity;
        public Boolean Usable;
        public Int32 TargetType;
        public Boolean OnlyAlive;
    }
}
