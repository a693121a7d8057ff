using System;
using System.Collections.Generic;
using BattleLib.Core.Interface;

namespace BattleLib.Core
{
    /// <summary>
    /// Classe che rappresenta il trainer, ovvero il giocatore
    /// </summary>
    [Serializable]
    public class Trainer : Entity
    {
        public Trainer() { }

        public string InternalName { get; set; }

        public string Email { get; set; }
        public string ProfilePic { get; set; }
        public Squad Squad { get; set; }

        /// <summary>
        /// Escludendo questo valore, non mi pare che ci abbiano un sacco di senso :)
        /// </summary>
        public List<Badge> Badges { get; set; }

        public int Level { get; set; }

        public long TotalExp { get; set; }

        /// <summary>
        /// One character, not the Monster.SexEnum used for monsters.
        /// </summary>
        public Char Sex { get; set; }

        public double RangeMultiplier { get; set; }

        public int AvaibleFlights { get; set; }
        public int MaxDiscoverySpecies { get; set; }

        /// <summary>
        /// Trainer "server-side owned" bag. Do _NOT_ expose the whole bag to the client
        /// this must be an "obfuscated version" version Name/Description/Quantity
        /// </summary>
        public Bag Bag { get; set; }

        public CurrentBuildingDefinition CurrentBuilding { get; set; }
    }
}
