/*
 * Models a camera with a CamFlex head. It keeps the mode as three flags (IsNormal, IsHaltebetrieb,
 * IsHaltebetriebZ) and sends joystick moves to CAN using the message that fits the current mode.
 * It also passes measured values (Neigung, Winkel, Bereich, WinkelKreisel) to subscribers through
 * events. Setting one mode flag to true clears the other two, and SetCamFlexModusChange notifies
 * the device. A gyro measurement runs from KreiselVermessungStart to KreiselVermessungStop: the
 * start records the reference angle, and later WinkelKreisel changes are reported relative to it.
 * UhrzeitKameraBlickwinkel turns Bereich, Neigung and Winkel into a clock-face position.
 */
using System;

namespace PeripherieBus.Contract
{
    public class KameraRenvenoCamFlex : KameraRenvenoLichtFocus, IKameraCamFlex, IKameraMove, INeigungsmessungEinAchsigerDrehratenSensorAnpeilen, INeigungsmessungAnpeilen, IEinAchsigerDrehratenSensorAnpeilen, IAbbiegbar, IKameraKreiselsensor
    {
        /// <summary>
        /// Bitte nicht als Labelanzeige in der WPF benutzen. Nur als Vermessungsergebnis benutzen !
        /// </summary>
        public double BlickWinkel
        {
            get { return _blickWinkel; }
            set
            {
                // The setter raises PropertyChanged on every set, even when the value is
                // unchanged, unlike the measured properties below.
                _blickWinkel = value;
                OnPropertyChanged("BlickWinkel");
            }
        }

        public int UhrzeitKameraBlickwinkel
        {
            // Returns 0 when |Winkel| is 10 or less, or when Bereich is not 0, 1 or 2. For
            // example, Winkel 5 gives 0 whatever the Neigung.
            get {
                int uhrzeit = 0;

                if (_winkel > 10 || _winkel < -10)
                {
                    // The Neigung ranges in each case join without gaps, so any finite Neigung
                    // hits one branch. Example: Bereich 1 with Neigung 30 gives 2, and with -60
                    // gives 5. Bereich 2 mirrors this to the left: 30 gives 10 and -60 gives 7.
                    switch (_bereich)
                    {
                        case 0: //Hinten bis 90
                            if (_neigung < 0)
                            {
                                uhrzeit = 6;
                            }
                            else
                            {
                                uhrzeit = 12;
                            }
                            break;
                        case 1://Vor
                            // Neigung exactly 0 is not caught here; it falls through to the "<= 0
                            // && >= -10" branch and also yields 3.
                            if (_neigung > 0 && _neigung <= 10)
                            {
                                uhrzeit = 3;
                            }
                            else if (_neigung > 10 && _neigung <= 45)
                            {
                                uhrzeit = 2;
                            }
                            else if (_neigung > 45 && _neigung <= 80)
                            {
                                uhrzeit = 1;
                            }
                            else if (_neigung > 80)
                            {
                                uhrzeit = 12;
                            }
                            // Neigung von 1° - 80° = oben rechts = 3 Uhr -> 1 Uhr -> 12 Uhr
                            else if (_neigung < -45 && _neigung >= -80)
                            {
                                uhrzeit = 5;
                            }
                            else if (_neigung < -10 && _neigung >= -45)
                            {
                                uhrzeit = 4;
                            }
                            else if (_neigung <= 0 && _neigung >= -10)
                            {
                                uhrzeit = 3;
                            }
                            else if (_neigung < -80)
                            {
                                uhrzeit = 6;
                            }
                            break;
                        case 2:// Hinten
                            // Boundaries match case 1, e.g. Neigung -45 is not < -45, so it lands
                            // in the "< -10 && >= -45" branch and gives 8.
                            if (_neigung > 0 && _neigung <= 10)
                            {
                                uhrzeit = 9;
                            }
                            else if (_neigung > 10 && _neigung <= 45)
                            {
                                uhrzeit = 10;
                            }
                            else if (_neigung > 45 && _neigung <= 80)
                            {
                                uhrzeit = 11;
                            }
                            else if (_neigung > 80)
                            {
                                uhrzeit = 12;
                            }
                            else if (_neigung < -45 && _neigung >= -80)
                            {
                                uhrzeit = 7;
                            }
                            else if (_neigung < -10 && _neigung >= -45)
                            {
                                uhrzeit = 8;
                            }
                            else if (_neigung <= 0 && _neigung >= -10)
                            {
                                uhrzeit = 9;
                            }
                            else if (_neigung < -80)
                            {
                                uhrzeit = 6;
                            }
                            break;
                    }
                }

                // Neigung von 1° - 80° = unten links < 9 Uhr, im 9 Uhr
                // Neigung von 1° - 80° = unten rechts  3 Uhr, < 3 Uhr
                return uhrzeit;
            }
        }

