/*
 * Represents a district that can be searched through IIds, holding id-keyed dictionaries of linked
 * municipalities and postcodes that are exposed and filled by other code. The Ortsteile dictionary
 * starts with the district itself. Short texts summarise the links, and Correct checks an id
 * triple against them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Hauskoordinaten
{
    public class Ortsteil : IdBase, IIds
    {
        private int _id;
        private string _ortsteilname;

        private Dictionary<int, Gemeinde> _gemeinden = new Dictionary<int, Gemeinde>();
        private Dictionary<int, Plz> _postleitzahlen = new Dictionary<int, Plz>();
        private Dictionary<int, Ortsteil> _ortsteile = new Dictionary<int, Ortsteil>();

        public string AnzeigeText => Ortsteilname;

        public int Id { get => _id; private set => _id = value; }

        public string Ortsteilname { get => _ortsteilname; private set => _ortsteilname = value; }

        /// <summary>
        /// No postcodes gives a fixed message and one gives that code; more give the first and last
        /// joined by " ... ", taken in the dictionary's enumeration order rather than in numeric
        /// order.
        /// </summary>
        public string PostleitzahlenKurzText
        {
            get
            {
                if (_postleitzahlen.Count == 0)
                {
                    return "Kein Postleitzahlen gefunden";
                }
                else if (_postleitzahlen.Count == 1)
                {
                    return _postleitzahlen.FirstOrDefault().Value.Postleitzahl;
                }
                else
                {
                    var first = _postleitzahlen.FirstOrDefault();
                    var last = _postleitzahlen.LastOrDefault();
                    return first.Value.Postleitzahl.ToString() + " ... " + last.Value.Postleitzahl.ToString();
                }
            }
        }

        public string GemeindenKurzText
        {
            get
            {
                // The count is always followed by the same word, for example 3 gives "3 Gemeinde".
                return _gemeinden.Count.ToString() + " Gemeinde";
            }
        }

        public Dictionary<int, Plz> Postleitzahlen => _postleitzahlen;

        public Dictionary<int, Gemeinde> Gemeinden => _gemeinden;

        public Dictionary<int, Ortsteil> Ortsteile => _ortsteile;

        public Ortsteil(int id, string ortsteilname)
        {
            Id = id;
            Ortsteilname = ortsteilname;
            // Registers itself so that Ortsteile, required by IIds, holds this district.
            _ortsteile.Add(id, this);
        }

        public override string ToString()
        {
            return Ortsteilname;
        }

        /// <summary>
        /// True only if the district id matches and both the postcode and the municipality ids are
        /// among the links; Id 7 with postcodes {1} and municipalities {4} accepts (1, 4, 7) and
        /// rejects (2, 4, 7).
        /// </summary>
        public bool Correct(int plzId, int gemeindeId, int ortsteilId)
        {
            if (Id == ortsteilId && _postleitzahlen.ContainsKey(plzId) && _gemeinden.ContainsKey(gemeindeId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
