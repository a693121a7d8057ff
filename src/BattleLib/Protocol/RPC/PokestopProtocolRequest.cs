/*
 * Pokestop call. The request is a single integer action code. The reply gives the stop's name and
 * a timestamp, previews of items as name, icon and quantity, and entity details.
 */
using System;
using System.Collections.Generic;

namespace BattleLib.Protocol.RPC
{
    [Serializable]
    public class PokestopProtocolRequest
    {
        public int Action { get; set; }
    }
    
    public class PokestopProtocolResponse
    {
        public class ItemPreview
        {
            public string Name { get; set; }
            public string Icon { get; set; }
            public int Quantity { get; set; }
        }

        public string Name { get; set; }
        public DateTime When { get; set; }
        public List<ItemPreview> Items { get; set; }
        
        public EntityInformationResponse Details { get; set; }
    }
}
