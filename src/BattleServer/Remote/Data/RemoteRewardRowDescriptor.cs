/*
 * Serializable reward row: an icon, a hex colour string and a description.
 */
using System;

namespace BattleServer.Remote.Data
{
    [Serializable]
    public class RemoteRewardRowDescriptor
    {
        public String Icon;
        public String ColorHex;
        public String Description;
    }
}