        public bool IsNormal
        {
            get { return _isNormal; }
            set
            {
                // The setter acts only on a real change, so assigning the current value sends
                // nothing to the device.
                if (_isNormal != value)
                {
                    _isNormal = value;
                    OnPropertyChanged("IsNormal");
                    // Setting the other two flags to false here only raises their PropertyChanged,
                    // because their setters act further only for true. _modus follows NORMAL only
                    // when a SetCamFlexModusChange handler is attached; otherwise SendMove keeps
                    // using the previous mode.
                    if (_isNormal)
                    {
                        IsHaltebetrieb = false;
                        IsHaltebetriebZ = false;
                        if (SetCamFlexModusChange != null)
                        {
                            _modus = CamFlexModus.NORMAL;
                            SetCamFlexModusChange(CamFlexModus.NORMAL, 0);
                            // Switching back to normal mode also drives the focus to an absolute
                            // 90 through the base class.
                            SetFocusAbsolut(90d, false);
                            OnPropertyChanged("IsNormal");
                        }
                    }
                }
            }
        }

        public bool IsHaltebetrieb
        {
            get { return _isHaltebetrieb; }
            set
            {
                // Works like IsNormal but sends no focus command. Setting false only clears the
                // flag and does not change _modus.
                if(_isHaltebetrieb != value)
                {
                    _isHaltebetrieb = value;
                    OnPropertyChanged("IsHaltebetrieb");
                    if(_isHaltebetrieb)
                    {
                        IsNormal = false;
                        IsHaltebetriebZ = false;
                        if (SetCamFlexModusChange != null)
                        {
                            _modus = CamFlexModus.HALTEBETRIEB;
                            SetCamFlexModusChange(CamFlexModus.HALTEBETRIEB, 0);
                            OnPropertyChanged("IsHaltebetrieb");
                        }
                    }
                }
            }
        }

