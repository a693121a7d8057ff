/*
 * A request naming a current id and a next id, both strings.
 */
using System;

namespace BattleLib.Protocol.Game {
    
    [Serializable]
    public class EvolutionStateRequest {
        public EvolutionStateRequest() {
        }
        
        public string Id { get; set; }
        public string NextId { get; set; }
    }
}
