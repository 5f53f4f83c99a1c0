/*
 * Holds the view angles and climate readings of a swivelling HD camera as properties that raise
 * change notifications only when the value really changes. It maps control-panel mode numbers to
 * the subclass's mode methods and offers a gate that subclasses consult before switching mode.
 * MakroAusrichten chains the subclass's abstract Ausrichten with the light and focus presets. The
 * view direction as a clock position is derived on each read from the stored swivel and turn
 * angles.
 */
using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Gemeinsamer Teil der HD-Kameras mit schwenkbarem Blick: K60 HD (Bildshift) und die
    /// Schwenkkopf-HD-Kameras (KameraRenvenoSchwenkkopfHD). Dreh- und Schwenkwinkel kommen mit
    /// 1795/1796, Temperatur und Feuchtigkeit von der Kamera; Modus 0 des Bedienpults ist der
    /// Feststellungs-, 1 der Vermessenmodus. Die K60 HD ist keine KameraRenvenoSchwenkkopfHD:
    /// die Prüfungen auf den Schwenkkopf (CCanBus, Osd, 007) treffen sie nicht.
    /// </summary>
    public abstract class KameraRenvenoSchwenkbarHD : KameraRenvenoHD, IMakroAusrichten, ILichtAusrichten, IKameraTemperatur, IKameraFeuchtigkeit
    {
        /// <summary>
        /// Starts as true, so mode changes are allowed until CanChangeModus is set to false.
        /// </summary>
        private bool _canChangeModus = true;
        private double _drehWinkel;
        private double _schwenkWinkel;
        private double _temperatur;
        private double _feuchtigkeit;

        protected KameraRenvenoSchwenkbarHD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie, ipAdresse)
        {
        }

        public event Action<bool> KameraModusBlockedChanged;

        public bool CanChangeModus
        {
            get { return _canChangeModus; }
            set
            {
                if (_canChangeModus != value)
                {
                    _canChangeModus = value;
                    OnPropertyChanged(nameof(CanChangeModus));
                }
            }
        }

        /// <summary>
        /// Vor jedem Moduswechsel: meldet KameraModusBlockedChanged mit CanChangeModus und sagt,
        /// ob der Wechsel erlaubt ist.
        /// </summary>
        protected bool IsModusWechselErlaubt()
        {
            // The event fires on every query, whether the switch is allowed or not, so listeners
            // can report a blocked switch. The Modus setter of KameraRenvenoSchwenkkopfHD asks
            // only after checking that the new mode differs.
            KameraModusBlockedChanged?.Invoke(CanChangeModus);
            return CanChangeModus;
        }

        public double DrehWinkel
        {
            get { return _drehWinkel; }
            set
            {
                if (_drehWinkel != value)
                {
                    _drehWinkel = value;
                    OnPropertyChanged(nameof(DrehWinkel));
                }
            }
        }

        public double SchwenkWinkel
        {
            get { return _schwenkWinkel; }
            set
            {
                if (_schwenkWinkel != value)
                {
                    _schwenkWinkel = value;
                    OnPropertyChanged(nameof(SchwenkWinkel));
                }
            }
        }

        /// <summary>
        /// Upper tilt limit in degrees. KameraRenvenoSchwenkkopfHD clamps every head position to 0
        /// … this value, and the circle macro caps its 90° tilt at it.
        /// </summary>
        public virtual double MaxSchwenkWinkel => 135;

        /// <summary>
        /// Computed on each read from the current swivel and turn angles; a null from
        /// FahrwagenRenveno is passed through.
        /// </summary>
        public int? UhrzeitKameraBlickRichtung => FahrwagenRenveno.GetUhrzeitKameraBlickRichtung(_schwenkWinkel, _drehWinkel);

        public int? UhrzeitKameraBlickRichtungOhneOffset => UhrzeitKameraBlickRichtung;

        public int LichtAusrichten { get; set; } = 70;

        public int FocusAusrichten { get; set; } = 100;

        public override double FieldOfView => 48;

        /// <summary>
        /// The stationing view angle may only be changed while measuring mode is off.
        /// </summary>
        public override bool IsChangeStationierungBlickwinkel => !IsVermessenModusAktiv;

        public double Temperatur
        {
            get { return _temperatur; }
            set
            {
                if (_temperatur != value)
                {
                    _temperatur = value;
                    OnPropertyChanged(nameof(Temperatur));
                    // IsTemperaturZuHoch derives from the same field, so its notification is
                    // raised alongside; moving from 59.5 to 60.5 flips it to true.
                    OnPropertyChanged(nameof(IsTemperaturZuHoch));
                }
            }
        }

        /// <summary>
        /// Strict comparison: exactly 60 still counts as normal.
        /// </summary>
        public bool IsTemperaturZuHoch => _temperatur > 60;

        public double Feuchtigkeit
        {
            get { return _feuchtigkeit; }
            set
            {
                if (_feuchtigkeit != value)
                {
                    _feuchtigkeit = value;
                    OnPropertyChanged(nameof(Feuchtigkeit));
                    OnPropertyChanged(nameof(IsFeuchtigkeitZuHoch));
                }
            }
        }

        /// <summary>
        /// Strict comparison: exactly 80 still counts as normal.
        /// </summary>
        public bool IsFeuchtigkeitZuHoch => _feuchtigkeit > 80;

        public abstract void Ausrichten();

        public void MakroAusrichten()
        {
            // The head is aligned first; the light and focus presets (70 and 100 unless changed)
            // are applied afterwards.
            Ausrichten();
            Licht = LichtAusrichten;
            Focus = FocusAusrichten;
        }

        public override void SetzeKameraModus(int modus)
        {
            // Only 0 and 1 are handled; any other number leaves the mode unchanged without error.
            switch (modus)
            {
                case 0:
                    SetzeFeststellungModus();
                    break;
                case 1:
                    SetzeVermessenModus();
                    break;
            }
        }
    }
}
