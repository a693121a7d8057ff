using System;
using System.Collections.Generic;

namespace BattleLib.Core.Geo
{
    /// <summary>
    /// Place by name; every empty field matches any value.
    /// </summary>
    public class TextualLocation
    {

        public TextualLocation()
        {
        }

        public string Country { get; set; }
        public string State { get; set; }
        public string County { get; set; }
        public string City { get; set; }

        public string Display { get; set; }

        public override string ToString()
        {
            // Display, when set, overrides the assembled text.
            if (!String.IsNullOrEmpty(Display))
                return Display;
            List<string> strings = new List<string>();
            if (!String.IsNullOrEmpty(Country))
                strings.Add(Country);
            if (!String.IsNullOrEmpty(State))
                strings.Add(State);
            if (!String.IsNullOrEmpty(County))
                strings.Add(County);
            if (!String.IsNullOrEmpty(City))
                strings.Add(City);

            return String.Join(" ", strings);
        }

        /// <summary>
        /// A location with no fields set covers the whole world.
        /// </summary>
        public bool IsWorldWide()
        {
            // You win if Country = City = County = State = "" (or null) because it is a worldwide region
            return String.IsNullOrEmpty(Country) && String.IsNullOrEmpty(State) && String.IsNullOrEmpty(County) && String.IsNullOrEmpty(City);
        }

        /// <returns>
        /// bool - <pre>true</pre> if <pre>value</pre> equal <pre>Country</pre>  
        /// </returns>
        public bool IsCountry(string value)
        {

            return checkString(value, Country);
        }

        /// <returns>
        /// bool - <pre>true</pre> if <pre>value</pre> equal <pre>State</pre>  
        /// </returns>
        public bool IsState(string value)
        {

            return checkString(value, State);
        }

        /// <returns>
        /// bool - <pre>true</pre> if <pre>value</pre> equal <pre>County</pre>  
        /// </returns>
        public bool IsCounty(string value)
        {

            return checkString(value, County);
        }

        /// <returns>
        /// bool - <pre>true</pre> if <pre>value</pre> equal <pre>City</pre>  
        /// </returns>
        public bool IsCity(string value)
        {

            return checkString(value, City);
        }

        /// <summary>
        /// An empty query never matches; an empty field matches any non-empty query, which makes
        /// fields that are unset act as wildcards. The comparison ignores case.
        /// </summary>
        private static bool checkString(string value, string testAgaints)
        {


            if (string.IsNullOrEmpty(value))
                return false;

            if (string.IsNullOrEmpty(testAgaints))
                return true;

            return testAgaints.ToLower() == value.ToLower();
        }
    }
}
