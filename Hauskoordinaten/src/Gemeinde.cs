/*
 * Represents one municipality read from a line of Orte.txt, with its zero-based line number as Id,
 * together with the postal codes and districts linked to it by VerknüpfeElemente in
 * Hauskoordinaten. Implementing IIds lets a selected municipality drive the street and address
 * searches the same way a selected postal code does. Correct filters PGOSH records against these
 * links, and the Gemeinden dictionary starts out holding the municipality itself. The IsInUmkreis
 * flag comes from IdBase and is set by the radius update.
 */
using System.Collections.Generic;
using System.Linq;

namespace Hauskoordinaten
{
    public class Gemeinde : IdBase,IIds
    {
        #region Private
        int _id;
        string _gemeindeName;
        /// <summary>
        /// Keyed by the linked item's list index; filled by VerknüpfeElemente, with duplicate keys
        /// skipped.
        /// </summary>
        Dictionary<int, Ortsteil> _ortsteile = new Dictionary<int, Ortsteil>();
        Dictionary<int, Plz> _postleitzahlen = new Dictionary<int, Plz>();
        /// <summary>
        /// Holds only this municipality, keyed by its own Id.
        /// </summary>
        Dictionary<int, Gemeinde> _gemeinden = new Dictionary<int, Gemeinde>();
        #endregion

        #region Public
        /// <summary>
        /// Text der zur Anzeige verwendet wird.
        /// </summary>
        public string AnzeigeText
        {
            get { return GemeindeName; }
        }
        
        /// <summary>
        /// Id der der Gemeinde.
        /// </summary>
        public int Id
        {
            get{return _id;}
            private set{_id=value;}
        }

        /// <summary>
        /// Name der Gemeinde.
        /// </summary>
        public string GemeindeName 
        {
            get{return _gemeindeName;}
            private set{_gemeindeName=value;}
        }

        /// <summary>
        /// Verknüpfte Ortsteile.
        /// </summary>
        public Dictionary<int, Ortsteil> Ortsteile 
        {
            get { return _ortsteile; }
        }

        /// <summary>
        /// Verknüpfte Postleitzahlen.
        /// </summary>
        public Dictionary<int, Plz> Postleitzahlen 
        {
            get { return _postleitzahlen; }
        }

        /// <summary>
        /// Verknüpfte Gemeinden.
        /// </summary>
        public Dictionary<int, Gemeinde> Gemeinden 
        {
            get { return _gemeinden; }
        }

        /// <summary>
        /// Kurz-Text der Postleitzahlen.
        /// </summary>
        public string PostleitzahlenKurzText
        {
            get 
            {
                // With no linked postal codes a fixed message text is returned, and with one, that
                // code. With more, the first and last entries as the dictionary enumerates them
                // are joined by " ... ", so the codes 10115 and 10999 give "10115 ... 10999".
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
                               var first= _postleitzahlen.FirstOrDefault();
                               var last= _postleitzahlen.LastOrDefault();
                                return first.Value.Postleitzahl.ToString()+" ... "+ last.Value.Postleitzahl.ToString();
                }
            }
        }

        /// <summary>
        /// Kurz-Text der Ortsteile.
        /// </summary>
        public string OrtsteileKurzText
        {
            get 
            {
                // Counts only the linked districts, so three links give "3 Ortsteile".
                return _ortsteile.Count.ToString() + " Ortsteile";
            }
        }
        #endregion

        #region Konstruktor
        public Gemeinde(int id, string gemeindeName)
        {
            Id = id;
            GemeindeName = gemeindeName;
            // Self-registration makes Gemeinden.ContainsKey true for this Id. When this object is
            // the selection in GetAdress, only records of this municipality match.
            _gemeinden.Add(id, this);
        }
        #endregion
     public bool Correct(int plzId,int gemeindeId,int ortsteilId)
        {
            // True only when the record's municipality index is this Id and its postal code and
            // district are among the links built by VerknüpfeElemente. SearchStrassenHausnummern
            // uses it to keep only records of the selection.
            if(Id==gemeindeId && _postleitzahlen.ContainsKey(plzId) && _ortsteile.ContainsKey(ortsteilId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

       public override string ToString()
        {
            return GemeindeName;
        }
    }
}
