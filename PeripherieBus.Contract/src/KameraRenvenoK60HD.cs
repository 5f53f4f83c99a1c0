/*
 * Runs the K60 HD in one of two camera modes. In normal mode, joystick values are only stored in
 * the Haltebetrieb timer, which later calls SetMoveExpo to send the image shift. In Schwenken
 * mode, the joystick position is sent straight to the head. Mode changes pass through
 * IsModusWechselErlaubt from the base class. Ausrichten and Dispose coordinate the digital zoom
 * animation with the timer.
 */
using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// K60 HD: HD-Kamera mit Schwenkkopf und Bildshift. Im Normalmodus verschiebt der Joystick den
    /// Bildausschnitt (Haltebetrieb-Timer, 0x517 an die Kamera), im Schwenkmodus fährt er den Kopf
    /// (0x50A). Ausrichten (0x50C) setzt den Bildshift auf die Korrekturwerte, die die Kamera mit
    /// 1928 meldet.
    /// </summary>
    public class KameraRenvenoK60HD : KameraRenvenoSchwenkbarHD, IKameraMove, IKameraMoveExponential, IKameraSchwenkPos,
        IKameraVerlaufsmessung, IKameraModusChanged, IDisposable
    {
        /// <summary>
        /// A shift of 100 percent maps to this many pixels, and longer shifts are capped here.
        /// </summary>
        private const double MAX_SHIFT_PIXEL = 300;

        private bool _isNormal;
        /// <summary>
        /// Setting either flag to true clears the other one; setting one to false leaves the other
        /// unchanged.
        /// </summary>
        private bool _isSchwenken;
        private bool _disposed;

        public KameraRenvenoK60HD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie, ipAdresse)
        {
            KameraDigitalZoom = new KameraDigitalZoom(this);
            KameraHaltebetriebMove = new KameraRenvenoHDHaltebetriebTimerMove(this, 10);
            // This goes through the setter so that change notifications fire, as long as the base
            // class allows the mode change.
            IsNormal = true;
        }

        public event Action<bool> CameraMoved;

        public event Action KameraModusChanged;

        public KameraRenvenoHDHaltebetriebTimerMove KameraHaltebetriebMove { get; }

        public KameraDigitalZoom KameraDigitalZoom { get; }

        public double LastX => KameraHaltebetriebMove.LastX;

        public double LastY => KameraHaltebetriebMove.LastY;

        /// <summary>
        /// Bildshift (Prozent) der ausgerichteten Kamera, von der Kamera mit 1928 gemeldet.
        /// </summary>
        public int AusrichtenBildshiftX { get; set; }

        public int AusrichtenBildshiftY { get; set; }

        public bool IsNormal
        {
            get { return _isNormal; }
            set
            {
                // Nothing changes and no event fires if the value is the same or a mode change is
                // not allowed.
                if (_isNormal == value || !IsModusWechselErlaubt())
                {
                    return;
                }

                _isNormal = value;
                if (value)
                {
                    _isSchwenken = false;
                    OnPropertyChanged(nameof(IsSchwenken));
                }

                OnPropertyChanged(nameof(IsNormal));
                OnPropertyChanged(nameof(IsVermessenModusAktiv));
                // KameraModusChanged fires only after all PropertyChanged notifications have been
                // raised.
                KameraModusChanged?.Invoke();
            }
        }

        public bool IsSchwenken
        {
            get { return _isSchwenken; }
            set
            {
                if (_isSchwenken == value || !IsModusWechselErlaubt())
                {
                    return;
                }

                _isSchwenken = value;
                if (value)
                {
                    _isNormal = false;
                    OnPropertyChanged(nameof(IsNormal));
                    OnPropertyChanged(nameof(IsVermessenModusAktiv));
                }

                OnPropertyChanged(nameof(IsSchwenken));
                KameraModusChanged?.Invoke();
            }
        }

        public override bool IsVermessenModusAktiv
        {
            get { return IsNormal; }
            // False does not just clear normal mode; it switches to Schwenken.
            set
            {
                if (value)
                {
                    IsNormal = true;
                }
                else
                {
                    IsSchwenken = true;
                }
            }
        }

        public void SetMove(sbyte x, sbyte y)
        {
            // In Schwenken mode the joystick is sent immediately to this camera's address;
            // otherwise the values are only stored for the timer.
            if (IsSchwenken)
            {
                var msg = _canMessageProvider.GetJoystickPostitionChanged(x, y);
                msg.IP_ADDRESS = (uint)IPAdresse;
                bd.SendToCan(msg);
                CameraMoved?.Invoke(true);
            }
            else
            {
                KameraHaltebetriebMove.LastX = x;
                KameraHaltebetriebMove.LastY = y;
            }
        }

        public void SetMoveX(sbyte value)
        {
            // In Schwenken mode the other axis is sent as 0; in normal mode the stored value is
            // kept, so SetMoveX(20) with LastY -5 stores (20, -5).
            SetMove(value, IsSchwenken ? (sbyte)0 : (sbyte)KameraHaltebetriebMove.LastY);
        }

        public void SetMoveY(sbyte value)
        {
            SetMove(IsSchwenken ? (sbyte)0 : (sbyte)KameraHaltebetriebMove.LastX, value);
        }

        /// <summary>
        /// Vom Haltebetrieb-Timer: der Bildshift steht auf x/y Prozent. Er geht als Richtung
        /// (Zehntelgrad) und Länge (Pixel, höchstens 300) an die Kamera.
        /// </summary>
        public void SetMoveExpo(double x, double y, double changeX, double changeY)
        {
            // Atan2(x, y) measures the angle from the y axis toward x. For example, x 30 and y 40
            // give 36.87 degrees, which becomes 369 tenths after rounding, and a length of 50
            // percent becomes 150 pixels. For x 100 and y 100 the length is 141 percent, or 424
            // pixels, so the cap applies and 300 is sent.
            var winkelZehntelGrad = Math.Atan2(x, y) * 180 / Math.PI * 10;
            var shiftPixel = Math.Min(Math.Sqrt(x * x + y * y) * MAX_SHIFT_PIXEL / 100, MAX_SHIFT_PIXEL);
            if (shiftPixel == 0)
            {
                // A zero shift has no direction, so the angle is sent as 0.
                winkelZehntelGrad = 0;
            }

            var msg = _canMessageProviderHD.GetCamFlexHD_Schwenken((short)Math.Round(winkelZehntelGrad), 0, 0, (short)Math.Round(shiftPixel));
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);
            PublishZoomChanged();
            CameraMoved?.Invoke(true);
            // Records when the last manual shift happened.
            LastManualMove = DateTime.UtcNow;
        }

        public void SetMoveXExpo(double x)
        {
            // This only stores the value; the timer sends it.
            KameraHaltebetriebMove.LastX = x;
        }

        public void SetMoveYExpo(double y)
        {
            KameraHaltebetriebMove.LastY = y;
        }

        public void StoppeBildShiftTimer()
        {
            // Only the digital zoom animation is stopped here.
            KameraDigitalZoom.StopZoomAnimation();
        }

        public override void Ausrichten()
        {
            var msg = _canMessageProvider.GetAusrichtenMessage();
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);

            if (Zoom != StandardZoom)
            {
                // The zoom is animated back to the standard value, with the offsets going to 0,
                // only if the zoom differs from it.
                KameraDigitalZoom.StarteZoomAnimation(StandardZoom, 0, 0);
            }

            // Moves the timer's shift to the alignment values that the camera reported.
            KameraHaltebetriebMove.Reset(AusrichtenBildshiftX, AusrichtenBildshiftY, true);
            // False sets alignment apart from manual moves, which pass true.
            CameraMoved?.Invoke(false);
        }

        public override void SetzeVermessenModus()
        {
            IsNormal = true;
        }

        public override void SetzeFeststellungModus()
        {
            IsSchwenken = true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            KameraDigitalZoom.StopZoomAnimation();
            KameraHaltebetriebMove.Dispose();
        }
    }
}
