/*
 * Request naming which entity information is wanted, and the reply that describes the entity. The
 * reply carries a picture, name and description, hex forms of the name and description, and a raw
 * JSON payload.
 */
using System;

namespace BattleLib.Protocol.RPC
{
    [Serializable]
    public class EntityInformationRequest
    {
        public string InfoRequestesd { get; set; }
    }
    
    public class EntityInformationResponse
    {
        public string Picture { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        
        public string HexDescription { get; set; }
        public string HexName { get; set; }
        
        public string JSONPayload { get; set; }
    }
}
