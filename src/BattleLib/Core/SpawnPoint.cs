/*
 * Map entity where monsters spawn, with a latitude and longitude extent, a circle or rectangle
 * shape, candidate species, a spawn cap and activation timing.
 */
using BattleLib.Core.Interface;
using System;

namespace BattleLib.Core
{
    [Serializable]
    public class SpawnPoint : Entity
    {
        /// <summary>
        /// Each new spawn point starts with the grass overworld sprite, which callers may
        /// overwrite.
        /// </summary>
        public SpawnPoint()
        {
            OverworldSprite = "Spawn/grass.png";
        }
        public double DistanceLatitude { get; set; }
        public double DistanceLongitude { get; set; }
        public SpawnDefinition[] Definitions { get; set; }


        public int MaxSpawn { get; set; }

        public bool SpawnAroundTrainers { get; set; }

        public TimeSpan NextSpawn { get; set; }


        public TimeSpan ActivateAtTime { get; set; }

        public TimeSpan ActivateDuration { get; set; }

        public ShapeEnum Shape { get; set; }

        public enum ShapeEnum
        {
            Circle,
            Rect
        }

        /// <summary>
        /// One candidate species for this point, with a probability from 0.0 to 1.0 and a minimum
        /// and maximum level.
        /// </summary>
        [Serializable]
        public class SpawnDefinition
        {
            public SpawnDefinition()
            {
            }

            public int MonstersId { get; set; }

            /// <summary>
            /// 0.0 - 1.0
            /// </summary>
            public float Probability { get; set; }
            public int MinLevel { get; set; }
            public int MaxLevel { get; set; }
        }
    }
}
