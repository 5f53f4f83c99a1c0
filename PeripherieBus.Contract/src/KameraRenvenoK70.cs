/*
 * Drives an analog head camera. Joystick axes are kept in two fields and always sent together,
 * unless a camera-move macro is running on the bus. The macro methods only queue work when the bus
 * implements IMakro. The turn and swing angles are set from outside and feed the clock-direction
 * property.
 */
using System;
using PeripherieBus.Contract.MakroBefehle;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Analoge Schwenkkopfkamera (K70 / HR07). Der Joystick bewegt den Kopf mit 0x50A, Ausrichten
    /// sendet 0x50C; Dreh- und Schwenkwinkel (Grad) kommen mit 1795/1796 zurück. Die Makros fahren
    /// den Kopf mit 0x50D (Zehntelgrad) an.
    /// </summary>
    public class KameraRenvenoK70 : KameraRenvenoLichtFocus, IKameraSchwenkPos, IKameraOrtung, IMakroAusrichten, IMakroMuffeAbfahren, ILichtAusrichten
    {
        private double _drehWinkel;
        /// <summary>
        /// Both angles are set from incoming reports and feed UhrzeitKameraBlickRichtung.
        /// </summary>
        private double _schwenkWinkel;
        private bool _hasOrtung;
        private sbyte _lastX;
        /// <summary>
        /// The last value of each axis is kept so that a single-axis update can still send both
        /// axes.
        /// </summary>
        private sbyte _lastY;

        public KameraRenvenoK70(IPeripherie peripherie) : base(peripherie)
        {
        }

        public event Action<bool> CameraMoved;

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
        /// Subclasses can override this limit.
        /// </summary>
        public virtual double MaxSchwenkWinkel => 135;

        /// <summary>
        /// These defaults are used by MakroAusrichten.
        /// </summary>
        public int LichtAusrichten { get; set; } = 70;

        public int FocusAusrichten { get; set; } = 100;

        public bool HasOrtung
        {
            get { return _hasOrtung; }
            set
            {
                // Unlike the angles, this notifies on every set, even if the value is unchanged.
                _hasOrtung = value;
                OnPropertyChanged(nameof(HasOrtung));
            }
        }

        /// <summary>
        /// Blickrichtung als Uhrzeit (12 = oben), null solange der Kopf weniger als 30° geschwenkt ist.
        /// </summary>
        public int? UhrzeitKameraBlickRichtung => FahrwagenRenveno.GetUhrzeitKameraBlickRichtung(_schwenkWinkel, _drehWinkel);

        /// <summary>
        /// This camera has no offset, so both properties give the same value.
        /// </summary>
        public int? UhrzeitKameraBlickRichtungOhneOffset => UhrzeitKameraBlickRichtung;

        public void SetMove(sbyte x, sbyte y)
        {
            _lastX = x;
            _lastY = y;
            SendMove();
        }

        public void SetMoveX(sbyte value)
        {
            _lastX = value;
            SendMove();
        }

        public void SetMoveY(sbyte value)
        {
            _lastY = value;
            SendMove();
        }

        private void SendMove()
        {
            var makro = bd as IMakro;
            // The move is sent when the bus has no macro support, no macro is running, or the
            // running macro does not move the camera. Otherwise the macro keeps control of the
            // head, but CameraMoved is still raised.
            if (makro == null || makro.Makro == null || !makro.Makro.IsCameraMoveMakro)
            {
                bd.SendToCan(_canMessageProvider.GetJoystickPostitionChanged(_lastX, _lastY));
            }

            CameraMoved?.Invoke(true);
        }

        public void Ausrichten()
        {
            // Sends the command directly, unlike MakroAusrichten, which queues a macro.
            bd.SendToCan(_canMessageProvider.GetAusrichtenMessage());
        }

        /// <summary>
        /// Fährt den Kopf als Makro geradeaus (0°, 0°) und setzt Licht und Fokus des Ausrichtens.
        /// </summary>
        public void MakroAusrichten()
        {
            (bd as IMakro)?.AddMakro(new KameraK70PositioniereKameraKopf(0, 0, LichtAusrichten, FocusAusrichten));
        }

        public virtual void MakroMuffeAbfahren()
        {
            (bd as IMakro)?.AddMakro(new KameraK70VertikalerKreis(1 / 0.1, this));
        }

        public void SetOrtung(short frequenz)
        {
            // The frequency is sent directly over the bus.
            bd.SendToCan(_canMessageProvider.GetOrtungssonde(frequenz));
        }

        /// <summary>
        /// Zusatzbeleuchtung bei weit geschwenktem Kopf, 0–100 % (0x50B, P0 = 3).
        /// </summary>
        public void SetZusatzBeleuchtung(double lichtProzent)
        {
            // The percentage goes to the message provider without clamping here.
            bd.SendToCan(_canMessageProvider.GetZusatzBeleuchtung(lichtProzent));
        }
    }
}
