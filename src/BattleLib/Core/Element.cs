/*
 * Element types that monsters and moves carry, each with an integer id, display name, tag and hex
 * color, plus a shared table of built-in elements.
 */
using System;

namespace BattleLib.Core
{
    [Serializable]
    public class Element
    {
        public Element() { }

        public int Id { get; set; }

        public string Name { get; set; }

        public string TagName { get; set; }

        public string ColorHex { get; set; }



        /// <summary>
        /// The hash is the Id itself. Equals is not overridden, so two separate Element objects
        /// with the same Id still compare unequal by reference.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }


        /// <summary>
        /// Each entry sits at the index equal to its Id, from 0 to 18, so Instances[id] returns the
        /// element for any id in that range. Entry 0 is the unknown element with tag "none". The
        /// array is a public static field shared by every caller, so changes to its entries are
        /// seen everywhere.
        /// </summary>
        public static Element[] Instances = new Element[] {
            new Element { Id = 0, Name = "???", TagName = "none", ColorHex = "#8B8B5A"}, /* Elemento Sconosciuto */
            new Element { Id = 1, Name = "Normale", TagName = "normal", ColorHex = "#8B8B5A"},
            new Element { Id = 2, Name = "Fuoco", TagName = "fire", ColorHex = "#DE6711"},
            new Element { Id = 3, Name = "Acqua", TagName = "water", ColorHex = "#3A6EEC" },
            new Element { Id = 4, Name= "Elettro", TagName = "electric", ColorHex = "#F1C20A"},
            new Element { Id = 5, Name = "Erba", TagName = "grass", ColorHex = "#5DAA36" },
            new Element { Id = 6, Name = "Ghiaccio", TagName = "ice", ColorHex = "#6BC7C7" },
            new Element { Id = 7, Name = "Lotta", TagName = "fighting", ColorHex = "#9E2822" },
            new Element { Id = 8, Name = "Veleno", TagName = "poison", ColorHex = "#813481" },
            new Element { Id = 9, Name = "Terra", TagName = "ground", ColorHex = "#D5A931" },
            new Element { Id = 10, Name = "Volante", TagName = "flying", ColorHex = "#9281C6" },
            new Element { Id = 11, Name = "Psico", TagName = "psychic", ColorHex = "#F61E5E" },
            new Element { Id = 12, Name = "Insetto", TagName = "bug", ColorHex = "#8E9B1B" },
            new Element { Id = 13, Name = "Roccia", TagName = "rock", ColorHex = "#95812E" },
            new Element { Id = 14, Name = "Fantasma", TagName = "ghost", ColorHex = "#564476" },
            new Element { Id = 15, Name = "Drago", TagName = "dragon", ColorHex = "#4E0AF0" },
            new Element { Id = 16, Name = "Buio", TagName = "dark", ColorHex = "#524035" },
            new Element { Id = 17, Name = "Ferro", TagName = "steel", ColorHex = "#9898BB" },
            new Element { Id = 18, Name = "Fata", TagName = "fairy", ColorHex = "#DF70DF" },
        };


    }
}
