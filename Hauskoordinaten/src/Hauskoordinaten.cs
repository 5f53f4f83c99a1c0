/*
 * Loads address data from text lists and binary record files and answers searches on a background
 * polling thread. The constructor starts that thread; its first pass runs Init to read the lists
 * and the UTM and PGO arrays and link the places, then it starts a second thread that loads the
 * PGOSH array. Public Search and Umkreis methods only store their parameters in shared fields and
 * set _searchChanged or _updateUmkreissuche. The loop picks these up every 10 ms, runs the
 * matching search and raises an event on the search thread. UTM and PGOSH records are paired by
 * index: record i has its coordinates at byte 8*i and its indices at byte 12*i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.IO.Compression;
using System.Globalization;

namespace Hauskoordinaten
{
    public class Hauskoordinaten : IHauskoordinaten, IDisposable
    {
        #region public
        /// <summary>
        /// Raised on the search thread with postal codes, or with municipalities and districts,
        /// sorted by AnzeigeText.
        /// </summary>
        public event Action<List<IIds>> SearchFinished;
        /// <summary>
        /// Raised with the matching streets, keyed by their line index in Straßen.txt.
        /// </summary>
        public event Action<SortedDictionary<int, Strasse>> SearchStrasseFinished;
        /// <summary>
        /// Raised by both address searches: the area search and the lookup of a selected street and
        /// house number.
        /// </summary>
        public event Action<List<AdressResult>> SearchAdressFinished;
        /// <summary>
        /// Raised after UpdateUmkreissuche has recomputed the IsInUmkreis flags.
        /// </summary>
        public event Action SearchUpdateUmkreissucheFinished;

        public const string ORDNER_PFAD_HK = @"C:\Hausumringe\";
        #endregion

        #region privat
        private Thread _threadSearch = null;
        private Thread _threadInitHauskoordinatenPGOSH = null;
        /// <summary>
        /// Loop condition of the search thread; Dispose clears it so the loop ends.
        /// </summary>
        private bool _threadSearchRunning = false;

        /// <summary>
        /// Set by SetUmkreissuche and handled before _searchChanged in the same loop pass, so a
        /// re-run search sees freshly computed IsInUmkreis flags.
        /// </summary>
        private bool _updateUmkreissuche = false;
        private string _search = null;
        /// <summary>
        /// Pending-request flag. Every Search overload and both Umkreis methods set it, and the
        /// loop clears it when it starts the matching search. SearchStrassenHausnummern stops early
        /// if it turns true again.
        /// </summary>
        private bool _searchChanged = false;
        private IIds _searchIds=null;
        private Strasse _searchStrasse = null;
        private Hausnummer _searchHausnummer = null;
        /// <summary>
        /// Centre and half-width of the area search, stored with the same offsets removed as in
        /// SetUmkreissuche.
        /// </summary>
        private double? _searchUtmO = null;
        private double? _searchUtmN = null;
        private double? _searchRadius = null;
        /// <summary>
        /// Set after Init so Init runs only once; _initPGOSHFinished is set by the second thread
        /// once the PGOSH file has been handled.
        /// </summary>
        private bool _initFinished = false;
        private bool _initPGOSHFinished = false;

        //Daten byte[] welche aus den Bin-Dateien geholt werden (alle)
        private byte[] _byteArrayPGOSH=null;
        /// <summary>
        /// Eight bytes per record: a float utmO at byte 0 and a float utmN at byte 4.
        /// </summary>
        private byte[] _byteArrayUTM = null;
        /// <summary>
        /// Eight bytes per record: UInt16 postal code, municipality and district indices at bytes
        /// 0, 2 and 4; bytes 6 and 7 are not read.
        /// </summary>
        private byte[] _byteArrayPGO = null;

        /// <summary>
        /// When true, the place searches keep only items flagged IsInUmkreis, and the street search
        /// applies the square test.
        /// </summary>
        private bool _umkreissuche = false;
        /// <summary>
        /// Half-width of the active radius filter, kept as a float.
        /// </summary>
        private float _aktR = 0;
        /// <summary>
        /// Centre of the active radius filter, stored after the offsets are subtracted.
        /// </summary>
        private float _aktUTMO=0, _aktUTMN=0;
        private string _pfadName;

        /// <summary>
        /// Each list is indexed by the line number in its text file; that index is the item's Id
        /// and the value stored in the binary records.
        /// </summary>
        private List<Plz> _postleitzahlen = new List<Plz>();
        private List<Gemeinde> _gemeinden = new List<Gemeinde>();
        private List<Ortsteil> _ortsteile = new List<Ortsteil>();
        private List<Strasse> _strassen = new List<Strasse>();
        private List<Hausnummer> _hausnummer = new List<Hausnummer>();
        private SearchTyp _lastSearchTyp = SearchTyp.PostleitzahlenGemeindenOrte;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Returns at once, because loading runs on the search thread. Searches issued earlier are
        /// answered only after Init has finished and the PGO array exists.
        /// </summary>
        public Hauskoordinaten(string pfadName)
        {
            _pfadName = pfadName;
            // Set before Start so the loop condition already holds on the thread's first check.
            _threadSearchRunning = true;
            _threadSearch = new Thread(_threadSearch_DoWork);
            _threadSearch.Start();
        }

        /// <summary>
        /// Reads each list file line by line, giving every item its zero-based line number as Id; a
        /// missing file leaves its list empty without error. It then reads the UTM and PGO files
        /// whole into memory and links the three place lists.
        /// </summary>
        private void Init()
        {
            #region PLZ laden
            string plz = _pfadName + "PLZ.txt";
            if (File.Exists(plz))
            {
                using (StreamReader sr = new StreamReader(plz))
                {
                    int i = 0;
                    while (!sr.EndOfStream)
                    {
                        string pp = sr.ReadLine();
                        _postleitzahlen.Add(new Plz(i, pp));
                        i++;
                    }
                }
            }
            #endregion

            #region Gemeinden laden
            string gemeinden = _pfadName + "Orte.txt";
            if (File.Exists(gemeinden))
            {
                using (StreamReader sr = new StreamReader(gemeinden))
                {
                    int i = 0;
                    while (!sr.EndOfStream)
                    {
                        string pp = sr.ReadLine();
                        _gemeinden.Add(new Gemeinde(i, pp));
                        i++;
                    }
                }
            }
            #endregion

            #region Ortsteile laden
            string ortsteile = _pfadName + "Ortsteile.txt";
            if (File.Exists(ortsteile))
            {
                using (StreamReader sr = new StreamReader(ortsteile))
                {
                    int i = 0;
                    while (!sr.EndOfStream)
                    {
                        string pp = sr.ReadLine();
                        _ortsteile.Add(new Ortsteil(i, pp));
                        i++;
                    }
                }
            }
            #endregion

            #region Strassen laden
            string strassen = _pfadName + "Straßen.txt";
            if (File.Exists(strassen))
            {
                using (StreamReader sr = new StreamReader(strassen))
                {
                    int i = 0;
                    while (!sr.EndOfStream)
                    {
                        string pp = sr.ReadLine();
                        _strassen.Add(new Strasse(i, pp));
                        i++;
                    }
                }
            }
            #endregion

            #region Hausnummer laden
            string hausnummern = _pfadName + "HausNummern.txt";
            if (File.Exists(hausnummern))
            {
                using (StreamReader sr = new StreamReader(hausnummern))
                {
                    int i = 0;
                    while (!sr.EndOfStream)
                    {
                        // Only house numbers are trimmed. The other lists keep their lines as
                        // read, so their prefix searches see any surrounding spaces.
                        string pp = sr.ReadLine().Trim();
                        _hausnummer.Add(new Hausnummer(i, pp));
                        i++;
                    }
                }
            }
            #endregion

            #region Byte-Array UTM laden
            string byteArrayUTM = _pfadName + "HauskoordinatenUTM.bin";
            if (File.Exists(byteArrayUTM))
            {
                var fileInfo = new FileInfo(byteArrayUTM);
                using (FileStream fStream = new FileStream(byteArrayUTM, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader bReader = new BinaryReader(fStream))
                    {
                        // Reads the whole file in one call, with the file length cast to int for
                        // ReadBytes.
                        _byteArrayUTM = bReader.ReadBytes((int)fileInfo.Length);
                    }
                }
            }
            #endregion

            #region Byte-Array PGO laden
            // The variable is reused here for the PGO file path.
            byteArrayUTM = _pfadName + "HauskoordinatenPGO.bin";
            if (File.Exists(byteArrayUTM))
            {
                var fileInfo = new FileInfo(byteArrayUTM);
                using (FileStream fStream = new FileStream(byteArrayUTM, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader bReader = new BinaryReader(fStream))
                    {
                        _byteArrayPGO = bReader.ReadBytes((int)fileInfo.Length);
                    }
                }
            }
            #endregion
            // Must run after the lists are filled, since it indexes them with values from the PGO
            // records.
            VerknüpfeElemente();
        }

        /// <summary>
        /// Runs on its own thread so place-name searches can be served while the PGOSH file loads.
        /// _initPGOSHFinished is set even when the file is missing, and the array then stays null.
        /// </summary>
        private void InitPGOSH()
        {
            #region Byte-Array PGOSH laden
            string byteArrayPGOSH = _pfadName + "HauskoordinatenPGOSH.bin";
            if (File.Exists(byteArrayPGOSH))
            {
                var fileInfo = new FileInfo(byteArrayPGOSH);
                using (FileStream fStream = new FileStream(byteArrayPGOSH, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader bReader = new BinaryReader(fStream))
                    {
                        _byteArrayPGOSH = bReader.ReadBytes((int)fileInfo.Length);
                    }
                }
            }
            #endregion
            _initPGOSHFinished = true;
        }

        /// <summary>
        /// The polling loop branches on this value, and every Search overload sets it. Setting it
        /// directly changes which stored parameters the next pass uses.
        /// </summary>
        public SearchTyp LastSearchTyp
        {
            get{return _lastSearchTyp;}
            set{_lastSearchTyp=value;}
        }
        #endregion

        #region InitThread
        /// <summary>
        /// Polling loop of the search thread. The first pass runs Init and starts the PGOSH loader.
        /// Later passes do nothing until the PGO array is present; then they handle a pending
        /// radius update before a pending search and sleep 10 ms.
        /// </summary>
        void _threadSearch_DoWork()
        {
            while (_threadSearchRunning)
            {
                if (!_initFinished)
                {
                    Init();
                    _initFinished = true;
                    _threadSearchRunning = true;
                    // The PGOSH loader starts only after Init, so it does not overlap the initial
                    // list and array loading.
                    _threadInitHauskoordinatenPGOSH = new Thread(_threadInitHauskoordinatenPGOSH_DoWork);
                    _threadInitHauskoordinatenPGOSH.Start();
                }
                // If the PGO file was missing this stays null, and no request is handled.
                if (_byteArrayPGO != null)
                {
                    if (_updateUmkreissuche)
                    {
                        _updateUmkreissuche = false;
                        UpdateUmkreissuche();
                    }
                    if (_searchChanged)
                    {
                        if (_lastSearchTyp == SearchTyp.Adressen)
                        {
                            // An area search stays pending, with _searchChanged still set, until
                            // all three parameters are stored and the PGOSH loader has finished.
                            if(_searchUtmN!=null && _searchUtmO!=null && _searchRadius!=null)
                            {
                                if (_initPGOSHFinished)
                                {
                                    _searchChanged = false;
                                    var result = GetAdressen((double)_searchUtmO, (double)_searchUtmN, (double)_searchRadius);
                                    if (SearchAdressFinished != null)
                                    {
                                        SearchAdressFinished(result);
                                    }
                                }
                            }
                        }
                        else if (_lastSearchTyp == SearchTyp.Adresse)
                        {
                            // Stays pending until the PGOSH loader has finished and a complete
                            // selection is stored.
                            if (_initPGOSHFinished && _searchIds!=null && _searchStrasse!=null && _searchHausnummer!=null)
                            {
                                _searchChanged = false;
                                var result = GetAdress(_searchIds, _searchStrasse, _searchHausnummer);
                                if (SearchAdressFinished != null)
                                {
                                    SearchAdressFinished(result);
                                }
                            }
                        }
                        else if (_lastSearchTyp == SearchTyp.StrassenHausnummern && _initPGOSHFinished && _byteArrayPGOSH != null)
                        {
                            // A street search stays pending until the PGOSH array is loaded. If a
                            // new request arrives during the scan, the event is still raised with
                            // the partial result, and the next pass handles the new request.
                            _searchChanged = false;
                            var result = SearchStrassenHausnummern(_search);
                            if (SearchStrasseFinished != null)
                            {
                                SearchStrasseFinished(result);
                            }
                        }
                        else if (_lastSearchTyp == SearchTyp.PostleitzahlenGemeindenOrte)
                        {
                            // Cleared before scanning, so a request that arrives during the scan
                            // runs on the next pass.
                            _searchChanged = false;
                            int i = 0;
                            List<IIds> tmp = new List<IIds>();

                            //suche Postleitzahlen----------------------------------------------------------
                            if (int.TryParse(_search, out i))
                            {
                                #region Suche Postleitzahlen
                                // Input that parses as an int is treated as a postal code prefix:
                                // "80" keeps "80331" and "80995" but not "81241".
                                foreach (Plz pp in _postleitzahlen)
                                {
                                    if (pp.Postleitzahl.StartsWith(_search))
                                    {
                                        if (!_umkreissuche || pp.IsInUmkreis)
                                            tmp.Add(pp);
                                    }
                                }
                                // The list is sorted only when a handler is subscribed.
                                if (SearchFinished != null)
                                {
                                    tmp = tmp.OrderBy(e => e.AnzeigeText).ToList();
                                    SearchFinished(tmp);
                                }
                                #endregion
                            }
                            else
                            {
                                #region Suche Gemeinden & Ortsteile
                                // All other input goes to the name search. Null fails TryParse and
                                // lands here, and null or empty text matches every municipality
                                // and district.
                                foreach (Gemeinde pp in _gemeinden)
                                {
                                    // StartsWith here compares with the current culture and is
                                    // case-sensitive.
                                    if (string.IsNullOrEmpty(_search) || pp.GemeindeName.StartsWith(_search))
                                    {
                                        if (!_umkreissuche || pp.IsInUmkreis)
                                            tmp.Add(pp);
                                    }
                                }
                                foreach (var ot in _ortsteile)
                                {
                                    if (string.IsNullOrEmpty(_search) || ot.Ortsteilname.StartsWith(_search))
                                    {
                                        if (!_umkreissuche || ot.IsInUmkreis)
                                            tmp.Add(ot);
                                    }
                                }
                                if (SearchFinished != null)
                                {
                                    tmp = tmp.OrderBy(e => e.AnzeigeText).ToList();
                                    SearchFinished(tmp);
                                }
                                #endregion
                            }
                        }
                    }
                }
                // Keeps the idle loop from spinning; a new request is picked up within about one
                // sleep interval.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Collects every address whose stored coordinates lie in the axis-aligned square of
        /// half-width radiusSearch around the given centre. For each hit, the matching PGOSH record
        /// is read from the file at offset 12*i and resolved to list items. With centre (500000,
        /// 900000) and radius 1000, a point at (500800, 899500) has dX 800 and dY 500 and is kept.
        /// One at (501200, 900000) has dX 1200 and is dropped.
        /// </summary>
        private List<AdressResult> GetAdressen(double utmOSearch, double utmNSearch, double radiusSearch)
        {
            List<AdressResult> tmp = new List<AdressResult>();
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            int anzahlImUmkreis = 0;
            unsafe
            {
                fixed (byte* mapping_ptr_UTM = _byteArrayUTM)
                {
                    float* utmO_ptr = (float*)mapping_ptr_UTM;
                    float* utmN_ptr = (float*)(mapping_ptr_UTM + 4);
                    _postleitzahlen.ForEach(p => p.IsInUmkreis = false);
                    _gemeinden.ForEach(p => p.IsInUmkreis = false);
                    _ortsteile.ForEach(p => p.IsInUmkreis = false);

                    string byteArrayPGOSH = _pfadName + "HauskoordinatenPGOSH.bin";
                    // When the PGOSH file is missing, the result stays empty.
                    if (File.Exists(byteArrayPGOSH))
                    {
                        var fileInfo = new FileInfo(byteArrayPGOSH);
                        using (FileStream fStream = new FileStream(byteArrayPGOSH, FileMode.Open, FileAccess.Read))
                        {
                            using (BinaryReader bReader = new BinaryReader(fStream))
                            {
                                // One UTM record per 8 bytes, so any trailing bytes beyond a
                                // multiple of 8 are ignored.
                                for (int i = 0; i < _byteArrayUTM.Length / 8; i++)
                                {
                                    bool isInKreis = true;
                                    // utmO_ptr[2*i] reads the float at byte 8*i, and utmN_ptr[2*i]
                                    // reads the one at byte 8*i+4.
                                    float val_X = utmO_ptr[i * 8 / 4];
                                    float val_Y = utmN_ptr[i * 8 / 4];
                                    double dX = Math.Abs(val_X - utmOSearch);
                                    double dY = Math.Abs(val_Y - utmNSearch);
                                    if (dX > radiusSearch || dY > radiusSearch)
                                    {
                                        isInKreis = false;
                                    }
                                    if (isInKreis)
                                    {
                                        anzahlImUmkreis++;
                                        // Record i of the PGOSH file pairs with record i of the
                                        // UTM array.
                                        fStream.Position = i * 12;
                                        byte[] data = bReader.ReadBytes(12);
                                        // Record layout: UInt16 postal code at 0, municipality at
                                        // 2, district at 4, UInt32 street at 6 and UInt16 house
                                        // number at 10, read with BitConverter in machine byte
                                        // order.
                                        UInt16 plzIndex = BitConverter.ToUInt16(data, 0);
                                        UInt16 gemeindeIndex = BitConverter.ToUInt16(data, 2);
                                        UInt16 ortsteilIndex = BitConverter.ToUInt16(data, 4);
                                        UInt32 strassenIndex = BitConverter.ToUInt32(data, 6);
                                        UInt16 hausnummerIndex = BitConverter.ToUInt16(data, 10);
                                        var plz = _postleitzahlen[plzIndex];
                                        var gemeinde = _gemeinden[gemeindeIndex];
                                        var ortsteil = _ortsteile[ortsteilIndex];
                                        var strasse = _strassen[(int)strassenIndex];
                                        var hausnummer = _hausnummer[hausnummerIndex];
                                        var result = new AdressResult(plz, gemeinde, ortsteil, strasse, hausnummer, val_X, val_Y);
                                        tmp.Add(result);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            Console.WriteLine("anzahlImUmkreis: " + anzahlImUmkreis);
            stopWatch.Stop();
            Console.WriteLine("UpdateUmkreissuche: " + stopWatch.ElapsedMilliseconds + "ms");
            return tmp;
        }

        void _threadInitHauskoordinatenPGOSH_DoWork()
        {
            InitPGOSH();
        }
        #endregion

        #region Suche starten
        /// <summary>
        /// Starts a postal code or place-name search. It clears any stored selection so a later
        /// pass cannot reuse it.
        /// </summary>
        public void Search(string search)
        {
            _lastSearchTyp = SearchTyp.PostleitzahlenGemeindenOrte;
            _searchIds = null;
            _searchStrasse = null;
            _searchHausnummer = null;
            _search = search;
            _searchChanged = true;
        }

        /// <summary>
        /// Starts a street search within ids, which must not be null: the worker calls ids.Correct
        /// for every PGOSH record without a null check.
        /// </summary>
        public void Search(string search, IIds ids)
        {
            _searchIds = ids;
            _search = search;
            _lastSearchTyp = SearchTyp.StrassenHausnummern;
            _searchStrasse = null;
            _searchHausnummer = null;
            _searchChanged = true;
        }

        /// <summary>
        /// Starts the lookup of one address. If any argument is null, the worker keeps the request
        /// pending.
        /// </summary>
        public void Search(IIds selectedPostleitzahlGemeindeOrtsteil, Strasse selectedStrasse, Hausnummer selectedHausnummer)
        {
            _lastSearchTyp = SearchTyp.Adresse;
            _search = "";
            _searchIds = selectedPostleitzahlGemeindeOrtsteil;
            _searchStrasse = selectedStrasse;
            _searchHausnummer = selectedHausnummer;
            _searchChanged = true;
        }

        /// <summary>
        /// Scans every PGOSH record and keeps those with the selected street and house number whose
        /// municipality, district and postal code indices are all keys in the selection's link
        /// dictionaries. A Plz or Gemeinde lists itself in its own dictionary, so the selection
        /// also fixes that field. Coordinates come from the UTM record with the same index. Both
        /// arrays must be loaded before this is called directly.
        /// </summary>
        public unsafe List<AdressResult> GetAdress(IIds selectedPostleitzahlGemeindeOrtsteil, Strasse selectedStrasse, Hausnummer selectedHausnummer)
        {
            List<AdressResult> tmp = new List<AdressResult>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            fixed (byte* mapping_ptr_UTM = _byteArrayUTM, mapping_ptr_PGOSH = _byteArrayPGOSH)
            {
                float* utmO_ptr = (float*)mapping_ptr_UTM;
                float* utmN_ptr = (float*)(mapping_ptr_UTM + 4);
                UInt16* plz_ptr = (UInt16*)mapping_ptr_PGOSH;
                UInt16* gemeinde_ptr = (UInt16*)(mapping_ptr_PGOSH + 2);
                UInt16* ortsteil_ptr = (UInt16*)(mapping_ptr_PGOSH + 4);
                UInt32* strasse_ptr = (UInt32*)(mapping_ptr_PGOSH + 6);
                UInt16* hausnummer_ptr = (UInt16*)(mapping_ptr_PGOSH + 10);

                // Twelve bytes per record. plz_ptr[6*i] reads byte 12*i and strasse_ptr[3*i] reads
                // byte 12*i+6, so record 2 has its street at byte 30 and its house number at byte
                // 34.
                for (int i = 0; i < _byteArrayPGOSH.Length / 12; i++)
                {
                    UInt16 plz = plz_ptr[i * 12 / 2];
                    UInt16 gemeinde = gemeinde_ptr[i * 12 / 2];
                    UInt16 ortsteil = ortsteil_ptr[i * 12 / 2];
                    int strasse = (int)strasse_ptr[i * 12 / 4];
                    UInt16 hausnummer = hausnummer_ptr[i * 12 / 2];
                    if (selectedStrasse.Id == strasse && selectedHausnummer.Id == hausnummer
                        && selectedPostleitzahlGemeindeOrtsteil.Gemeinden.ContainsKey(gemeinde)
                        && selectedPostleitzahlGemeindeOrtsteil.Ortsteile.ContainsKey(ortsteil)
                        && selectedPostleitzahlGemeindeOrtsteil.Postleitzahlen.ContainsKey(plz))
                    {
                        float val_X = utmO_ptr[i * 8 / 4];
                        float val_Y = utmN_ptr[i * 8 / 4];
                        AdressResult results = new AdressResult(_postleitzahlen[plz], _gemeinden[gemeinde], _ortsteile[ortsteil], _strassen[strasse], _hausnummer[hausnummer], val_X, val_Y);
                        tmp.Add(results);
                    }
                }
            }
            sw.Stop();
            Debug.WriteLine("GetAdress: " + sw.ElapsedMilliseconds);
            return tmp;
        }
        #endregion

        #region Umkreis-Suche
        /// <summary>
        /// Turns the radius filter off and re-runs the last search without it. The IsInUmkreis
        /// flags are left as they are; the searches ignore them while _umkreissuche is false.
        /// </summary>
        public void ResetUmkreissuche()
        {
            _umkreissuche = false;
            _aktUTMO = 0;
            _aktUTMN = 0;
            _aktR = 0;
            _searchChanged = true;
        }

        /// <summary>
        /// Stores the centre with constant offsets removed before it is compared with the stored
        /// UTM floats; for example, 32500000 and 5900000 become 500000 and 900000. The subtraction
        /// is done in double before the cast. It then requests a flag update followed by a re-run
        /// of the last search.
        /// </summary>
        public void SetUmkreissuche(double utmo, double utmn, double radius)
        {
            _umkreissuche = true;
            _aktUTMO = (float)(utmo - 32000000);
            _aktUTMN = (float)(utmn - 5000000);
            _aktR = (float)radius;
            _updateUmkreissuche = true;
            _searchChanged = true;
        }
        #endregion

        /// <summary>
        /// Lowercases first because TextInfo.ToTitleCase leaves all-upper-case words unchanged, so
        /// "HAUPTSTRASSE" becomes "Hauptstrasse".
        /// </summary>
        private string ToTitleCase(string str)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }

        /// <summary>
        /// Builds the links between postal codes, municipalities and districts from the PGO
        /// records. For each record, each of the three items gets the other two added to its
        /// dictionaries, keyed by index; keys already present are skipped, so repeated combinations
        /// add nothing. A record (3, 7, 12) adds Gemeinde 7 and Ortsteil 12 to Plz 3, Plz 3 and
        /// Ortsteil 12 to Gemeinde 7, and Plz 3 and Gemeinde 7 to Ortsteil 12.
        /// </summary>
        private unsafe void VerknüpfeElemente()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            fixed (byte* mapping_ptr_PGO = _byteArrayPGO)
            {
                UInt16* plz_ptr = (UInt16*)mapping_ptr_PGO;
                UInt16* gemeinde_ptr = (UInt16*)(mapping_ptr_PGO + 2);
                UInt16* ortsteil_ptr = (UInt16*)(mapping_ptr_PGO + 4);

                // When the PGO file was missing the pointers are null; taking the count from an
                // empty array keeps the loop from running at all.
                byte[] data = _byteArrayPGO ?? new byte[0];
                for (int i = 0; i < data.Length / 8; i++)
                {
                    // plz_ptr[4*i] reads byte 8*i and the other two read bytes 8*i+2 and 8*i+4.
                    // Each index must be below the count of the matching list, or the list indexer
                    // throws.
                    UInt16 postleitzahlIndex = plz_ptr[i * 8 / 2];
                    UInt16 gemeindeIndex = gemeinde_ptr[i * 8 / 2];
                    UInt16 ortsteilIndex = ortsteil_ptr[i * 8 / 2];

                    var aPostleitzahl = _postleitzahlen[postleitzahlIndex];
                    var aGemeinde = _gemeinden[gemeindeIndex];
                    var aOrtsteile = _ortsteile[ortsteilIndex];

                    if (!aPostleitzahl.Gemeinden.ContainsKey(gemeindeIndex))
                        aPostleitzahl.Gemeinden.Add(gemeindeIndex, aGemeinde);
                    if (!aPostleitzahl.Ortsteile.ContainsKey(ortsteilIndex))
                        aPostleitzahl.Ortsteile.Add(ortsteilIndex, aOrtsteile);

                    if (!aGemeinde.Postleitzahlen.ContainsKey(postleitzahlIndex))
                        aGemeinde.Postleitzahlen.Add(postleitzahlIndex, aPostleitzahl);
                    if (!aGemeinde.Ortsteile.ContainsKey(ortsteilIndex))
                        aGemeinde.Ortsteile.Add(ortsteilIndex, aOrtsteile);

                    if (!aOrtsteile.Postleitzahlen.ContainsKey(postleitzahlIndex))
                        aOrtsteile.Postleitzahlen.Add(postleitzahlIndex, aPostleitzahl);
                    if (!aOrtsteile.Gemeinden.ContainsKey(gemeindeIndex))
                        aOrtsteile.Gemeinden.Add(gemeindeIndex, aGemeinde);
                }
            }
            sw.Stop();
            Console.WriteLine("VerknüpfeElemente: " + sw.ElapsedMilliseconds + "ms");
        }

        /// <summary>
        /// Recomputes IsInUmkreis. All flags are cleared, then each UTM record inside the square of
        /// half-width _aktR marks the postal code, municipality and district of its PGOSH record,
        /// read from the file at offset 12*i. With the filter off, every record counts. The event
        /// is raised once, even when the PGOSH file is missing and nothing was marked.
        /// </summary>
        private unsafe void UpdateUmkreissuche()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            int anzahlImUmkreis = 0;
            fixed (byte* mapping_ptr_UTM = _byteArrayUTM)
            {
                float* utmO_ptr = (float*)mapping_ptr_UTM;
                float* utmN_ptr = (float*)(mapping_ptr_UTM + 4);

                _postleitzahlen.ForEach(p => p.IsInUmkreis = false);
                _gemeinden.ForEach(p => p.IsInUmkreis = false);
                _ortsteile.ForEach(p => p.IsInUmkreis = false);

                string byteArrayPGOSH = _pfadName + "HauskoordinatenPGOSH.bin";
                if (File.Exists(byteArrayPGOSH))
                {
                    var fileInfo = new FileInfo(byteArrayPGOSH);
                    using (FileStream fStream = new FileStream(byteArrayPGOSH, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader bReader = new BinaryReader(fStream))
                        {
                            for (int i = 0; i < _byteArrayUTM.Length / 8; i++)
                            {
                                bool isInKreis = true;
                                if (_umkreissuche)
                                {
                                    float val_X = utmO_ptr[i * 8 / 4];
                                    float val_Y = utmN_ptr[i * 8 / 4];
                                    float dX = Math.Abs(val_X - _aktUTMO);
                                    float dY = Math.Abs(val_Y - _aktUTMN);
                                    // A square test, not a circle: a point is kept when both
                                    // differences are at most _aktR, so corner points up to about
                                    // 1.41 times _aktR away still count.
                                    if (dX > _aktR || dY > _aktR)
                                    {
                                        isInKreis = false;
                                    }
                                }
                                if (isInKreis)
                                {
                                    anzahlImUmkreis++;
                                    fStream.Position = i * 12;
                                    byte[] data = bReader.ReadBytes(12);
                                    UInt16 plzIndex = BitConverter.ToUInt16(data, 0);
                                    UInt16 gemeindeIndex = BitConverter.ToUInt16(data, 2);
                                    UInt16 ortsteilIndex = BitConverter.ToUInt16(data, 4);
                                    var plz = _postleitzahlen[plzIndex];
                                    var gemeinde = _gemeinden[gemeindeIndex];
                                    var ortsteil = _ortsteile[ortsteilIndex];
                                    // Flags are only set to true here; items never hit keep the
                                    // false value assigned above.
                                    plz.IsInUmkreis = isInKreis;
                                    ortsteil.IsInUmkreis = isInKreis;
                                    gemeinde.IsInUmkreis = isInKreis;
                                }
                            }
                        }
                    }
                }
            }
            if (SearchUpdateUmkreissucheFinished != null)
            {
                SearchUpdateUmkreissucheFinished();
            }
            Console.WriteLine("anzahlImUmkreis: " + anzahlImUmkreis);
            stopWatch.Stop();
            Console.WriteLine("UpdateUmkreissuche: " + stopWatch.ElapsedMilliseconds + "ms");
        }

        /// <summary>
        /// Finds streets for the current selection. First the link dictionaries of every street are
        /// cleared. Then each PGOSH record that passes the selection's Correct, the radius filter
        /// when active and the street-name prefix adds its house number, district, municipality and
        /// postal code to its street. The result maps street index to street and enumerates in
        /// Straßen.txt line order.
        /// </summary>
        private unsafe SortedDictionary<int, Strasse> SearchStrassenHausnummern(string searchText)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            var tmp = new SortedDictionary<int, Strasse>();
            _strassen.ForEach(s => s.Gemeinden.Clear());
            _strassen.ForEach(s => s.Postleitzahlen.Clear());
            _strassen.ForEach(s => s.Ortsteile.Clear());
            _strassen.ForEach(s => s.Hausnummern.Clear());
            fixed (byte* mapping_ptr_UTM = _byteArrayUTM, mapping_ptr_PGOSH = _byteArrayPGOSH)
            {
                float* utmO_ptr = (float*)mapping_ptr_UTM;
                float* utmN_ptr = (float*)(mapping_ptr_UTM + 4);
                UInt16* plz_ptr = (UInt16*)mapping_ptr_PGOSH;
                UInt16* gemeinde_ptr = (UInt16*)(mapping_ptr_PGOSH + 2);
                UInt16* ortsteil_ptr = (UInt16*)(mapping_ptr_PGOSH + 4);
                UInt32* strasse_ptr = (UInt32*)(mapping_ptr_PGOSH + 6);
                UInt16* hausnummer_ptr = (UInt16*)(mapping_ptr_PGOSH + 10);

                // Copied once so the whole scan uses one selection even if a Search call replaces
                // _searchIds meanwhile.
                var myIds = _searchIds;
                for (int i = 0; i < _byteArrayPGOSH.Length / 12; ++i)
                {
                    // A newer request ends the scan early, and the partial result is still
                    // returned.
                    if (_searchChanged)
                    {
                        break;
                    }
                    UInt16 plz = plz_ptr[i * 12 / 2];
                    UInt16 gemeinde = gemeinde_ptr[i * 12 / 2];
                    UInt16 ortsteil = ortsteil_ptr[i * 12 / 2];

                    if (myIds.Correct(plz, gemeinde, ortsteil))
                    {
                        bool isInKreis = true;
                        if (_umkreissuche)
                        {
                            float val_X = utmO_ptr[i * 8 / 4];
                            float val_Y = utmN_ptr[i * 8 / 4];
                            float dX = Math.Abs(val_X - _aktUTMO);
                            float dY = Math.Abs(val_Y - _aktUTMN);
                            if (dX > _aktR || dY > _aktR)
                            {
                                isInKreis = false;
                            }
                        }
                        if (!isInKreis)
                        {
                            continue;
                        }


                        // Street and house number are read only for records that passed the place
                        // and area checks.
                        int strasse = (int)strasse_ptr[i * 12 / 4];
                        UInt16 hausnummer = hausnummer_ptr[i * 12 / 2];

                        var aPlz = _postleitzahlen[plz];
                        var aGemeinde = _gemeinden[gemeinde];
                        var aOrtsteil = _ortsteile[ortsteil];
                        var aStrasse = _strassen[strasse];
                        var aHausnummer = _hausnummer[hausnummer];


                        // Null or empty search text matches every street of the selection;
                        // otherwise the prefix test is case-sensitive.
                        if (string.IsNullOrEmpty(searchText) || aStrasse.StrassenName.StartsWith(searchText))
                        {
                            if (!aStrasse.Hausnummern.ContainsKey(hausnummer))
                                aStrasse.Hausnummern.Add(hausnummer, aHausnummer);
                            if (!aStrasse.Ortsteile.ContainsKey(ortsteil))
                                aStrasse.Ortsteile.Add(ortsteil, aOrtsteil);
                            if (!aStrasse.Gemeinden.ContainsKey(gemeinde))
                                aStrasse.Gemeinden.Add(gemeinde, aGemeinde);
                            if (!aStrasse.Postleitzahlen.ContainsKey(plz))
                                aStrasse.Postleitzahlen.Add(plz, aPlz);
                            if (!tmp.ContainsKey(strasse))
                                tmp.Add(strasse, aStrasse);
                        }
                    }
                }
            }
            stopWatch.Stop();
            Console.WriteLine("SearchStrassenHausnummern: " + stopWatch.ElapsedMilliseconds + "ms");
            return tmp;
        }

        /// <summary>
        /// Ends the polling loop and drops all loaded data. After this no loop processes requests,
        /// so later Search calls are not answered.
        /// </summary>
        public void Dispose()
        {
            _threadSearchRunning = false;
            _threadSearch.Abort();
            _byteArrayPGOSH = null;
            _byteArrayUTM = null;
            _byteArrayPGO = null;
            _postleitzahlen.Clear();
            _postleitzahlen = null;
            _gemeinden.Clear();
            _gemeinden = null;
            _ortsteile.Clear();
            _ortsteile = null;
            _strassen.Clear();
            _strassen = null;
            _hausnummer.Clear();
            _hausnummer = null;
            _threadSearch=null;
            _threadInitHauskoordinatenPGOSH = null;
            _initFinished = false;

        }



        /// <summary>
        /// Starts an area address search. The centre gets the same offsets removed as in
        /// SetUmkreissuche, while the radius is stored as given and used in GetAdressen as the
        /// square's half-width.
        /// </summary>
        public void Search(double utmo, double utmn, double radius)
        {
            _lastSearchTyp = SearchTyp.Adressen;
            _searchUtmO=utmo - 32000000;
            _searchUtmN= utmn - 5000000;
            _searchRadius = radius;
            _searchChanged = true;
        }
    }
}
