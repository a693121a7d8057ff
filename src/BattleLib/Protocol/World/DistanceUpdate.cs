/*
 * World messages: a latitude/longitude position, and a search request at that position with a
 * radius and string filters. ZoneInformation describes a territory and its entities, where each
 * entity stub carries details and an online-until time. FlyPlacesResponse lists fly destinations
 * with a count of available flights.
 */
using System;
using System.Collections.Generic;
using BattleLib.Core;

namespace BattleLib.Protocol.World
{
    [Serializable]
    public class PositionUpdate
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    [Serializable]
    public class SearchAtRequest
    {
        public PositionUpdate Position { get; set; }
        /// <summary>
        /// A request that does not set Distance, including one deserialized without it, searches
        /// with 300.
        /// </summary>
        public float Distance { get; set; } = 300.0f;

        public string[] Filters { get; set; }
    }

    [Serializable]
    public class ZoneInformation
    {
        public RPC.EntityInformationResponse Territory { get; set; }
        public int MagicNumber { get; set; }
        public List<ZoneStubEntity> Elements { get; set; }
        public string TerritoryId { get; set; }

        public class ZoneStubEntity
        {
            public StubEntity Stub { get; set; }
            public RPC.EntityInformationResponse Information { get; set; }
            
            /// <summary>
            /// Timestamp until which the entity stays listed as online.
            /// </summary>
            public DateTime OnlineTill { get; set; }
        }
    }

    public class FlyPlacesResponse
    {
        /// <summary>
        /// The command enum is nested here, but no member of FlyPlacesResponse has that type.
        /// </summary>
        public enum CommandEnum
        {
            List,
            TryFly
        }

        public List<ZoneInformation.ZoneStubEntity> Entities { get; set; }
        public int AvaibleFlights { get; set; }
    }
}
