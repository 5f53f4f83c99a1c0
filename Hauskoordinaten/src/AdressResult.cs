/*
 * Holds one found address: the postcode, municipality, district, street and house-number objects,
 * plus two coordinates stored as float offsets, and builds display text from them. Strassetext and
 * Orttext are rebuilt on every read, while GesamtText joins them once and caches the result. Only
 * IsHausumringeVorhanden can change after construction.
 */
using System;

namespace Hauskoordinaten
{
    public class AdressResult
    {          
        /// <summary>
        /// Holds an offset, not a full coordinate; UtmO and UtmN add a fixed base back, so the
        /// constructor must be given offsets.
        /// </summary>
        private float _utmO;
        private float _utmN;
        private Plz _plz;
        private Gemeinde _gemeinde;
        private Ortsteil _ortsteil;
        private Strasse _strasse;
        private Hausnummer _hausnummer;
        private string _gesamtText;
        private bool _isHausumringeVorhanden;

        /// <summary>
        /// Example: a stored _utmO of 500000 gives 32500000.
        /// </summary>
        public double UtmO => 32000000d + _utmO;

        public double UtmN => 5000000d + _utmN;

        public Plz Plz => _plz;

        public Gemeinde Gemeinde => _gemeinde;

        public Ortsteil Ortsteil => _ortsteil;

        public Strasse Strasse => _strasse;

        public Hausnummer Hausnummer => _hausnummer;

        /// <summary>
        /// Empty unless a street name is present, so a house number alone is never shown; street
        /// "Hauptstr" with number "5" gives "Hauptstr 5".
        /// </summary>
        public string Strassetext
        {
            get
            {
                string strassetext = "";
                if (!string.IsNullOrEmpty(Strasse?.StrassenName))
                {
                    strassetext = Strasse.StrassenName;

                    if (!string.IsNullOrEmpty(Hausnummer?.Hausnr))
                    {
                        strassetext = strassetext + " " + Hausnummer.Hausnr;
                    }
                }

                return strassetext;
            }
        }

        /// <summary>
        /// Joins postcode and municipality with a space and the district with a hyphen, skipping
        /// empty parts and a district named the same as its municipality; "12345", "Musterstadt",
        /// "Nord" gives "12345 Musterstadt-Nord".
        /// </summary>
        public string Orttext
        {
            get
            {
                string orttext = "";

                if (!string.IsNullOrEmpty(Plz?.Postleitzahl))
                {
                    orttext = Plz.Postleitzahl;
                }

                // die Gemeinde wird ergänzt
                if (!string.IsNullOrEmpty(Gemeinde?.GemeindeName))
                {
                    if (string.IsNullOrEmpty(orttext))
                    {
                        orttext = Gemeinde.GemeindeName;
                    }
                    else
                    {
                        orttext = orttext + " " + Gemeinde.GemeindeName;
                    }
                }

                // der Ortsteil wird ergänzt
                if (!string.IsNullOrEmpty(Ortsteil?.Ortsteilname) && (string.IsNullOrEmpty(Gemeinde?.GemeindeName) || Ortsteil.Ortsteilname != Gemeinde.GemeindeName))
                {
                    if (string.IsNullOrEmpty(orttext))
                    {
                        orttext = Ortsteil.Ortsteilname;
                    }
                    else
                    {
                        orttext = orttext + "-" + Ortsteil.Ortsteilname;
                    }
                }

                return orttext;
            }
        }

        public string GesamtText
        {
            get
            {
                // Built on first read and cached, so later reads return the same string even if
                // the referenced objects' names change; the line break follows
                // Environment.NewLine.
                if (_gesamtText == null)
                {
                    _gesamtText = Strassetext + Environment.NewLine + Orttext;
                }

                return _gesamtText;
            }
        }

        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        public bool IsHausumringeVorhanden { get => _isHausumringeVorhanden; set => _isHausumringeVorhanden = value; }

        public AdressResult(Plz plz, Gemeinde gemeinde, Ortsteil ortsteil, Strasse strasse, Hausnummer hausnummer, float utmO, float utmN)
        {        
            _utmO = utmO;
            _utmN = utmN;
            _plz = plz;
            _gemeinde = gemeinde;
            _ortsteil = ortsteil;
            _strasse = strasse;
            _hausnummer = hausnummer;
        }
    }
}
