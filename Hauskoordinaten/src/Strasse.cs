/*
 * Represents a street with an id and a name, holding id-keyed dictionaries of linked
 * municipalities, postcodes, districts and house numbers. The dictionaries start empty and are
 * exposed directly, so other code fills them. AnzeigeText and ToString both return the name.
 */
using System.Collections.Generic;

namespace Hauskoordinaten
{
    public class Strasse
    {
        private int _id;
        private string _strassenName;

        /// <summary>
        /// Keyed by id, so adding a second link with an id that is already present through Add
        /// throws.
        /// </summary>
        private Dictionary<int, Gemeinde> _gemeinden = new Dictionary<int, Gemeinde>();
        private Dictionary<int, Plz> _postleitzahlen = new Dictionary<int, Plz>();
        private Dictionary<int, Ortsteil> _ortsteile = new Dictionary<int, Ortsteil>();
        private Dictionary<int, Hausnummer> _hausnummern = new Dictionary<int, Hausnummer>();

        public string AnzeigeText => StrassenName;

        public Dictionary<int, Gemeinde> Gemeinden => _gemeinden;

        public Dictionary<int, Plz> Postleitzahlen => _postleitzahlen;

        public Dictionary<int, Ortsteil> Ortsteile => _ortsteile;

        public Dictionary<int, Hausnummer> Hausnummern => _hausnummern;

        public int Id { get => _id; private set => _id = value; }
        public string StrassenName { get => _strassenName; private set => _strassenName = value; }

        public Strasse(int id, string strassenName)
        {
            Id = id;
            StrassenName = strassenName;
        }

        public override string ToString()
        {
            return StrassenName;
        }
    }
}
