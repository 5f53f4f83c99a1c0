/*
 * Represents one postal code read from a line of PLZ.txt, with its line number as Id, plus the
 * municipalities and districts linked to it by the PGO record pass. Implementing IIds lets a
 * selected postal code drive the street and address searches like a selected municipality. Correct
 * filters PGOSH records, and the self-containing Postleitzahlen dictionary serves the checks in
 * GetAdress.
 */
using System.Collections.Generic;

namespace Hauskoordinaten
{
    public class Plz:IdBase,IIds
    {
        #region Private
        int _id;
        string _postleitzahl;
        Dictionary<int, Ortsteil> _ortsteile = new Dictionary<int, Ortsteil>();
        Dictionary<int, Gemeinde> _gemeinden = new Dictionary<int, Gemeinde>();
        Dictionary<int, Plz> _postleitzahlen = new Dictionary<int, Plz>();
        #endregion

        #region Public
        /// <summary>
        /// Text der zur Anzeige verwendet wird.
        /// </summary>
        public string AnzeigeText
        {
            get { return Postleitzahl; }
        }

        /// <summary>
        /// Id der Postleitzahl.
        /// </summary>
        public int Id
        {
            get{return _id;}
            private set{_id=value;}
        }

        /// <summary>
        /// Postleitzahl als string.
        /// </summary>
        public string Postleitzahl
        {
            get{return _postleitzahl;}
            private set{_postleitzahl=value;}
        }

        /// <summary>
        /// Verknüpfte Ortsteile.
        /// </summary>
        public Dictionary<int, Ortsteil> Ortsteile
        {
            get { return _ortsteile; }
        }

        /// <summary>
        /// Verknüpfte Gemeinden.
        /// </summary>
        public Dictionary<int, Gemeinde> Gemeinden
        {
            get { return _gemeinden; }
        }

        /// <summary>
        /// Verknüpfte Postleitzahlen.
        /// </summary>
        public Dictionary<int, Plz> Postleitzahlen
        {
            get { return _postleitzahlen; }
        }
        #endregion

        #region Konstruktor
        public Plz(int id, string postleitzahl)
        {
            Id = id;
            Postleitzahl = postleitzahl;
            // Adding itself makes Postleitzahlen.ContainsKey true for this Id, so as a selection
            // in GetAdress it matches only records carrying this code.
            _postleitzahlen.Add(id, this);
        }
        #endregion

        public bool Correct(int plzId,int gemeindeId,int ortsteilId)
        {
            // True only when the record's postal code index equals this Id and its municipality
            // and district are linked to this code. With Id 3 and links to Gemeinde 7 and Ortsteil
            // 12, (3, 7, 12) is accepted but (4, 7, 12) is not.
            if(Id==plzId && _gemeinden.ContainsKey(gemeindeId) && _ortsteile.ContainsKey(ortsteilId))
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
            return Postleitzahl;
        }
    }
}