        public bool IsHaltebetriebZ
        {
            get { return _isHaltebetriebZ; }
            set
            {
                if (_isHaltebetriebZ != value)
                {
                    _isHaltebetriebZ = value;
                    OnPropertyChanged("IsHaltebetriebZ");
                    if (IsHaltebetriebZ)
                    {
                        IsNormal = false;
                        IsHaltebetrieb = false;
                        if (SetCamFlexModusChange != null)
                        {
                            _modus = CamFlexModus.HALTEBETRIEB_Z;
                            // The parameter comes from the current diameter: for example, 150
                            // gives (150 - 70) / 2 = 40, and 70 gives 0.
                            SetCamFlexModusChange(CamFlexModus.HALTEBETRIEB_Z, (_aktDurchmesser - 70)/2d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Feste Variable, um beim setzten des Modus, sofort den Wert an das Projekt zu geben
        /// </summary>
        private CamFlexModus _modus;
        /// <summary>
        /// SendMove and SetDurchmesser read this to choose the CAN message and to decide whether to
        /// resend the diameter parameter.
        /// </summary>
        public CamFlexModus AktCamFlexModus
        {
            get { return _modus; }
        }

        /// <summary>
        /// V | 7 | %FFFE0B60 | uint | Vorhandes Gefälle -> angezeigt im Project
        /// </summary>
        public double VorGefälle
        {
            get;
            set;
        }

        /// <summary>
        /// V | 27 | %FFFE0B94 | enum | Bereich 0 = Hinten (Nadir), 1 = Vorne (Level) (Achtung -> diese Info ist auch im Controller gespeichert: "Neigung WV" bedeutet hier Bereich)
        /// (Achtung ![0], ![1] oder ![2] -> Offsets)
        /// </summary>
        // Festlegung des Blickwinkelbereichs
        // 0 = Hinten (Nadir), 1 = Vorne (Level)
        // 0001 -> Vorne
        // 0002 -> Zenit
        // 0003 -> Nadir
        private BlickwinkelBereiche _blickwinkelBereich = BlickwinkelBereiche.GERADE_AUS;
        public BlickwinkelBereiche BlickwinkelBereich
        {
            get {return _blickwinkelBereich; }
            set {
                // The event fires on every set, even with an unchanged value. It passes the
                // current Bereich together with the new value. No PropertyChanged is raised.
                _blickwinkelBereich = value;

                if(VermessenBereichChange != null)
                {
                    VermessenBereichChange(_bereich, _blickwinkelBereich);
                }
            }
        }

        /// <summary>
        /// V | 27 | %FFFE0B94 | enum | Bereich 0 = Hinten (Nadir), 1 = Vorne (Level)
        /// (Achtung ![0], ![1] oder ![2] -> Offsets)
        /// </summary>
        private int _bereich;
        public int Bereich
        {
            get { return _bereich; }
            set
            {
                // Unlike BlickwinkelBereich, an unchanged value is ignored. This is the value
                // UhrzeitKameraBlickwinkel switches on.
                if (_bereich == value) return;

                _bereich = value;
                if (VermessenBereichChange != null)
                {
                    VermessenBereichChange(_bereich, _blickwinkelBereich);
                }
            }
        }

        /// <summary>
        /// V | 4 | %FFFE0B54 | sint | Neigungswinkel
        /// (Achtung ![0], ![1] oder ![2] -> Offsets)
        /// </summary>
        private double _neigung;
        public double Neigung
        {
            get { return _neigung; }
            set
            {
                // double.Epsilon is the smallest positive double, so in practice only an identical
                // value is skipped, and any other difference is applied and notified.
                if(Math.Abs(_neigung - value) < double.Epsilon)
                {
                    return;
                }

                _neigung = value;

                // Subscribers get the new tilt before the WPF binding is notified.
                if (VermessenNeigungChange != null)
                {
                    VermessenNeigungChange(_neigung);
                }

                OnPropertyChanged("Neigung");
            }
        }

        /// <summary>
        /// V | 11 | %FFFE0B6C | win | -> angezeigt im Project WV_1
        /// (Achtung ![0], ![1] oder ![2] -> Offsets)
        /// </summary>
        private double _temperatur;
        public double Temperatur
        {
            get { return _temperatur; }
            set
            {
                if(Math.Abs(_temperatur - value) < double.Epsilon)
                {
                    return;
                }

                // KreiselVermessungStart compares this against the temperature stored in
                // KreiselInfo.
                _temperatur = value;
                OnPropertyChanged("Temperatur");
            }
        }

        /// <summary>
        /// E | 11 | %FFFE0A0C | win | Winkel
        /// (Achtung ![0], ![1] oder ![2] -> Offsets)
        /// </summary>
        private double _winkel;
        public double Winkel
        {
            get { return _winkel; }
            set
            {
                if (Math.Abs(_winkel - value) < double.Epsilon)
                {
                    return;
                }

                _winkel = value;
                // Besides notifying, this value gates UhrzeitKameraBlickwinkel, which needs
                // |Winkel| > 10.
                if (VermessenKnickWinkelChange != null)
                {
                    VermessenKnickWinkelChange(_winkel);
                }
                OnPropertyChanged("Winkel");
            }
        }

        /// <summary>
        /// E | 2 | %FFFE0A04 | sint |
        /// (Achtung ![0], ![1] oder ![2] -> Offsets)
        /// </summary>
        private double _winkelKreisel;
        public double WinkelKreisel
        {
            get { return _winkelKreisel; }
            set
            {
                if (Math.Abs(_winkelKreisel - value) < double.Epsilon)
                {
                    return;
                }

                // The angle is always stored. It is reported only during a gyro measurement with a
                // subscriber, and no PropertyChanged is raised.
                _winkelKreisel = value;

                if (VermessenWinkelKreiselChange != null && IsKreiselmessung)
                {
                    //Aus Messausgabe übernommen
                    // 360 - 359 [Winkel - Ursprung]
                    var winkel = _winkelKreisel - _kreiselVermessungStartWinkel;

                    // Wraps the difference into -180..180 before taking the absolute value.
                    // Example: start 350, now 10 gives -340 + 360 = 20; start 10, now 350 gives
                    // 340 - 360 = -20, reported as 20.
                    if(winkel < -180)
                    {
                        winkel += 360;
                    }else if(winkel > 180)
                    {
                        winkel -= 360;
                    }

                    VermessenWinkelKreiselChange(Math.Abs(winkel));
                }
            }
        }

        private double _blickWinkel;
        /// <summary>
        /// Captured by KreiselVermessungStart from the current WinkelKreisel, as the zero for all
        /// reported gyro angles.
        /// </summary>
        private double _kreiselVermessungStartWinkel;
        private bool _isKreiselmessung;

        public event Action<double> BlickWinkelChange;
        public event Action<bool> KreiselVermessungStartEnd;

        public event EventVermessenNeigungChange VermessenNeigungChange;

        public event EventVermessenBereichChange VermessenBereichChange;

        public event EventVermessenKnickWinkelChange VermessenKnickWinkelChange;

        public event EventVermessenWinkelKreiselChange VermessenWinkelKreiselChange;

        private KreiselInfo _kreiselInfo;
        public KreiselInfo KreiselInfo
        {
            get {
                 return _kreiselInfo; }
            set
            {
               // KreiselInfoChanged fires on every assignment, including null. A null value makes
               // KreiselVermessungStart ask for a calibration with true.
               _kreiselInfo = value;
                if (KreiselInfoChanged != null)
                {
                    KreiselInfoChanged(_kreiselInfo);
                }
            }
        }

        public bool IsKalibrierbar
        {
            get;
            set;
        }
        /// <summary>
        /// A plain flag without notification, set by KreiselVermessungStart and
        /// KreiselVermessungStop. WinkelKreisel reports only while it is true.
        /// </summary>
        public bool IsKreiselmessung {
            get { return _isKreiselmessung; }
            set {
                _isKreiselmessung = value;

            }
        }
        public event Action<KreiselInfo> KreiselInfoChanged;
        public event Action<bool> KalibriereKreisel;

        public KameraRenvenoCamFlex(IPeripherie peripherie) : base(peripherie)
        {
        }
        /// <summary>
        /// Modus wird gewechselt
        /// </summary>
        public void ChangeModus()
        {
            // Toggles: from either Haltebetrieb mode to normal, from any other mode to
            // Haltebetrieb.
            if(_modus == CamFlexModus.HALTEBETRIEB_Z ||  _modus == CamFlexModus.HALTEBETRIEB)
            {
                IsNormal = true;
            }
            else
            {
                IsHaltebetrieb = true;
            }
        }

        public event EventCamFlexModusChange SetCamFlexModusChange;

        public event Action<short> SetKalibrierungChange;

        public event Action SetCamFlexMotornullpositionAnfahren;

        public void SetCamFlexMotornullpositionAnfahrenAusführen()
        {
            // Does nothing when no handler is attached.
            if(SetCamFlexMotornullpositionAnfahren != null)
            {
                SetCamFlexMotornullpositionAnfahren();
            }
        }

        public event Action<bool> CameraMoved;

        private void OnCameraMoved()
        {
            if(CameraMoved != null)
            {
                // Raised with true after every move, whatever mode was used or whether a message
                // went out.
                CameraMoved(true);
            }
        }
        /// <summary>
        /// Kamera wird bewegt
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SetMove(sbyte x, sbyte y)
        {
            _lastX = x;
            // Both axes are stored so that SetMoveX and SetMoveY can resend the full position when
            // only one axis changes.
            _lastY = y;
            SendMove();
        }

        private sbyte _lastX;
        private sbyte _lastY;

        /// <summary>
        /// Kamera wird bewegt zum wert in x -> eingestellt über tastatur
        /// </summary>
        /// <param name="value"></param>
        public void SetMoveX(sbyte value)
        {
            _lastX = value;
            // The Y axis keeps its last value. Example: SetMove(20, -5) then SetMoveX(0) sends (0,
            // -5).
            SendMove();
        }
        /// <summary>
        /// Kamera wird bewegt zum wert in y -> eingestellt über tastatur
        /// </summary>
        /// <param name="value"></param>
        public void SetMoveY(sbyte value)
        {
            _lastY = value;
            SendMove();
        }

        private void SendMove()
        {
            // Both Haltebetrieb modes share one joystick message. Any other mode value sends
            // nothing, but CameraMoved is still raised.
            switch (AktCamFlexModus)
            {
                case CamFlexModus.NORMAL:
                    bd.SendToCan(_canMessageProvider.GetJoystickPostitionChanged(_lastX, _lastY));
                    break;
                case CamFlexModus.HALTEBETRIEB:
                    bd.SendToCan(_canMessageProvider.GetJoystickPositionChangedHaltebetrieb(_lastX, _lastY));
                    break;
                case CamFlexModus.HALTEBETRIEB_Z:
                    bd.SendToCan(_canMessageProvider.GetJoystickPositionChangedHaltebetrieb(_lastX, _lastY));
                    break;
            }
            OnCameraMoved();
        }

        /// <summary>
        /// Einstellung 0° (0), 90° (90), 180° (180), 270° (-90)... für die zukünftige Berechnung der Kamerakalibrierung im Projekt
        /// </summary>
        /// <param name="p"></param>
        public void SetKalibrierung(short p)
        {
            // Only forwards the value to subscribers; no state is kept here.
            if (SetKalibrierungChange != null)
            {
                SetKalibrierungChange(p);
            }
        }

        /// <summary>
        /// Static, so one diameter is shared by every instance. A value set on one camera feeds the
        /// HALTEBETRIEB_Z parameter of all of them.
        /// </summary>
        private static double _aktDurchmesser;
        public void SetDurchmesser(double durchmesser)
        {
            _aktDurchmesser = durchmesser;
            // Outside HALTEBETRIEB_Z the diameter is only stored, to be used the next time
            // IsHaltebetriebZ switches on.
            if (AktCamFlexModus == CamFlexModus.HALTEBETRIEB_Z && SetCamFlexModusChange != null)
            {
                SetCamFlexModusChange(CamFlexModus.HALTEBETRIEB_Z, (_aktDurchmesser - 70) / 2d);
            }
        }

        public void KreiselVermessungStart()
        {
            

            // Calibration is suggested only when someone listens for the start. Without that
            // subscriber, the measurement still starts below.
            if (KreiselVermessungStartEnd != null)
            {
                

                // The null case comes first, so the temperature check below never reads a null
                // KreiselInfo. With IsKalibrierbar false, neither branch runs.
                if(IsKalibrierbar && _kreiselInfo == null)
                {
                    if(KalibriereKreisel != null)
                    {
                        KalibriereKreisel(true);
                    }
                }
                else if (IsKalibrierbar && Math.Abs(_kreiselInfo.Temp - _temperatur) > 5)
                {
                    //Ab 5°C Temperaturdrift wird die Kompensation vorgeschlagen
                    if (KalibriereKreisel != null)
                    {
                        // Example: stored Temp 20 and current Temperatur 26 differ by 6, more than
                        // 5, so compensation is proposed with false.
                        KalibriereKreisel(false);
                    }
                }

                KreiselVermessungStartEnd(true);
            }

            // The start angle is taken after the events. Reporting begins with the next
            // WinkelKreisel value that differs from this one.
            IsKreiselmessung = true;
            _kreiselVermessungStartWinkel = _winkelKreisel;
        }

        public void KreiselVermessungStop()
        {
            if(KreiselVermessungStartEnd != null)
            {
                KreiselVermessungStartEnd(false);
            }

            // After this, WinkelKreisel changes are stored but no longer reported.
            IsKreiselmessung = false;
        }

        #region IKameraCamFlex
        public void SetModus(CamFlexModus modus, double par1)
        {
            //Kann sich das Modul wie bei den 3 Modusänderungskommandos verhalten.
            if (_modus == modus)
            {
                //Nichts zu tun, da bereits gesetzt
                return;
            }

            // _modus is set before the flag, so AktCamFlexModus follows the request even when no
            // SetCamFlexModusChange handler is attached. A flag that is already true does not
            // resend the mode.
            _modus = modus;
            switch (modus)
            {
                case CamFlexModus.NORMAL:
                    IsNormal = true;
                    break;
                case CamFlexModus.HALTEBETRIEB:
                    IsHaltebetrieb = true;
                    break;
                case CamFlexModus.HALTEBETRIEB_Z:
                    IsHaltebetriebZ = true;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Starts true, so the flags report normal mode from construction, and a later IsNormal =
        /// true is ignored until another mode is chosen.
        /// </summary>
        private bool _isNormal = true;
        private bool _isHaltebetriebZ;
        private bool _isHaltebetrieb;

        #endregion
    }
}
