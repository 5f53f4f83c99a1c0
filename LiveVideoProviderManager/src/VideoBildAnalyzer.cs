/*
 * Measures the spacing of two bright laser spots in a video frame and turns it into a distance. A
 * horizontal band of rows is copied from a frame of 4-byte pixels. Each row is thresholded to find
 * one spot in the left half and one in the right half, and the spot centres, averaged over all
 * rows with a hit, give the pixel spacing. That spacing becomes a distance either through the
 * per-mode calibration table _qmKalListe or, via GetEntfernung, by nearest match in a
 * pixel/distance list. The Set...Parameter methods pick the mode (whose setter reloads the table
 * and clears the light value) and resize the row band and per-row arrays together.
 * FindeLaserpunkte also steers the camera light from the count of near-saturated pixels, the K60
 * modes derive a diameter from a circle through three points, and CalculateMultiOffset fits a
 * multiplier and offset from two reference distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Media;
using VideoContract;
using PeripherieBus.Contract;
using Utilities.GeometryLogic;

namespace LiveVideoProviderManager
{
    /// <summary>
    /// Algorithmus zur Berechnung/ID der Laser own noch aus VideoBufferPlayerDirectX.cs zusammengestellt
    /// </summary>
    public class VideoBildAnalyzer
    {
        private const int BREITE_PAL = 576;

        /// <summary>
        /// Column width of a CompactPlus frame. TestFindePunkteUndAnzeigen divides by it to rescale
        /// values to a 768 scale, for example 300 * 768 / 720 = 320.
        /// </summary>
        const int BREITE_CompactPlus = 720;

        /// <summary>
        /// Column cursor shared by every scan loop in the class. Each inner backward search reuses
        /// it and moves it away from where the outer loop stood, which works only because the outer
        /// loop breaks immediately after the inner one.
        /// </summary>
        private int _spalte;

        /// <summary>
        /// Columns skipped at the outer frame edges: the left scan starts at column 40 and the
        /// right scan ends at width minus 40.
        /// </summary>
        private const int BILD_RAND = 40;
        /// <summary>
        /// Number of frame rows analysed. Like START_ZEILE and END_ZEILE it is static, so a
        /// Set...Parameter call on any instance moves the window for every instance, while the
        /// per-row arrays below are instance fields that only that instance's own call resizes.
        /// </summary>
        private static int SUCH_BALKEN_HÖHE = 80;

		/// <summary>
		/// Static initializers run in textual order, so the height is already 80 here and the
		/// default window starts at 288 - 40 = 248.
		/// </summary>
		private static int START_ZEILE = 288 - SUCH_BALKEN_HÖHE / 2;

        /// <summary>
        /// Exclusive end row. END_ZEILE - START_ZEILE must equal SUCH_BALKEN_HÖHE, because the
        /// extracted image has END-START rows while the scans walk SUCH_BALKEN_HÖHE rows and index
        /// the per-row arrays by that row number.
        /// </summary>
        private static int END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;


        /// <summary>
        /// Per-row centre of each spot, the midpoint of its first and last column at or above the
        /// threshold; a row without a hit keeps 0 and is left out of the averages. Sized from the
        /// static height when the instance is created.
        /// </summary>
        private float[] _mitteLinks = new float[SUCH_BALKEN_HÖHE];
        private float[] _mitteRechts = new float[SUCH_BALKEN_HÖHE];
        /// <summary>
        /// Per-row first and last bright columns of each spot, written during a scan and read back
        /// at once to form the midpoints.
        /// </summary>
        private ushort[] _startLinks = new ushort[SUCH_BALKEN_HÖHE];
        private ushort[] _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
        private ushort[] _startRechts = new ushort[SUCH_BALKEN_HÖHE];
        private ushort[] _endeRechts = new ushort[SUCH_BALKEN_HÖHE];

        /// <summary>
        /// Calibration table indexed by whole pixel spacing and holding the distance for that
        /// spacing. It has 901 entries so the K70HD interpolation can read index 900. Each
        /// QmInitKalListe method writes only its own index range, so entries outside that range
        /// keep values from a table loaded earlier.
        /// </summary>
        private float[] _qmKalListe = new float[900 + 1];
        /// <summary>
        /// Snapshot of the table, taken only at the end of a K70HD load.
        /// </summary>
        private float[] _qmKalListeOrg;

        /// <summary>
        /// A pixel byte of 128 or more counts as part of a laser spot in every scan.
        /// </summary>
        private byte SCHWELLWERT = 128;

        /// <summary>
        /// Current camera light level. Null switches off the light regulation in FindeLaserpunkte.
        /// </summary>
        private double? _lichtStartWert;

        /// <summary>
        /// Last accepted end and start columns of the right spot. They persist across rows and
        /// frames so TestFindePunkteUndAnzeigen can reject a right spot that jumps more than 10
        /// columns; 0 means no reference yet.
        /// </summary>
        public int _lastSpalteRechtsRechts;
        public int _lastSpalteRechtsLinks;

        /// <summary>
        /// Only the absolute value is used: BerechneDurchmesser enlarges every diameter by 5
        /// percent with it.
        /// </summary>
        private const double PROZENT_KREIS2 = -5d;

        /// <summary>
        /// Pixel/distance pairs for GetEntfernung. Only SetK70HDParameter and SetFWHDParameter
        /// assign it, so it stays null until one of them has run.
        /// </summary>
        private List<PixelEntfernung> _pixelEntfernungs;

        /// <summary>
        /// Computed (diameter, distance) pairs from the K60 modes. TestFindePunkteUndAnzeigen
        /// clears it once it holds more than 25 entries, so it never exceeds 26.
        /// </summary>
        private List<Tuple<double, float>> _alleDurchmesserBerechnet = new List<Tuple<double, float>>();

        /// <summary>
        /// Added to every GetEntfernung result. Each setup resets it: 41.3 for FWHD, 32.75 for all
        /// others.
        /// </summary>
        private double _abstandDrehachse = 32.75;

        /// <summary>
        /// Loads the K70 table so the table matches the initial mode K70 before any setup has run.
        /// </summary>
        public VideoBildAnalyzer()
        {
            QmInitKalListe_K70();
        }

        /// <summary>
        /// Returns the live array itself, so a caller sees later reloads and any change it makes
        /// affects the lookups.
        /// </summary>
        public float[] QmKalListe
        {
            get { return _qmKalListe; }
        }

        /// <summary>
        /// Camera peripherals used for light control. The setups and FindeLaserpunkte reach through
        /// it only with null checks, so a missing value only disables regulation.
        /// </summary>
        public IPeripherie Peripherie { get; internal set; }

        /// <summary>
        /// The AktModus setter maps each mode to a calibration table: K60 shares the K70 table,
        /// K60HD the K70Plus table, and FWHD has no case and keeps whatever table is loaded.
        /// </summary>
        public enum Modi
        {
            K60,
            K60HD,
            K70,
            K70Plus,
            K70FL, 
            K70HD,
            K70Plus2022,
            FWHD
        }

        private Modi _aktModus = Modi.K70;
        /// <summary>
        /// Changing the mode clears LichtStartWert and reloads the calibration table for the new
        /// mode.
        /// </summary>
        public Modi AktModus
        {
            get { return _aktModus; }
            set
            {
                // Assigning the current mode does nothing, except for K70HD, which reloads every
                // time. For example, K70 to K70 leaves the light value alone, but K70HD to K70HD
                // reloads the table and nulls it.
                if (value.Equals(_aktModus) && value != Modi.K70HD)
                {
                    return;
                }

                // Cleared before the table load. A setup that wants light regulation must
                // therefore assign LichtStartWert after AktModus, as the K60HD, K70HD, FWHD,
                // K70Plus and K70Plus2022 setups do.
                LichtStartWert = null;
                switch (value)
                {
                    case Modi.K70:
					case Modi.K70FL:
						QmInitKalListe_K70();
						break;
					case Modi.K70Plus:
                        QmInitKalListe_K70Plus();
                        break;
                    case Modi.K70Plus2022:
                        QmInitKalListe_K70Plus2022();
                        break;
                    case Modi.K60:
                        QmInitKalListe_K70();
                        break;
                    case Modi.K60HD:
                        QmInitKalListe_K70Plus();
                        break;
                    case Modi.K70HD:
                        QmInitKalListe_K70HD();
                        break;
                }

                // The mode is stored only after its table is loaded; for FWHD no case matches and
                // the previous table stays active.
                _aktModus = value;
            }
        }

		/// <summary>
		/// Selects the window centre row in the K60, K70, K70Plus and K70Plus2022 setups: 360 when
		/// true, 288 when false.
		/// </summary>
		public bool IsCompactPlus { get; set; }
		/// <summary>
		/// Read by callers after frames are evaluated in a K60 mode; SetK60Parameter replaces the
		/// list with a new empty one.
		/// </summary>
		public List<Tuple<double, float>> AlleDurchmesserBerechnet
		{
			get { return _alleDurchmesserBerechnet; }
			set
			{
				_alleDurchmesserBerechnet = value;
			}
		}
        /// <summary>
        /// Nullable light level that FindeLaserpunkte moves by 1 per frame and writes to the camera
        /// hardware.
        /// </summary>
        public double? LichtStartWert
        {
            get
            {
                return _lichtStartWert;
            }
            set
            {
                _lichtStartWert = value;
            }
        }


        /// <summary>
        /// K60 setup: a 120-row window centred on row 360 (rows 300 to 419) for CompactPlus or on
        /// 288 (rows 228 to 347) otherwise. No light value is set, so after a mode change the
        /// setter's null leaves regulation off.
        /// </summary>
        internal void SetK60Parameter()
        {
	        _abstandDrehachse = 32.75;
            AktModus = Modi.K60;
            // Starts a fresh diameter history for the K60 measurement.
            _alleDurchmesserBerechnet = new List<Tuple<double, float>>();

			SUCH_BALKEN_HÖHE = 120;

            if (IsCompactPlus)
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }
            else
            {
                START_ZEILE = 288 - SUCH_BALKEN_HÖHE / 2;
            }

            // The end row follows the start so the extracted image and the scans use the same
            // number of rows.
            END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;

            // Reallocated so every row of the new window has a slot; the scans index these arrays
            // up to SUCH_BALKEN_HÖHE.
            _mitteLinks = new float[SUCH_BALKEN_HÖHE];
            _mitteRechts = new float[SUCH_BALKEN_HÖHE];
            _startLinks = new ushort[SUCH_BALKEN_HÖHE];
            _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
            _startRechts = new ushort[SUCH_BALKEN_HÖHE];
            _endeRechts = new ushort[SUCH_BALKEN_HÖHE];
        }

        /// <summary>
        /// K60HD setup: 400 rows centred on row 360 whichever IsCompactPlus says, that is rows 160
        /// to 559, with the light starting at 100, the upper bound the K60HD regulation allows.
        /// </summary>
        internal void SetK60HDParameter()
        {
	        _abstandDrehachse = 32.75;
			AktModus = Modi.K60HD;

			// Must follow the AktModus assignment, because the setter clears the light value when
			// the mode changes.
			LichtStartWert = 100;

            SUCH_BALKEN_HÖHE = 400;

            if (IsCompactPlus)
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }
            else
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }

            END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;

            _mitteLinks = new float[SUCH_BALKEN_HÖHE];
            _mitteRechts = new float[SUCH_BALKEN_HÖHE];
            _startLinks = new ushort[SUCH_BALKEN_HÖHE];
            _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
            _startRechts = new ushort[SUCH_BALKEN_HÖHE];
            _endeRechts = new ushort[SUCH_BALKEN_HÖHE];
        }

        /// <summary>
        /// K70HD setup: keeps the pixel/distance list for GetEntfernung, reloads the K70HD table
        /// (this mode always reloads) and starts the light at 100.
        /// </summary>
        internal void SetK70HDParameter(List<PixelEntfernung> pixelEntfernungs)
        {
	        _abstandDrehachse = 32.75;
            _pixelEntfernungs = pixelEntfernungs;
			AktModus = Modi.K70HD;

			LichtStartWert = 100;

            SUCH_BALKEN_HÖHE = 400;

            if (IsCompactPlus)
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }
            else
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }

            END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;

            // Replaces the window computed just above (rows 160 to 559) with rows 20 to 699, 680
            // rows. The arrays below are sized with this final height.
            SUCH_BALKEN_HÖHE = 680;
            START_ZEILE = 20;
            END_ZEILE = 700;

            _mitteLinks = new float[SUCH_BALKEN_HÖHE];
            _mitteRechts = new float[SUCH_BALKEN_HÖHE];
            _startLinks = new ushort[SUCH_BALKEN_HÖHE];
            _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
            _startRechts = new ushort[SUCH_BALKEN_HÖHE];
            _endeRechts = new ushort[SUCH_BALKEN_HÖHE];
        }

        /// <summary>
        /// FWHD setup: same list and 20-to-699 window as K70HD but a rotation-axis offset of 41.3
        /// for GetEntfernung. The calibration table is not reloaded, because AktModus has no case
        /// for FWHD.
        /// </summary>
        internal void SetFWHDParameter(List<PixelEntfernung> pixelEntfernungs)
        {
            _pixelEntfernungs = pixelEntfernungs;
            AktModus = Modi.FWHD;

            LichtStartWert = 100;
            _abstandDrehachse = 41.3;

            SUCH_BALKEN_HÖHE = 400;

            START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;

            END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;

            SUCH_BALKEN_HÖHE = 680;
            START_ZEILE = 20;
            END_ZEILE = 700;

            _mitteLinks = new float[SUCH_BALKEN_HÖHE];
            _mitteRechts = new float[SUCH_BALKEN_HÖHE];
            _startLinks = new ushort[SUCH_BALKEN_HÖHE];
            _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
            _startRechts = new ushort[SUCH_BALKEN_HÖHE];
            _endeRechts = new ushort[SUCH_BALKEN_HÖHE];
        }

        /// <summary>
        /// K70 or K70FL setup: 80 rows centred on row 360 (rows 320 to 399) or 288 (rows 248 to
        /// 327). No light value is set, so after a mode change regulation stays off.
        /// </summary>
        internal void SetK70Parameter(bool isFL = false)
        {
	        _abstandDrehachse = 32.75;

			if (isFL)
            {
                AktModus = Modi.K70FL;
            }
            else
            {
                AktModus = Modi.K70;
            }

            SUCH_BALKEN_HÖHE = 80;

            if (IsCompactPlus)
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }
            else
            {
                START_ZEILE = 288 - SUCH_BALKEN_HÖHE / 2;
            }

            END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;

            _mitteLinks = new float[SUCH_BALKEN_HÖHE];
            _mitteRechts = new float[SUCH_BALKEN_HÖHE];
            _startLinks = new ushort[SUCH_BALKEN_HÖHE];
            _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
            _startRechts = new ushort[SUCH_BALKEN_HÖHE];
            _endeRechts = new ushort[SUCH_BALKEN_HÖHE];
        }

        /// <summary>
        /// K70Plus setup: same 80-row window as K70, with the light seeded from the camera's
        /// current level so regulation continues from there.
        /// </summary>
        internal void SetK70PlusParameter()
        {
	        _abstandDrehachse = 32.75;
			AktModus = Modi.K70Plus;
            SUCH_BALKEN_HÖHE = 80;

            // Null when Peripherie or its KameraLicht is missing, which keeps regulation off.
            LichtStartWert = Peripherie?.KameraLicht?.Licht;
            if (IsCompactPlus)
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }
            else
            {
                START_ZEILE = 288 - SUCH_BALKEN_HÖHE / 2;
            }

            END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;

            _mitteLinks = new float[SUCH_BALKEN_HÖHE];
            _mitteRechts = new float[SUCH_BALKEN_HÖHE];
            _startLinks = new ushort[SUCH_BALKEN_HÖHE];
            _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
            _startRechts = new ushort[SUCH_BALKEN_HÖHE];
            _endeRechts = new ushort[SUCH_BALKEN_HÖHE];
        }

        /// <summary>
        /// K70Plus2022 setup: same window and light seeding as K70Plus but with the scaled
        /// K70Plus2022 table. FindeLaserpunkte steps the light only in K70Plus and K60HD, so in
        /// this mode the seeded value is not changed there.
        /// </summary>
        internal void SetK70Plus2022Parameter()
        {
	        _abstandDrehachse = 32.75;
			AktModus = Modi.K70Plus2022;
            SUCH_BALKEN_HÖHE = 80;

            LichtStartWert = Peripherie?.KameraLicht?.Licht;
            if (IsCompactPlus)
            {
                START_ZEILE = 360 - SUCH_BALKEN_HÖHE / 2;
            }
            else
            {
                START_ZEILE = 288 - SUCH_BALKEN_HÖHE / 2;
            }

            END_ZEILE = START_ZEILE + SUCH_BALKEN_HÖHE;

            _mitteLinks = new float[SUCH_BALKEN_HÖHE];
            _mitteRechts = new float[SUCH_BALKEN_HÖHE];
            _startLinks = new ushort[SUCH_BALKEN_HÖHE];
            _endeLinks = new ushort[SUCH_BALKEN_HÖHE];
            _startRechts = new ushort[SUCH_BALKEN_HÖHE];
            _endeRechts = new ushort[SUCH_BALKEN_HÖHE];
        }

        /// <summary>
        /// Copies the window rows out of the frame and returns the raw spot centres and their
        /// difference, with no calibration, light control or drawing. The buffer must hold at least
        /// END_ZEILE rows of videoWidth pixels of 4 bytes each.
        /// </summary>
        internal FindLaserpunkteResult FindeLaserpunkteAbstandPixel(IntPtr buffer, int videoWidth)
        {
            unsafe
            {
                byte* bufferPtr = (byte*)buffer;

                // The extracted image has END-START rows by videoWidth columns, matching the row
                // count the scan walks.
                var rotwerteBild = new byte[END_ZEILE - START_ZEILE, videoWidth];
                var boxZeilenCount = 0;
                var boxSpaltenCount = 0;
                // Takes the byte at offset 1 of every 4-byte pixel, starting at the first window
                // row. With width 720 and start row 248, the first index is 248 * 720 * 4 + 1 =
                // 714241, and stepping by 4 visits 80 * 720 = 57600 pixels.
                for (var i = START_ZEILE * videoWidth * 4 + 1; i < END_ZEILE * videoWidth * 4 + 1; i += 4)
                {
                    rotwerteBild[boxZeilenCount, boxSpaltenCount] = bufferPtr[i];
                    boxSpaltenCount++;
                    // After videoWidth pixels the column wraps to 0 and the next image row begins,
                    // so the image is filled row by row.
                    if (boxSpaltenCount >= videoWidth)
                    {
                        boxZeilenCount++;
                        boxSpaltenCount = 0;
                    }
                }

                return TestFindePunkteUndAnzeigenPixel(rotwerteBild, videoWidth);
            }
        }

        /// <summary>
        /// Same extraction as FindeLaserpunkteAbstandPixel, plus a count of near-saturated pixels
        /// that drives the light regulation. The result is the calibrated distance from
        /// TestFindePunkteUndAnzeigen, which also draws on g in the K60 modes.
        /// </summary>
        internal float FindeLaserpunkte(IntPtr buffer, int videoWidth, System.Drawing.Graphics g)
        {
            unsafe
            {
                byte* bufferPtr = (byte*)buffer;

                var rotwerteBild = new byte[END_ZEILE - START_ZEILE, videoWidth];
                var boxZeilenCount = 0;
                var boxSpaltenCount = 0;
                var count = 0;
                for (var i = START_ZEILE * videoWidth * 4 + 1; i < END_ZEILE * videoWidth * 4 + 1; i += 4)
                {
                    // Pixels at 250 or more in the whole window are counted; the count decides
                    // whether the light is dimmed or raised.
                    if (bufferPtr[i] >= 250)
                    {
                        count++;
                    }
                    rotwerteBild[boxZeilenCount, boxSpaltenCount] = bufferPtr[i];
                    boxSpaltenCount++;
                    if (boxSpaltenCount >= videoWidth)
                    {
                        boxZeilenCount++;
                        boxSpaltenCount = 0;
                    }
	            }

				// Regulation needs both a light value and a camera light object, and it acts only
				// in K70Plus and K60HD.
				if (LichtStartWert != null)
				{
                    if (Peripherie?.KameraLicht != null)
                    {
                        if (AktModus == Modi.K70Plus)
                        {
                            // More than 150 bright pixels dims by 1 and 100 or fewer raises by 1;
                            // 101 to 150 keeps the level. The range is 5 to 95, so 95 with a count
                            // of 80 goes to 96 and is clamped back to 95.
                            if (count > 150)
                            {
                                LichtStartWert -= 1;
                                if (LichtStartWert < 5)
                                {
                                    LichtStartWert = 5;
                                }
                            }
                            else if (count <= 100)
                            {
                                LichtStartWert += 1;
                                if (LichtStartWert > 95)
                                {
                                    LichtStartWert = 95;
                                }
                            }
                            // The level is written to the camera light on every frame, even when
                            // it did not change.
                            Peripherie.KameraLicht.Licht = (double)LichtStartWert;
                        }
                        else if (AktModus == Modi.K60HD)
                        {
                            // K60HD uses the same thresholds with a range of 1 to 100. For
                            // example, 100 with 200 bright pixels becomes 99.
                            if (count > 150)
                            {
                                LichtStartWert -= 1;
                                if (LichtStartWert < 1)
                                {
                                    LichtStartWert = 1;
                                }
                            }
                            else if (count <= 100)
                            {
                                LichtStartWert += 1;
                                if (LichtStartWert > 100)
                                {
                                    LichtStartWert = 100;
                                }
                            }
                            // For K60HD the level, cut to a short, goes as an exposure-time CAN
                            // message addressed with the HD camera's IP address instead of through
                            // KameraLicht.
                            var msg = Peripherie?.CanMessageProviderHD?.GetBelichtungsZeitLaserModus((short)LichtStartWert.Value);
                            msg.IP_ADDRESS = (uint)((IKameraHD)Peripherie?.KameraRenveno).IPAdresse;
                            Peripherie?.SendToCan(msg);
                        }
                    }
                }

                // The light change affects only later frames; this frame is evaluated as captured.
                return TestFindePunkteUndAnzeigen(rotwerteBild, videoWidth, g);
            }
        }


        /// <summary>
        /// Linear search for the list entry whose Pixel is closest to the measured spacing, then
        /// its distance plus the rotation-axis offset. The strict comparison keeps the first entry
        /// on ties, and an empty list yields 0 plus the offset. Example: entries (100, 50) and
        /// (120, 40) with input 112 give deviations 12 and 8, so 40 + 32.75 = 72.75.
        /// </summary>
        internal double GetEntfernung(double pixelAbstandKomma)
        {
            double nearestEntfernung = 0;
            double minAbweichung = double.MaxValue;
            foreach (var e in _pixelEntfernungs)
            {
                var abweichungPixel = Math.Abs(e.Pixel - pixelAbstandKomma);
                if (abweichungPixel < minAbweichung)
                {
                    nearestEntfernung = e.Entfernung;
                    minAbweichung = abweichungPixel;
                }
            }
            return nearestEntfernung + _abstandDrehachse;
        }

        /// <summary>
        /// Extracts the window, finds both spots and draws the rounded pixel spacing as text and a
        /// vertical line at each spot centre onto g. It applies no calibration and returns nothing.
        /// </summary>
        internal void FindeLaserpunkteK70Plus(IntPtr bufferPtr, int videoWidth, System.Drawing.Graphics g)
        {
            unsafe
            {
                byte* buffer = (byte*)bufferPtr;

                var rotwerteBild = new byte[END_ZEILE - START_ZEILE, videoWidth];
                var boxZeilenCount = 0;
                var boxSpaltenCount = 0;
                for (var i = START_ZEILE * videoWidth * 4 + 1; i < END_ZEILE * videoWidth * 4 + 1; i += 4)
                {
                    rotwerteBild[boxZeilenCount, boxSpaltenCount] = buffer[i];
                    boxSpaltenCount++;
                    if (boxSpaltenCount >= videoWidth)
                    {
                        boxZeilenCount++;
                        boxSpaltenCount = 0;
                    }
                }

                var anzahlLinks = 0;
                float sumLinks = 0;
                var anzahlRechts = 0;
                float sumRechts = 0;
                // For each row the left spot is sought between column 40 and width/2 and the right
                // spot between width/2 and width minus 40. The centres are reset first, so a row
                // without a hit reads 0.
                for (var zeile = 0; zeile < SUCH_BALKEN_HÖHE; zeile++)
                {
                    _mitteLinks[zeile] = 0.0f;
                    _mitteRechts[zeile] = 0.0f;
                    // Das Messlicht liegt immer hinter dem Bundwert, deshalb ist die Spale nur 0-720/2
                    for (_spalte = BILD_RAND; _spalte <= videoWidth / 2; _spalte++)
                    {
                        // The first column at or above the threshold marks the spot start, and the
                        // backward search then finds its last bright column. With bright columns
                        // 300 to 310, start is 300, end is 310 and the centre is 305.
                        if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                        _startLinks[zeile] = (ushort)_spalte;
                        // The backward search always stops, at the latest at the start column
                        // already found, so every row with a start also gets an end and is
                        // counted.
                        for (_spalte = videoWidth / 2; _spalte >= BILD_RAND; _spalte--)
                        {
                            if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                            _endeLinks[zeile] = (ushort)_spalte;
                            _mitteLinks[zeile] = (_startLinks[zeile] + _endeLinks[zeile]) / 2.0f;
                            anzahlLinks++;
                            sumLinks += _mitteLinks[zeile];
                            break;
                        }

                        break;
                    }

                    // The right half runs forward from width/2 for the start and backward from
                    // width minus 40 for the end; at width 720 that is columns 360 to 680. Column
                    // width/2 belongs to both halves.
                    for (_spalte = videoWidth / 2; _spalte <= videoWidth - BILD_RAND; _spalte++)
                    {
                        if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                        _startRechts[zeile] = (ushort)_spalte;
                        for (_spalte = videoWidth - BILD_RAND; _spalte >= videoWidth / 2; _spalte--)
                        {
                            if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                            _endeRechts[zeile] = (ushort)_spalte;
                            _mitteRechts[zeile] = (_startRechts[zeile] + _endeRechts[zeile]) / 2.0f;
                            anzahlRechts++;
                            sumRechts += _mitteRechts[zeile];
                            break;
                        }

                        break;
                    }
                }

                // Averages over the rows that had a hit. With no hit, float 0/0 gives NaN, which
                // the checks before drawing catch.
                var linksPol = sumLinks / anzahlLinks;
                var rechtsPol = sumRechts / anzahlRechts;
                // Rounded to two decimals; centres 305.0 and 505.5 show as 200.5px.
                var diff = Math.Round(rechtsPol - linksPol, 2);
				// The font is disposed once the text is drawn at (10, 10).
				using (var font = new System.Drawing.Font("Arial", 14))
				g.DrawString(diff.ToString() + "px", font, System.Drawing.Brushes.White, new System.Drawing.PointF(10f, 10f));
	            // The line sits at the truncated centre from y 10 to 550 and is skipped when that
	            // half had no bright row.
	            if (!double.IsNaN(linksPol))
	            {
		            var x = (int)linksPol;
		            using (var pen = new System.Drawing.Pen(System.Drawing.Brushes.White, 2))
		            g.DrawLine(pen,
			            new System.Drawing.PointF(x, 10),
			            new System.Drawing.PointF(x, 550));
				}

	            if (!double.IsNaN(rechtsPol))
	            {
		            var x = (int)rechtsPol;
		            using (var pen = new System.Drawing.Pen(System.Drawing.Brushes.White, 2))
		            g.DrawLine(pen,
			            new System.Drawing.PointF(x, 10),
			            new System.Drawing.PointF(x, 550));
	            }
            }
        }


        /// <summary>
        /// Same row scan as FindeLaserpunkteK70Plus without drawing. It returns the unrounded
        /// difference and both centres, any of which is NaN when a half had no bright row.
        /// </summary>
        private FindLaserpunkteResult TestFindePunkteUndAnzeigenPixel(byte[,] rotwerteBild, int videoWidth)
        {
            var anzahlLinks = 0;
            float sumLinks = 0;

            var anzahlRechts = 0;
            float sumRechts = 0;
            for (var zeile = 0; zeile < SUCH_BALKEN_HÖHE; zeile++)
            {
                _mitteLinks[zeile] = 0.0f;
                _mitteRechts[zeile] = 0.0f;

                for (_spalte = BILD_RAND; _spalte <= videoWidth / 2; _spalte++)
                {
                    if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                    _startLinks[zeile] = (ushort)_spalte;

                    for (_spalte = videoWidth / 2; _spalte >= BILD_RAND; _spalte--)
                    {
                        if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                        _endeLinks[zeile] = (ushort)_spalte;
                        _mitteLinks[zeile] = (_startLinks[zeile] + _endeLinks[zeile]) / 2.0f;

                        anzahlLinks++;
                        sumLinks += _mitteLinks[zeile];
                        break;
                    }

                    break;
                }

                for (_spalte = videoWidth / 2; _spalte <= videoWidth - BILD_RAND; _spalte++)
                {
                    if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                    _startRechts[zeile] = (ushort)_spalte;

                    for (_spalte = videoWidth - BILD_RAND; _spalte >= videoWidth / 2; _spalte--)
                    {
                        if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                        _endeRechts[zeile] = (ushort)_spalte;
                        _mitteRechts[zeile] = (_startRechts[zeile] + _endeRechts[zeile]) / 2.0f;
                        anzahlRechts++;
                        sumRechts += _mitteRechts[zeile];
                        break;
                    }

                    break;
                }
            }

            var linksPol = sumLinks / anzahlLinks;
            var rechtsPol = sumRechts / anzahlRechts;
            var pixelAbstandKomma = rechtsPol - linksPol;
            return new FindLaserpunkteResult(pixelAbstandKomma, linksPol, rechtsPol);
        }

        /// <summary>
        /// Scans like the other finders but checks the right spot against the columns accepted
        /// before. It then converts the whole-pixel spacing per mode, limits it to 30 to 700 and
        /// reads the distance from the calibration table. In the K60 modes it also draws the spot
        /// lines and records a diameter. Spacings under 30 return 0.
        /// </summary>
        private float TestFindePunkteUndAnzeigen(byte[,] rotwerteBild, int videoWidth, System.Drawing.Graphics g)
        {
            var anzahlLinks = 0;
            float sumLinks = 0;

            var anzahlRechts = 0;
            float sumRechts = 0;
            for (var zeile = 0; zeile < SUCH_BALKEN_HÖHE; zeile++)
            {
                _mitteLinks[zeile] = 0.0f;
                _mitteRechts[zeile] = 0.0f;

                for (_spalte = BILD_RAND; _spalte <= videoWidth / 2; _spalte++)
                {
                    if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                    _startLinks[zeile] = (ushort)_spalte;

                    for (_spalte = videoWidth / 2; _spalte >= BILD_RAND; _spalte--)
                    {
                        if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                        _endeLinks[zeile] = (ushort)_spalte;
                        _mitteLinks[zeile] = (_startLinks[zeile] + _endeLinks[zeile]) / 2.0f;

                        anzahlLinks++;
                        sumLinks += _mitteLinks[zeile];
                        break;
                    }

                    break;
                }

                for (_spalte = videoWidth / 2; _spalte <= videoWidth - BILD_RAND; _spalte++)
                {
                    if (rotwerteBild[zeile, _spalte] < SCHWELLWERT) continue;
                    _startRechts[zeile] = (ushort)_spalte;
                    // A right-spot start more than 10 columns from the last accepted one drops the
                    // row and makes the new column the reference. With reference 500, a start at
                    // 520 is dropped and becomes the reference, so a next row starting at 521 is
                    // accepted. The reference survives between frames.
                    if (_lastSpalteRechtsLinks > 0 && Math.Abs(_spalte - _lastSpalteRechtsLinks) > 10)
                    {
                        // Störungen auf der anderen Seite nicht als Laserpunkt akzeptieren ... 
                        _lastSpalteRechtsLinks = _spalte;
                        break;
                    }
                    _lastSpalteRechtsLinks = _spalte;

                    for (_spalte = videoWidth - BILD_RAND; _spalte >= videoWidth / 2; _spalte--)
                    {
                        if (rotwerteBild[zeile, _spalte] < SCHWELLWERT)
                        {
                            continue;
                        }

                        // Same check for the end column. The start reference was already moved to
                        // this row's start before a rejected end drops the row.
                        if (_lastSpalteRechtsRechts > 0 && Math.Abs(_spalte - _lastSpalteRechtsRechts) > 10)
                        {
                            // Störungen auf der anderen Seite nicht als Laserpunkt akzeptieren ... 
                            _lastSpalteRechtsRechts = _spalte;
                            break;
                        }
                        _endeRechts[zeile] = (ushort)_spalte;
                        _mitteRechts[zeile] = (_startRechts[zeile] + _endeRechts[zeile]) / 2.0f;
                        anzahlRechts++;
                        sumRechts += _mitteRechts[zeile];
                        _lastSpalteRechtsRechts = _spalte;
                        break;
                    }

                    break;
                }
            }

            var linksPol = sumLinks / anzahlLinks;
            var rechtsPol = sumRechts / anzahlRechts;

            // In K70, K70Plus and K70FL the centres are rescaled by 768/720, so a centre at 360
            // becomes 384.
            if (AktModus == Modi.K70 || AktModus == Modi.K70Plus || AktModus == Modi.K70FL)
            {
                linksPol = (sumLinks / anzahlLinks * 768.0f / BREITE_CompactPlus);
                rechtsPol = (sumRechts / anzahlRechts * 768.0f / BREITE_CompactPlus);
            }

            // Each average is truncated to ushort before subtracting, so the spacing is a whole
            // int: 505.6 and 305.2 give 505 - 305 = 200.
            var pixelAbstandKomma = (ushort)(sumRechts / anzahlRechts) - (ushort)(sumLinks / anzahlLinks);

            // Mode conversion. K60HD divides by 1.135 and truncates (300 becomes 264), K70
            // multiplies by 768/720 in integer arithmetic and takes the absolute value (300
            // becomes 320), and K70FL divides by 0.95 (300 becomes 315). The other modes keep the
            // raw spacing.
            if (AktModus == Modi.K60HD)
            {
                pixelAbstandKomma = (ushort)(pixelAbstandKomma / 1.135);
            }
            else if (AktModus == Modi.K70)
            {
                pixelAbstandKomma = Math.Abs(pixelAbstandKomma * 768 / BREITE_CompactPlus);
            }
            else if (AktModus == Modi.K70FL)
            {
                pixelAbstandKomma = (ushort)(pixelAbstandKomma / 0.95);
            }

            // 700 is the highest index every table fills, so the lookup below stays inside loaded
            // entries.
            if (pixelAbstandKomma > 700)
            {
                pixelAbstandKomma = 700;
            }

			// Below index 30 no table has entries, so short spacings, including negative ones in
			// the unconverted modes, return 0 before the lookup.
			if (pixelAbstandKomma < 30)
			{
				return 0;
			}

			var entfernung = _qmKalListe[pixelAbstandKomma];
            if (AktModus == Modi.K60 || AktModus == Modi.K60HD)
            {
                // In the K60 modes the spot centres are drawn as 5-pixel-wide vertical lines from
                // y 10 to 550, skipped when a half found nothing.
                if (!double.IsNaN(linksPol))
                {
                    using (var pen = new System.Drawing.Pen(System.Drawing.Brushes.White, 5))
                    g.DrawLine(pen,
                        new System.Drawing.PointF(linksPol, 10),
                        new System.Drawing.PointF(linksPol, 550));
                }

                if (!double.IsNaN(rechtsPol))
                {
                    using (var pen = new System.Drawing.Pen(System.Drawing.Brushes.White, 5))
                    g.DrawLine(pen,
                        new System.Drawing.PointF(rechtsPol, 10),
                        new System.Drawing.PointF(rechtsPol, 550));
                }
            }

            if (AktModus == Modi.K60 || AktModus == Modi.K60HD)
            {
                // The first point lies at 0.8 times the distance (50 becomes 40) at -90 degrees;
                // the other two use fixed radii and angles. The diameter of the circle through the
                // three points is stored with the distance.
                var radius1 = (entfernung / 100f) * 80;
                var radius1PointT = BerechnePunkt(radius1, -90);

                var radius2 = 33.785f;
                var radius3 = 27.689f;

                var radius2PointT1 = BerechnePunkt(radius2, 41.76);

                var radius3PointT2 = BerechnePunkt(radius3, 130.89);

                var d = BerechneDurchmesser(radius1PointT, radius2PointT1, radius3PointT2);

                // Cleared only when more than 25 entries exist, so the list grows to 26 before it
                // starts again.
                if (AlleDurchmesserBerechnet.Count > 25)
                {
                    AlleDurchmesserBerechnet.Clear();
                }
                AlleDurchmesserBerechnet.Add(new Tuple<double, float>(d, entfernung));
            }

            return entfernung;
        }

        /// <summary>
        /// Rotates the point (0, länge) about the origin by winkel degrees with a WPF
        /// RotateTransform, so the result always lies at distance länge from the origin.
        /// </summary>
        private Point BerechnePunkt(float länge, double winkel)
        {
            var t = new RotateTransform(winkel);
            var r = new Point(0, länge);
            return t.Transform(r);
        }

        /// <summary>
        /// Twice the circle radius enlarged by (100 + 5) / 100 = 1.05: a radius of 20 gives 42. The
        /// centre is computed but not returned.
        /// </summary>
        private double BerechneDurchmesser(Point p1, Point p2, Point p3)
        {
            Point center = new Point();
            float radius = 0;
            FindCircleCenterThreePointsBase(p1, p2, p3, out center, out radius);
            return (radius * 2) * ((100 + Math.Abs(PROZENT_KREIS2)) / 100);
        }

        /// <summary>
        /// Finds the circle through a, b and c by intersecting the perpendicular bisectors of ab
        /// and bc. The points must not be collinear and a.Y must differ from b.Y, otherwise the
        /// divisions are by zero and give infinite or NaN results.
        /// </summary>
        private void FindCircleCenterThreePointsBase(Point a, Point b, Point c, out Point center, out float radius)
        {
            //https://math.stackexchange.com/questions/213658/get-the-equation-of-a-circle-when-given-3-points

            var midAX = (b.X + a.X) / 2.0d;
            var midAY = (b.Y + a.Y) / 2.0d;
            // Direction of ab with its y negated; the bisector of ab is then y = midAY + slopeA /
            // slopeA2 * (x - midAX), and likewise for bc.
            var slopeA = b.X - a.X;
            var slopeA2 = -(b.Y - a.Y);

            var midBX = (c.X + b.X) / 2.0d;
            var midBY = (c.Y + b.Y) / 2.0d;
            var slopeB = c.X - b.X;
            var slopeB2 = -(c.Y - b.Y);

            // Setting the two bisector equations equal and solving for x gives the centre's x; the
            // ab bisector then gives its y.
            var centerX = (midAY * slopeA2 * slopeB2 + midBX * slopeA2 * slopeB - midAX * slopeA * slopeB2 - midBY * slopeA2 * slopeB2) / (slopeA2 * slopeB - slopeA * slopeB2);
            var centerY = ((centerX - midAX) * slopeA / slopeA2) + midAY;

            center = new Point(centerX, centerY);

            var diffX = centerX - a.X;
            var diffY = centerY - a.Y;

            // The radius is the distance from the centre to a, which equals the distance to b and
            // c.
            radius = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
        }


        /// <summary>
        /// K70HD table: nodes every 10 pixels from 40 to 900, each reduced by a 35 offset; node 40
        /// becomes 359.86 - 35 = 324.86. Indices below 40 are not written and keep what an earlier
        /// table put there.
        /// </summary>
        private void QmInitKalListe_K70HD()
        {
            var offset = 35f;
            _qmKalListe[900] = 65.04f - offset;
            _qmKalListe[890] = 65.37f - offset;
            _qmKalListe[880] = 65.7f - offset;
            _qmKalListe[870] = 66.03f - offset;
            _qmKalListe[860] = 66.36f - offset;
            _qmKalListe[850] = 66.69f - offset;
            _qmKalListe[840] = 67.02f - offset;
            _qmKalListe[830] = 67.35f - offset;
            _qmKalListe[820] = 67.68f - offset;
            _qmKalListe[810] = 68.01f - offset;
            _qmKalListe[800] = 68.34f - offset;
            _qmKalListe[790] = 68.67f - offset;
            _qmKalListe[780] = 69f - offset;
            _qmKalListe[770] = 69.33f - offset;
            _qmKalListe[760] = 69.66f - offset;
            _qmKalListe[750] = 69.99f - offset;
            _qmKalListe[740] = 70.32f - offset;
            _qmKalListe[730] = 70.65f - offset;
            _qmKalListe[720] = 70.98f - offset;
            _qmKalListe[710] = 71.31f - offset;
            _qmKalListe[700] = 71.64f - offset;
            _qmKalListe[690] = 71.97f - offset;
            _qmKalListe[680] = 72.3f - offset;
            _qmKalListe[670] = 72.63f - offset;
            _qmKalListe[660] = 72.96f - offset;
            _qmKalListe[650] = 73.29f - offset;
            _qmKalListe[640] = 73.62f - offset;
            _qmKalListe[630] = 73.95f - offset;
            _qmKalListe[620] = 74.3f - offset;
            _qmKalListe[610] = 74.63f - offset;
            _qmKalListe[600] = 74.99f - offset;
            _qmKalListe[590] = 75.41f - offset;
            _qmKalListe[580] = 75.77f - offset;
            _qmKalListe[570] = 76.21f - offset;
            _qmKalListe[560] = 76.66f - offset;
            _qmKalListe[550] = 77.12f - offset;
            _qmKalListe[540] = 77.55f - offset;
            _qmKalListe[530] = 78f - offset;
            _qmKalListe[520] = 78.48f - offset;
            _qmKalListe[510] = 79.01f - offset;
            _qmKalListe[500] = 79.56f - offset;
            _qmKalListe[490] = 80.08f - offset;
            _qmKalListe[480] = 80.57f - offset;
            _qmKalListe[470] = 81.22f - offset;
            _qmKalListe[460] = 81.85f - offset;
            _qmKalListe[450] = 82.46f - offset;
            _qmKalListe[440] = 83.1f - offset;
            _qmKalListe[430] = 83.84f - offset;
            _qmKalListe[420] = 84.54f - offset;
            _qmKalListe[410] = 85.23f - offset;
            _qmKalListe[400] = 86.07f - offset;
            _qmKalListe[390] = 87.96f - offset;
            _qmKalListe[380] = 88.93f - offset;
            _qmKalListe[370] = 89.84f - offset;
            _qmKalListe[360] = 90.85f - offset;
            _qmKalListe[350] = 91.84f - offset;
            _qmKalListe[340] = 92.96f - offset;
            _qmKalListe[330] = 94.22f - offset;
            _qmKalListe[320] = 95.3f - offset;
            _qmKalListe[310] = 96.74f - offset;
            _qmKalListe[300] = 98.04f - offset;
            _qmKalListe[290] = 99.53f - offset;
            _qmKalListe[280] = 101.28f - offset;
            _qmKalListe[270] = 102.95f - offset;
            _qmKalListe[260] = 104.73f - offset;
            _qmKalListe[250] = 106.76f - offset;
            _qmKalListe[240] = 108.84f - offset;
            _qmKalListe[230] = 111.26f - offset;
            _qmKalListe[220] = 113.68f - offset;
            _qmKalListe[210] = 116.55f - offset;
            _qmKalListe[200] = 119.28f - offset;
            _qmKalListe[190] = 123.07f - offset;
            _qmKalListe[180] = 126.54f - offset;
            _qmKalListe[170] = 130.56f - offset;
            _qmKalListe[160] = 135.06f - offset;
            _qmKalListe[150] = 140.33f - offset;
            _qmKalListe[140] = 146.17f - offset;
            _qmKalListe[130] = 153f - offset;
            _qmKalListe[120] = 161.08f - offset;
            _qmKalListe[110] = 170.27f - offset;
            _qmKalListe[100] = 180.87f - offset;
            _qmKalListe[90] = 195.05f - offset;
            _qmKalListe[80] = 210.49f - offset;
            _qmKalListe[70] = 228.91f - offset;
            _qmKalListe[60] = 263.44f - offset;
            _qmKalListe[50] = 302.12f - offset;
            _qmKalListe[40] = 359.86f - offset;

            // Fills the nine entries after each node linearly toward the next node, reading up to
            // index 900. With node 40 = 324.86 and node 50 = 267.12, the difference is 57.74 and
            // entry 45 becomes 324.86 - 28.87 = 295.99.
            for (var i = 40; i < 900; i += 10)
            {
                var pixelWert = _qmKalListe[i];
                var nextPixelWert = _qmKalListe[i + 10];
                var diffPixelWert = pixelWert - nextPixelWert;
                _qmKalListe[i + 1] = pixelWert - diffPixelWert * 0.1f;
                _qmKalListe[i + 2] = pixelWert - diffPixelWert * 0.2f;
                _qmKalListe[i + 3] = pixelWert - diffPixelWert * 0.3f;
                _qmKalListe[i + 4] = pixelWert - diffPixelWert * 0.4f;
                _qmKalListe[i + 5] = pixelWert - diffPixelWert * 0.5f;
                _qmKalListe[i + 6] = pixelWert - diffPixelWert * 0.6f;
                _qmKalListe[i + 7] = pixelWert - diffPixelWert * 0.7f;
                _qmKalListe[i + 8] = pixelWert - diffPixelWert * 0.8f;
                _qmKalListe[i + 9] = pixelWert - diffPixelWert * 0.9f;
            }

            // ToArray makes a new array, so later changes to the live table leave this snapshot
            // untouched.
            _qmKalListeOrg = _qmKalListe.ToArray();
        }

        /// <summary>
        /// Same list reference the K70HD or FWHD setup stored; null before either has run.
        /// </summary>
        public List<PixelEntfernung> PixelEntfernungs
        {
            get
            {
                return _pixelEntfernungs;
            }
        }


        /// <summary>
        /// Correction pair from CalculateMultiOffset, under the model corrected pixel = measured *
        /// (1 + Multiplikator) + Offset.
        /// </summary>
        public class MultiOffset
        {
            public double Multiplikator { get; set; }

            public double Offset { get; set; }
        }


        /// <summary>
        /// Fits multiplier and offset so that two measured pixel values map onto the pixel values
        /// the current table gives for two real distances. Offset is chosen so reference 1 fits
        /// exactly, and the multiplier is found by a secant search on the reference 2 residual.
        /// Example: targets 300 and 500, measured 100 and 180. Multiplier 0.5 leaves 80 and 1
        /// leaves 40, the secant step gives 1.5 with residual 0, and the offset is 300 - 100 * 2.5
        /// = 50.
        /// </summary>
        public MultiOffset CalculateMultiOffset(double echte1Mm, double echte2Mm, double gemessen1Px, double gemessen2Px)
        {
            MultiOffset result = null;
            // Targets come from the active table through GetVorgabePixelFromMm, so the result
            // depends on the current mode.
            var actual1Px = GetVorgabePixelFromMm(echte1Mm);
            var actual2Px = GetVorgabePixelFromMm(echte2Mm);

            // Residual at a reference: target pixel minus measured * (1 + multi) + offset.
            double CalcDiff1(double offset, double multi)
            {
                var calcRefPixel = (gemessen1Px * multi) + offset + gemessen1Px;
                return actual1Px - calcRefPixel;
            }

            double CalcDiff2(double offset, double multi)
            {
                var calcRefPixel = (gemessen2Px * multi) + offset + gemessen2Px;
                return actual2Px - calcRefPixel;
            }

            double CalcAbsDiff(double offset, double multi)
            {
                return Math.Abs(CalcDiff1(offset, multi)) + Math.Abs(CalcDiff2(offset, multi));
            }

            // Two starting multipliers giving the secant its first pair of points.
            var factors = new[] { 0.5d, 1d };

            // A template item of the anonymous type plus Take(0) yields an empty, typed list of
            // that anonymous type.
            var offsets = new[] {
                new { multi = 0d, offset = 0d, diff2 = 0d }
            }.Take(0).ToList();

            for (int i = 0; i < factors.Length; i++)
            {
                var multi = factors[i];
                // Offset chosen so reference 1 is hit exactly for this multiplier.
                var offset = actual1Px - (gemessen1Px * multi + gemessen1Px * 1);
                offsets.Add(new { multi, offset, diff2 = CalcDiff2(offset, multi) });
            }
            var finalDiff = 0.1d;

            // Repeats until some candidate leaves a reference 2 residual of at most 0.1.
            while (offsets.Min(a => Math.Abs(a.diff2)) > finalDiff)
            {
                var top2 = offsets.OrderBy(a => Math.Abs(a.diff2)).Take(2).ToArray();
                var first = top2[0];
                var second = top2[1];

                // The two candidates with the smallest residuals give the secant step. The
                // residual is linear in the multiplier, so one step reaches the root up to
                // rounding; the two measured values must differ, or the residuals stay equal and
                // the denominator is zero.
                var f = (second.multi - first.multi) / (second.diff2 - first.diff2) * first.diff2;
                var multi = first.multi - f;
                var offset = actual1Px - (gemessen1Px * multi + gemessen1Px * 1);
                offsets.Add(new { multi, offset, diff2 = CalcDiff2(offset, multi) });
            }

            // The candidate added last is the one returned.
            var best = offsets[offsets.Count - 1];
            var diff1 = CalcAbsDiff(best.offset, best.multi);

            if (best != null)
            {
                result = new MultiOffset { Multiplikator = best.multi, Offset = best.offset };
            }

            return result;
        }

        /// <summary>
        /// First table index with a nonzero value below mm, or 0 if none. The zero test skips
        /// unfilled low indices. With the K70 table and 50 mm: entry 415 is 50.035 and entry 416 is
        /// 49.958, so 416 is returned.
        /// </summary>
        private int GetVorgabePixelFromMm(double mm)
        {
            var result = 0;
            for (var i = 0; i < _qmKalListe.Length; i++)
            {
                if (_qmKalListe[i] != 0 && _qmKalListe[i] < mm)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// K70 table, also loaded by the constructor, K70FL and K60: nodes every 10 pixels from 30
        /// to 700, filled in between by the loop below.
        /// </summary>
        private void QmInitKalListe_K70()
        {
            _qmKalListe[700] = 35.8f; //× 35.81;
            _qmKalListe[690] = 36.06f; //× 36.05 ;
            _qmKalListe[680] = 36.58f; //× 36.58 ;
            _qmKalListe[670] = 36.97f; //× 36.98 ;
            _qmKalListe[660] = 37.56f; //× 37.56 ;
            _qmKalListe[650] = 37.83f; //× 37.83 ;
            _qmKalListe[640] = 38.21f; //× 38.21 ;
            _qmKalListe[630] = 38.56f; //× 38.56 ;
            _qmKalListe[620] = 38.89f; //× 38.89 ;
            _qmKalListe[610] = 39.29f; //× 39.29 ;
            _qmKalListe[600] = 39.64f; //× 39.64 ;
            _qmKalListe[590] = 40.03f; //× 40.03
            _qmKalListe[580] = 40.45f; //× 40.45 ;
            _qmKalListe[570] = 40.86f; //× 40.86 ;
            _qmKalListe[560] = 41.47f; //× 41.49 ;
            _qmKalListe[550] = 41.8f; //× 41.8 ;
            _qmKalListe[540] = 42.27f; //× 42.13 ;
            _qmKalListe[530] = 42.81f; //× 42.34 ;
            _qmKalListe[520] = 44.34f; //× 43.44 ;
            _qmKalListe[510] = 43.84f; //× 44.47 ;
            _qmKalListe[500] = 44.38f; //× 45.46 ;
            _qmKalListe[490] = 44.98f; //× 46.02 ;
            _qmKalListe[480] = 45.55f; //× 46.34 ;
            _qmKalListe[470] = 46.17f; //× 46.4 ;
            _qmKalListe[460] = 46.81f; //× 46.62 ;
            _qmKalListe[450] = 47.5f; //× 47.5 ;
            _qmKalListe[440] = 48.19f; //× 48.62 ;
            _qmKalListe[430] = 48.91f; //× 49.45 ;
            _qmKalListe[420] = 49.65f; //× 50.22 ;
            _qmKalListe[410] = 50.42f; //× 50.95 ;
            _qmKalListe[400] = 51.47f; //× 51.59 ;
            _qmKalListe[390] = 52.47f; //× 50.41 ;
            _qmKalListe[380] = 53.18f; //× 51.26 ;
            _qmKalListe[370] = 54.37f; //× 52.03 ;
            _qmKalListe[360] = 55.19f; //× 52.26 ;
            _qmKalListe[350] = 56.31f; //× 52.92 ;
            _qmKalListe[340] = 57.48f; //× 53.51 ;
            _qmKalListe[330] = 58.62f; //× 53.53 ;
            _qmKalListe[320] = 59.99f; //× 54.37 ;
            _qmKalListe[310] = 61.33f; //× 54.9 ;
            _qmKalListe[300] = 62.85f; //× 55.74 ;
            _qmKalListe[290] = 64.33f; //× 56.46 ;
            _qmKalListe[280] = 65.91f; //× 57.24 ;
            _qmKalListe[270] = 67.73f; //× 57.96 ;
            _qmKalListe[260] = 69.63f; //× 58.8 ;
            _qmKalListe[250] = 71.77f; //× 59.57 ;
            _qmKalListe[240] = 73.9f; //× 60.33 ;
            _qmKalListe[230] = 76.37f; //× 61.37 ;
            _qmKalListe[220] = 78.99f; //× 62.39 ;
            _qmKalListe[210] = 81.85f; //× 63.31 ;
            _qmKalListe[200] = 84.9f; //× 64.08 ;
            _qmKalListe[190] = 88.43f; //× 65.05 ;
            _qmKalListe[180] = 92.02f; //× 66.12 ;
            _qmKalListe[170] = 96.7f; //× 67.1 ;
            _qmKalListe[160] = 101.57f; //× 68.3 ;
            _qmKalListe[150] = 106.69f; //× 69.55 ;
            _qmKalListe[140] = 113.02f; //× 70.46 ;
            _qmKalListe[130] = 120.05f; //× 71.33 ;
            _qmKalListe[120] = 128.3f; //× 72.27 ;
            _qmKalListe[110] = 138.47f; //× 72.99 ;
            _qmKalListe[100] = 149.47f; //× 73.53 ;
            _qmKalListe[90] = 163.79f; //× 74.3 ;
            _qmKalListe[80] = 182.22f; //× 74.93 ;
            _qmKalListe[70] = 205.53f; //× 75.33 ;
            _qmKalListe[60] = 235.66f; //× 76.02 ;
            _qmKalListe[50] = 272.5f; //× 76.45 ;
            _qmKalListe[40] = 327.75f; //× 77.69 ;
            _qmKalListe[30] = 427.99f;

            // Linear interpolation toward the next node, reading up to index 700. Nodes 427.99 at
            // 30 and 327.75 at 40 differ by 100.24, so entry 35 becomes 377.87.
            for (int i = 30; i < 700; i += 10)
            {
                float pixelWert = _qmKalListe[i];
                float nextPixelWert = _qmKalListe[i + 10];

                float diffPixelWert = pixelWert - nextPixelWert;

                _qmKalListe[i + 1] = pixelWert - (diffPixelWert * 0.1f);
                _qmKalListe[i + 2] = pixelWert - (diffPixelWert * 0.2f);
                _qmKalListe[i + 3] = pixelWert - (diffPixelWert * 0.3f);
                _qmKalListe[i + 4] = pixelWert - (diffPixelWert * 0.4f);
                _qmKalListe[i + 5] = pixelWert - (diffPixelWert * 0.5f);
                _qmKalListe[i + 6] = pixelWert - (diffPixelWert * 0.6f);
                _qmKalListe[i + 7] = pixelWert - (diffPixelWert * 0.7f);
                _qmKalListe[i + 8] = pixelWert - (diffPixelWert * 0.8f);
                _qmKalListe[i + 9] = pixelWert - (diffPixelWert * 0.9f);
            }
        }

        /// <summary>
        /// Same nodes and interpolation as the K70 table, then scaled down.
        /// </summary>
        private void QmInitKalListe_K70Plus2022()
        {
            _qmKalListe[700] = 35.8f; //× 35.81;
            _qmKalListe[690] = 36.06f; //× 36.05 ;
            _qmKalListe[680] = 36.58f; //× 36.58 ;
            _qmKalListe[670] = 36.97f; //× 36.98 ;
            _qmKalListe[660] = 37.56f; //× 37.56 ;
            _qmKalListe[650] = 37.83f; //× 37.83 ;
            _qmKalListe[640] = 38.21f; //× 38.21 ;
            _qmKalListe[630] = 38.56f; //× 38.56 ;
            _qmKalListe[620] = 38.89f; //× 38.89 ;
            _qmKalListe[610] = 39.29f; //× 39.29 ;
            _qmKalListe[600] = 39.64f; //× 39.64 ;
            _qmKalListe[590] = 40.03f; //× 40.03
            _qmKalListe[580] = 40.45f; //× 40.45 ;
            _qmKalListe[570] = 40.86f; //× 40.86 ;
            _qmKalListe[560] = 41.47f; //× 41.49 ;
            _qmKalListe[550] = 41.8f; //× 41.8 ;
            _qmKalListe[540] = 42.27f; //× 42.13 ;
            _qmKalListe[530] = 42.81f; //× 42.34 ;
            _qmKalListe[520] = 44.34f; //× 43.44 ;
            _qmKalListe[510] = 43.84f; //× 44.47 ;
            _qmKalListe[500] = 44.38f; //× 45.46 ;
            _qmKalListe[490] = 44.98f; //× 46.02 ;
            _qmKalListe[480] = 45.55f; //× 46.34 ;
            _qmKalListe[470] = 46.17f; //× 46.4 ;
            _qmKalListe[460] = 46.81f; //× 46.62 ;
            _qmKalListe[450] = 47.5f; //× 47.5 ;
            _qmKalListe[440] = 48.19f; //× 48.62 ;
            _qmKalListe[430] = 48.91f; //× 49.45 ;
            _qmKalListe[420] = 49.65f; //× 50.22 ;
            _qmKalListe[410] = 50.42f; //× 50.95 ;
            _qmKalListe[400] = 51.47f; //× 51.59 ;
            _qmKalListe[390] = 52.47f; //× 50.41 ;
            _qmKalListe[380] = 53.18f; //× 51.26 ;
            _qmKalListe[370] = 54.37f; //× 52.03 ;
            _qmKalListe[360] = 55.19f; //× 52.26 ;
            _qmKalListe[350] = 56.31f; //× 52.92 ;
            _qmKalListe[340] = 57.48f; //× 53.51 ;
            _qmKalListe[330] = 58.62f; //× 53.53 ;
            _qmKalListe[320] = 59.99f; //× 54.37 ;
            _qmKalListe[310] = 61.33f; //× 54.9 ;
            _qmKalListe[300] = 62.85f; //× 55.74 ;
            _qmKalListe[290] = 64.33f; //× 56.46 ;
            _qmKalListe[280] = 65.91f; //× 57.24 ;
            _qmKalListe[270] = 67.73f; //× 57.96 ;
            _qmKalListe[260] = 69.63f; //× 58.8 ;
            _qmKalListe[250] = 71.77f; //× 59.57 ;
            _qmKalListe[240] = 73.9f; //× 60.33 ;
            _qmKalListe[230] = 76.37f; //× 61.37 ;
            _qmKalListe[220] = 78.99f; //× 62.39 ;
            _qmKalListe[210] = 81.85f; //× 63.31 ;
            _qmKalListe[200] = 84.9f; //× 64.08 ;
            _qmKalListe[190] = 88.43f; //× 65.05 ;
            _qmKalListe[180] = 92.02f; //× 66.12 ;
            _qmKalListe[170] = 96.7f; //× 67.1 ;
            _qmKalListe[160] = 101.57f; //× 68.3 ;
            _qmKalListe[150] = 106.69f; //× 69.55 ;
            _qmKalListe[140] = 113.02f; //× 70.46 ;
            _qmKalListe[130] = 120.05f; //× 71.33 ;
            _qmKalListe[120] = 128.3f; //× 72.27 ;
            _qmKalListe[110] = 138.47f; //× 72.99 ;
            _qmKalListe[100] = 149.47f; //× 73.53 ;
            _qmKalListe[90] = 163.79f; //× 74.3 ;
            _qmKalListe[80] = 182.22f; //× 74.93 ;
            _qmKalListe[70] = 205.53f; //× 75.33 ;
            _qmKalListe[60] = 235.66f; //× 76.02 ;
            _qmKalListe[50] = 272.5f; //× 76.45 ;
            _qmKalListe[40] = 327.75f; //× 77.69 ;
            _qmKalListe[30] = 427.99f;

            for (int i = 30; i < 700; i += 10)
            {
                float pixelWert = _qmKalListe[i];
                float nextPixelWert = _qmKalListe[i + 10];

                float diffPixelWert = pixelWert - nextPixelWert;

                _qmKalListe[i + 1] = pixelWert - (diffPixelWert * 0.1f);
                _qmKalListe[i + 2] = pixelWert - (diffPixelWert * 0.2f);
                _qmKalListe[i + 3] = pixelWert - (diffPixelWert * 0.3f);
                _qmKalListe[i + 4] = pixelWert - (diffPixelWert * 0.4f);
                _qmKalListe[i + 5] = pixelWert - (diffPixelWert * 0.5f);
                _qmKalListe[i + 6] = pixelWert - (diffPixelWert * 0.6f);
                _qmKalListe[i + 7] = pixelWert - (diffPixelWert * 0.7f);
                _qmKalListe[i + 8] = pixelWert - (diffPixelWert * 0.8f);
                _qmKalListe[i + 9] = pixelWert - (diffPixelWert * 0.9f);
            }

            // Every entry from 30 to 700 inclusive is multiplied by 0.845, so entry 700 goes from
            // 35.8 to 30.251.
            for (int i = 30; i <= 700; i++)
            {
                _qmKalListe[i] = _qmKalListe[i] * 0.845f;
            }
        }

        /// <summary>
        /// K70Plus table, also loaded for K60HD. Nodes 680, 690 and 700 are all 32.5, so the
        /// interpolated entries between them are 32.5 too.
        /// </summary>
        private void QmInitKalListe_K70Plus()
        {
            _qmKalListe[700] = 32.5f; //× 32.5;
            _qmKalListe[690] = 32.5f; //× 32.5 ;
            _qmKalListe[680] = 32.5f; //× 32.5 ;
            _qmKalListe[670] = 32.83f; //× 32.8 ;
            _qmKalListe[660] = 33.03f; //× 33.0 ;
            _qmKalListe[650] = 33.2f; //× 33.2 ;
            _qmKalListe[640] = 33.41f; //× 33.4 ;
            _qmKalListe[630] = 33.68f; //× 33.6 ;
            _qmKalListe[620] = 33.93f; //× 33.9 ;
            _qmKalListe[610] = 34.2f; //× 34.2 ;
            _qmKalListe[600] = 34.45f; //× 34.4 ;
            _qmKalListe[590] = 34.73f; //× 34.7
            _qmKalListe[580] = 35.08f; //× 35.1 ;
            _qmKalListe[570] = 35.37f; //× 35.4 ;
            _qmKalListe[560] = 35.68f; //× 35.7 ;
            _qmKalListe[550] = 36.02f; //× 36.0 ;
            _qmKalListe[540] = 36.43f; //× 36.4 ;
            _qmKalListe[530] = 36.81f; //× 36.8 ;
            _qmKalListe[520] = 37.18f; //× 37.2 ;
            _qmKalListe[510] = 37.57f; //× 37.6 ;
            _qmKalListe[500] = 38.06f; //× 38.1 ;
            _qmKalListe[490] = 38.4f; //× 38.4 ;
            _qmKalListe[480] = 38.88f; //× 38.9 ;
            _qmKalListe[470] = 39.32f; //× 39.3 ;
            _qmKalListe[460] = 39.81f; //× 39.8 ;
            _qmKalListe[450] = 40.36f; //× 40.3 ;
            _qmKalListe[440] = 40.82f; //× 40.8 ;
            _qmKalListe[430] = 41.43f; //× 41.4 ;
            _qmKalListe[420] = 41.97f; //× 41.9 ;
            _qmKalListe[410] = 42.66f; //× 42.6 ;
            _qmKalListe[400] = 43.21f; //× 43.2 ;
            _qmKalListe[390] = 43.87f; //× 43.9 ;
            _qmKalListe[380] = 44.63f; //× 44.6 ;
            _qmKalListe[370] = 45.42f; //× 45.4 ;
            _qmKalListe[360] = 46.16f; //× 46.2 ;
            _qmKalListe[350] = 46.99f; //× 42.9 ;
            _qmKalListe[340] = 47.85f; //× 40.8 ;
            _qmKalListe[330] = 48.72f; //× 41.1 ;
            _qmKalListe[320] = 49.7f; //× 42.7 ;
            _qmKalListe[310] = 50.76f; //× 43.9 ;
            _qmKalListe[300] = 51.91f; //× 45.4 ;
            _qmKalListe[290] = 53.11f; //× 46.9 ;
            _qmKalListe[280] = 54.37f; //× 48.5 ;
            _qmKalListe[270] = 55.73f; //× 49.9 ;
            _qmKalListe[260] = 57.18f; //× 51.6 ;
            _qmKalListe[250] = 58.79f; //× 53.2 ;
            _qmKalListe[240] = 60.48f; //× 55.0 ;
            _qmKalListe[230] = 62.31f; //× 56.9 ;
            _qmKalListe[220] = 64.44f; //× 58.8 ;
            _qmKalListe[210] = 66.78f; //× 61.0 ;
            _qmKalListe[200] = 69.24f; //× 63.2 ;
            _qmKalListe[190] = 71.91f; //× 64.5 ;
            _qmKalListe[180] = 75.11f; //× 65.1 ;
            _qmKalListe[170] = 78.43f; //× 65.9 ;
            _qmKalListe[160] = 82.31f; //× 67.0 ;
            _qmKalListe[150] = 86.66f; //× 68.2 ;
            _qmKalListe[140] = 91.85f; //× 69.5 ;
            _qmKalListe[130] = 97.46f; //× 68.7 ;
            _qmKalListe[120] = 103.58f; //× 68.7 ;
            _qmKalListe[110] = 111.97f; //× 68.1 ;
            _qmKalListe[100] = 121.07f; //× 68.7 ;
            _qmKalListe[90] = 134.51f; //× 67.3 ;
            _qmKalListe[80] = 148.12f; //× 67.4 ;
            _qmKalListe[70] = 168.79f; //× 66.2 ;
            _qmKalListe[60] = 192.5f; //× 66.1 ;
            _qmKalListe[50] = 231.12f; //× 62.0 ;
            _qmKalListe[40] = 286.37f; //× 57.1 ;
            _qmKalListe[30] = 386.61f; //× 47.9 ;

            // Linear interpolation toward the next node, reading up to index 700, as in the K70
            // table.
            for (int i = 30; i < 700; i += 10)
            {
                float pixelWert = _qmKalListe[i];
                float nextPixelWert = _qmKalListe[i + 10];

                float diffPixelWert = pixelWert - nextPixelWert;

                _qmKalListe[i + 1] = pixelWert - (diffPixelWert * 0.1f);
                _qmKalListe[i + 2] = pixelWert - (diffPixelWert * 0.2f);
                _qmKalListe[i + 3] = pixelWert - (diffPixelWert * 0.3f);
                _qmKalListe[i + 4] = pixelWert - (diffPixelWert * 0.4f);
                _qmKalListe[i + 5] = pixelWert - (diffPixelWert * 0.5f);
                _qmKalListe[i + 6] = pixelWert - (diffPixelWert * 0.6f);
                _qmKalListe[i + 7] = pixelWert - (diffPixelWert * 0.7f);
                _qmKalListe[i + 8] = pixelWert - (diffPixelWert * 0.8f);
                _qmKalListe[i + 9] = pixelWert - (diffPixelWert * 0.9f);
            }
        }
    }
}
