/*
 * Holds drive logic for a CAN peripheral bus, plus two small helpers. HDHaspelKonfig appends
 * per-revolution position deltas from CAN messages to a timestamped text file, and DigitalKey only
 * pairs an address number with a serial number. FahrwagenRenvenoBase turns joystick axes, cruise
 * and record mode into left and right set-points, which it sends as CAN messages through the
 * peripheral. After a straight forward run it arms a one-shot diameter check, driven first by
 * position events and then by a timer. It also derives inner pressure and its status from chassis
 * pressure, and FahrwagenRenvenoKlein adds per-side current averaging and actual speed from
 * revolutions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows.Media.Media3D;
using PeripherieBus.Contract;

namespace PeripherieBus.Contract
{
  public class HDHaspelKonfig
  {
    #region Fields

    /// <summary>
    /// -1 means no message has been seen yet; the first Update call only seeds revolution and
    /// position and writes nothing.
    /// </summary>
    private int _aktUmdrehung = -1;
    private decimal _lastStationierungAbsolut;

    private const string PATH = @"c:\temp2";
    private const string ZEILE = "{0};{1}";
    /// <summary>
    /// The {0} placeholder is filled by the constructor with the start time, so each instance
    /// writes its own file.
    /// </summary>
    string fullname = Path.Combine(PATH, "haspel_konfig_{0}.txt");

    public HDHaspelKonfig()
    {
      // Creating the folder up front lets WriteLine append without checking for it on every call.
      if (!Directory.Exists(PATH))
      {
        Directory.CreateDirectory(PATH);
      }

      // The suffix is two-digit year, month, day, underscore, hours, minutes, seconds; instances
      // created in the same second share one file.
      fullname = String.Format(fullname, DateTime.Now.ToString("yyMMdd_HHmmss"));
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Logs one line whenever P1 rises above the stored revolution. Trace: P1=3, P0=1000 seeds
    /// state; next P1=4, P0=1400 writes "4;400". A jump from 3 to 6 still writes index 4 with the
    /// whole delta, and an equal or falling P1 writes nothing and keeps the old reference.
    /// </summary>
    public void Update(CANMsg canMsg)
    {
      if (this._aktUmdrehung < 0)
      {
        this._aktUmdrehung = canMsg.P1;
        this._lastStationierungAbsolut = canMsg.P0;
      }
      else
      {
        if (canMsg.P1 > this._aktUmdrehung)
        {
          Int16 neuePos = canMsg.P0;
          WriteLine(string.Format(ZEILE, this._aktUmdrehung + 1, neuePos - this._lastStationierungAbsolut));
          
          this._aktUmdrehung = canMsg.P1;
          this._lastStationierungAbsolut = neuePos;
        }
      }              
    }

    /// <summary>
    /// Opens, appends and closes the file on every call, so each line is written and the file
    /// released before the call returns.
    /// </summary>
    public void WriteLine(string value)
    {
      using (StreamWriter outputFile = File.AppendText(fullname))
      {
        outputFile.WriteLine(value);
      }
    }

    #endregion Public Methods
  }

  /// <summary>
  /// Immutable pair of an address number and a serial number, both fixed by the constructor.
  /// </summary>
  public class DigitalKey : IDigitalKey
  {
    #region Constructors

    public DigitalKey(Int32 ipAdressNumber, int seriennummer)
    {
      _ipAdressNumber = ipAdressNumber;
      _seriennummer = seriennummer;
    }

    #endregion Constructors

    #region Properties

    public Int32 IpAdressNumber
    {
      get
      {
        return _ipAdressNumber;
      }
    }

    public int Seriennummer
    {
      get
      {
        return _seriennummer;
      }
    }

    #endregion Properties

    #region Fields

    Int32 _ipAdressNumber;
    int _seriennummer;

    #endregion Fields
  }

  /// <summary>
  /// Every drive input ends in the private parameterless SetMillimeterProSekundeStudio, which reads
  /// the stored axes, record flag and diameter and sends one CAN message.
  /// </summary>
  public class FahrwagenRenvenoBase : KameraRenveno, IInnendruck, IKameraInnendruck
  {
    #region Events

    public event Action<Int16, Int16, Int16, Int16> ChassisChanged;
    public event Action ShowPrüfeDurchmesser;

    #endregion Events

    #region Constants

    /// <summary>
    /// Used only for turning when the forward set-point is zero; each side then gets at most half
    /// this value.
    /// </summary>
    private const int MAX_MM_PRO_SEKUNDE = 300;

    #endregion Constants

    #region Fields

    public event EventFahrwagenNeigungChange FahrwagenNeigungChange;

    decimal _neigung;
    IPeripherie _peripherie;
    Point3D _horizont;
    /// <summary>
    /// Stored axes the set-point is built from; with cruise active the forward value is held while
    /// new input only updates steering.
    /// </summary>
    sbyte _fahrwagenStudioVorZurück;
    sbyte _fahrwagenStudioLinksRechts;
    Int16 _chassisDruck;
    double _radAbstand = 100;
    double _radDrehachshöhe = 100;
    double _istGeschwindigkeit = 0;
    double _leistungLinksAnzeige = 0.0;
    double _leistungRechtsAnzeige = 0.0;
    double _innendruckMBarAkt = 0.0;
    Int16 _chassis_Neigung;
    /// <summary>
    /// Right set-point of the last sent message; also handed to the diameter check as its start
    /// parameter.
    /// </summary>
    Int16 _lastGeschwindigkeit = 0;
    bool _isTempomat = false;
    bool _ignorePrüfeRaddurchmesser = false;
    /// <summary>
    /// Last X and Y from the single-axis setters, so each call can send both axes.
    /// </summary>
    sbyte _lastDriveX = 0;
    sbyte _lastDriveY = 0;
    /// <summary>
    /// Forward input of the previous joystick call, used to detect the changes that cancel cruise.
    /// </summary>
    sbyte _lastVorZurück = 0;
    /// <summary>
    /// Set when cruise is cancelled; while set, joystick inputs are ignored until a forward input
    /// of exactly 0 arrives.
    /// </summary>
    bool _tempomatGesperrt = false;

    /// <summary>
    /// Record-mode scale: the set-point is this value / 100 per joystick unit, so the default 150
    /// gives 1.5 per unit and input 127 gives 190.5.
    /// </summary>
    double _maxGeschwindigkeitRecord = 150;
    DateTime _lastTempomatReset = DateTime.MinValue;

    /// <summary>
    /// A value of 0 suppresses every drive message from the set-point method.
    /// </summary>
    Int16 _raddurchmesserInMm = 125;
    /// <summary>
    /// Nullable, but compared with == true, so null behaves like false.
    /// </summary>
    bool? _isRecord = false;
    Timer _timerPrüfeRadDurchmesser;
    /// <summary>
    /// Both the timer period of the diameter check and the window passed to
    /// ErgebnisPrüfeRadDurchmesser.
    /// </summary>
    int _millisecondsPrüfeRadDurchmesser = 10000;
    /// <summary>
    /// Serializes timer disposal with the Elapsed handler, which runs on a thread-pool thread.
    /// </summary>
    private readonly object _timerPrüfeRadDurchmesserLock = new object();

    private bool _innendruckInitialValueReceived;

    #endregion Fields

    #region Constructors

    public FahrwagenRenvenoBase(IPeripherie peripherie)
      : base(peripherie)
    {
      this._peripherie = peripherie;
    }

    #endregion Constructors

    #region Public Properties

    public double IstGeschwindigkeit
    {
      get
      {
        return _istGeschwindigkeit;
      }
      set
      {
        if (_istGeschwindigkeit != value)
        {
          _istGeschwindigkeit = value;
          OnPropertyChanged();
        }
      }
    }

    public double LeistungLinksAnzeige
    {
      get
      {
        return _leistungLinksAnzeige;
      }
      set
      {
        if (Math.Abs(_leistungLinksAnzeige - value) > double.Epsilon)
        {
          _leistungLinksAnzeige = value;
          OnPropertyChanged();
        }
      }
    }

    public Int16 LastGeschwindigkeit
    {
      get
      {
        return _lastGeschwindigkeit;
      }
    }

    public double LeistungRechtsAnzeige
    {
      get
      {
        return _leistungRechtsAnzeige;
      }
      set
      {
        if (Math.Abs(_leistungRechtsAnzeige - value) > double.Epsilon)
        {
          _leistungRechtsAnzeige = value;
          OnPropertyChanged();
        }
      }
    }

    public Int16 RaddurchmesserInMm
    {
      get
      {
        return _raddurchmesserInMm;
      }
      // Besides storing the value, a FahrwagenRenveno or FahrwagenRenvenoHD recomputes and drives
      // to its target angle; the HD variant also gets a zero-speed drive message carrying the new
      // diameter, addressed to its IP. Other types only store and notify.
      private set
      {
        _raddurchmesserInMm = value;
        var klein = this as FahrwagenRenveno;
        if (klein != null)
        {
          klein.UpdateHubwikelSoll(false);
          klein.FahreHubarmAufSollWinkel();
        }
        else
        {
          var _hd = this as FahrwagenRenvenoHD;
          if (_hd != null)
          {
            _hd.UpdateHubwikelSoll(false);
            _hd.FahreHubarmAufSollWinkel();

            CANMsg msg = _canMessageProvider.GetFahrenMessage(0, 0, _raddurchmesserInMm);
            msg.IP_ADDRESS = (uint)_hd.IPAdresse;
            _peripherie.SendToCan(msg);
          }
        }
        OnPropertyChanged();
      }
    }

    public IPeripherie Peripherie
    {
      get { return _peripherie; }
      set { _peripherie = value; }
    }

    public bool IgnorePrüfeRaddurchmesser
    {
      get
      {
        return _ignorePrüfeRaddurchmesser;
      }
      set
      {
        _ignorePrüfeRaddurchmesser = value;
      }
    }

    public Int16 Chassis_Druck
    {
      get
      {
        return _chassisDruck;
      }
      set
      {
        if (_chassisDruck != value)
        {
          _chassisDruck = value;
          // Offset of 1000: a raw 2200 gives 1200, and anything below 1000 gives a negative value
          // that the target setter clamps to 0.
          InnendruckMBarAkt = value - 1000;
        }
      }
    }

    public double InnendruckMBarAkt
    {
      get
      {
        return _innendruckMBarAkt;
      }
      private set
      {
        // Changes of 25 or less are dropped: from 1200, a new 1210 is ignored while 1230 is taken.
        // The test uses the unclamped value, so from 0 a new -50 passes and is stored as 0.
        if (Math.Abs(_innendruckMBarAkt - value) > 25)
        {
          if (value < 0)
          {
            value = 0;
          }

          var innendruckStatus = this as IInnendruckStatus;
          if (innendruckStatus != null)
          {
	          var conv = value;
	          // Status bands are below 500 too low, above 1400 too high, otherwise normal; set
	          // only when this object also implements IInnendruckStatus.
	          if (conv < 500.0)
	          {
		          innendruckStatus.InnendruckStatus = InnendruckStatus.ZU_NIEDRIG;
	          }
	          else if (conv > 1400.0)
	          {
		          innendruckStatus.InnendruckStatus = InnendruckStatus.ZU_HOCH;
	          }
	          else
	          {
		          innendruckStatus.InnendruckStatus = InnendruckStatus.NORMAL;
	          }
          }

          _innendruckMBarAkt = value;
          OnPropertyChanged();
          // The display property is derived from this one, so it needs its own notification.
          OnPropertyChanged(nameof(InnendruckMBarAktFakeFürAnzeige));
        }

        // Set on every call, even when the change was too small to store; a first reading of 10
        // leaves the value at 0 but still marks it received.
        InnendruckInitialValueReceived = true;
      }
    }

    /// <summary>
    /// Explicit interface implementation with its own storage; Chassis_Druck does not update it and
    /// it is independent of the public property.
    /// </summary>
    double IKameraInnendruck.InnendruckMBarAkt
    {
	    get;
	    set;
    }

    public double InnendruckMBarAktFakeFürAnzeige
    {
      get
      {
        return InnendruckMBarAkt * 1;
      }
    }

    /// <summary>
    /// Get-only and not assigned by this class's constructor, so both read 0.
    /// </summary>
    public double InnendruckMBarMax { get; }
    public double InnendruckProzentMax { get; }

    public bool InnendruckInitialValueReceived
    {
      get
      {
        return _innendruckInitialValueReceived;
      }
      set
      {
        if (_innendruckInitialValueReceived != value)
        {
          _innendruckInitialValueReceived = value;
          OnPropertyChanged();
        }
      }
    }

    public Int16 Chassis_Spannung
    {
      get;
      set;
    }

    public Int16 Chassis_Strom
    {
      get;
      set;
    }

    public Point3D Horizont
    {
      get
      {
        return _horizont;
      }
      set
      {
        _horizont = value;

        // The tilt is the negated Z component, e.g. Z = 2.5 gives -2.5.
        HorizontaleNeigung = -value.Z;
      }
    }

    double _horizontaleNeigung;
    public double HorizontaleNeigung
    {
      get
      {
        return _horizontaleNeigung;
      }
      set
      {
        if (Math.Abs(_horizontaleNeigung - value) > double.Epsilon)
        {
          _horizontaleNeigung = value;
          OnPropertyChanged();
        }
      }
    }

    public double RadAbstand
    {
      get
      {
        return _radAbstand;
      }
      set
      {
        _radAbstand = value;
      }
    }

    public double RadDrehachshöhe
    {
      get
      {
        return _radDrehachshöhe;
      }
      set
      {
        _radDrehachshöhe = value;
      }
    }

    public bool IsTempomat
    {
      get
      {
        return _isTempomat;
      }
      set
      {
        _isTempomat = value;
      }
    }

    public Int16 Chassis_Neigung
    {
      get
      {
        return _chassis_Neigung;
      }
      set
      {
        _chassis_Neigung = value;
      }
    }

    public double MaxGeschwindigkeitRecord
    {
      get
      {
        return _maxGeschwindigkeitRecord;
      }
      set
      {
        _maxGeschwindigkeitRecord = value;
      }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Revolutions per minute times circumference, divided by gear ratio and by 60; e.g. 1600,
    /// 39.27 and 80 give about 13.09.
    /// </summary>
    internal double GetGeschwindigkeit(double drehzahl, double umfang, double getriebe)
    {
      return (drehzahl * umfang) / getriebe / 60.0;
    }

    /// <summary>
    /// Passes tilt, pressure, voltage and current in that order; nothing happens without
    /// subscribers.
    /// </summary>
    internal void SendChassisChanged()
    {
      if (this.ChassisChanged != null)
      {
        this.ChassisChanged(Chassis_Neigung, Chassis_Druck, Chassis_Spannung, Chassis_Strom);
      }
    }

    /// <summary>
    /// Only the diameter goes through its setter, so only it triggers the angle update and, for HD,
    /// a CAN message; axle height and spacing are just stored.
    /// </summary>
    public void SetRadSatz(Int16 durchmesser, double drehachshöhe, double abstand)
    {
      RaddurchmesserInMm = durchmesser;
      _radDrehachshöhe = drehachshöhe;
      _radAbstand = abstand;
    }

    /// <summary>
    /// X is the steering axis and Y the forward axis; each setter replays the other axis's last
    /// value.
    /// </summary>
    public void SetMillimeterProSekundeX(sbyte value)
    {
      _lastDriveX = value;
      SetMillimeterProSekundeStudio(_lastDriveY, _lastDriveX);  
    }

    public void SetMillimeterProSekundeY(sbyte value)
    {
      _lastDriveY = value;
      SetMillimeterProSekundeStudio(_lastDriveY, _lastDriveX);
    }

    /// <summary>
    /// Private, so only this class sets it; it is cleared only by a forward input of 0.
    /// </summary>
    private bool TempomatGesperrt
    {
      get
      {
        return _tempomatGesperrt;
      }
      set
      {
        if (_tempomatGesperrt != value)
        {
          _tempomatGesperrt = value;
        }
      }
    }

    /// <summary>
    /// Without cruise, both axes are stored directly. With cruise, steering still passes through,
    /// but the held forward value is kept unless the new input cancels cruise, which zeroes forward
    /// speed and sets the lock. The stick position is then remembered and a set-point is sent in
    /// every case, even when the lock made this call ignore its input.
    /// </summary>
    public void SetMillimeterProSekundeStudio(sbyte vorZurück, sbyte linksRechts)
    {
      if (!TempomatGesperrt)
      {
        if (!_isTempomat)
        {
          _fahrwagenStudioVorZurück = vorZurück;
          _fahrwagenStudioLinksRechts = linksRechts;
        }
        else
        {
          if (_fahrwagenStudioVorZurück > 0)
          {
            // Cancels forward cruise on a changed input that pulls back past -25 or comes from 0
            // and stays below 100: 0 to 50 cancels, 0 to 110 keeps, 80 to 50 keeps, 80 to -30
            // cancels.
            if ((_lastVorZurück != vorZurück) && (vorZurück < -25 || ((_lastVorZurück == 0) && (vorZurück < 100))))
            {
              _lastTempomatReset = DateTime.Now;
              _isTempomat = false;
              _fahrwagenStudioVorZurück = 0;
              TempomatGesperrt = true;
            }
          }
          else
          {
            // Mirror rule when the held value is zero or backward: cancel on a change to above 25,
            // or a change from 0 to anything above -100.
            if (_lastVorZurück != vorZurück)
            {
              if (vorZurück > 25 || ((_lastVorZurück == 0) && (vorZurück > -100)))
              {
                _lastTempomatReset = DateTime.Now;
                _isTempomat = false;
                _fahrwagenStudioVorZurück = 0;
                TempomatGesperrt = true;
              }
            }
          }

          _fahrwagenStudioLinksRechts = linksRechts;
        }
      }

      // A centred stick releases the lock, so after a cancel the stick must return to 0 before new
      // input is accepted.
      if (vorZurück == 0)
      {
        TempomatGesperrt = false;
      }

      // Updated even while locked, so the change checks compare against the real previous stick
      // position.
      _lastVorZurück = vorZurück;

      SetMillimeterProSekundeStudio();
    }

    /// <summary>
    /// Ends cruise and zeroes forward speed but, unlike a joystick cancel, neither sets the lock
    /// nor clears steering.
    /// </summary>
    public void StoppeTempomat()
    {
      _lastTempomatReset = DateTime.Now;
      _isTempomat = false;
      _fahrwagenStudioVorZurück = 0;
      SetMillimeterProSekundeStudio();
    }

    public void SetIsRecord(bool isRecord)
    {
      _isRecord = isRecord;
      SetMillimeterProSekundeStudio();
    }

    /// <summary>
    /// Toggles cruise. Switching off zeroes both axes, sends a stop set-point and by default sets
    /// the lock. Switching on needs a nonzero forward value and no lock, and sends nothing because
    /// the held value is already the current set-point.
    /// </summary>
    public void SetTempomat(bool sperreTempomat = true)
    {
      if (_isTempomat)
      {
        _isTempomat = false;
        _fahrwagenStudioVorZurück = 0;
        _fahrwagenStudioLinksRechts = 0;
        SetMillimeterProSekundeStudio();
        if (sperreTempomat)
        {
          TempomatGesperrt = true;
        }
      }
      else
      {
        if (_fahrwagenStudioVorZurück != 0 && !TempomatGesperrt)
        {
          _isTempomat = true;
        }
      }
    }

    /// <summary>
    /// Forward set-point is MaxGeschwindigkeitRecord / 100 per unit in record mode, otherwise 3 per
    /// unit, e.g. 100 gives 300. With steering while moving, one side is reduced; with steering at
    /// standstill, the sides turn in opposite directions.
    /// </summary>
    private void SetMillimeterProSekundeStudio()
    {
      if (_raddurchmesserInMm != 0)
      {
        double neuesSollLinks = 0;
        if (_isRecord == true)
        {
          neuesSollLinks = (MaxGeschwindigkeitRecord / 100) * _fahrwagenStudioVorZurück;
        }
        else
        {
          neuesSollLinks = 3 * _fahrwagenStudioVorZurück;
        }
        double neuesSollRechts = neuesSollLinks;

        if (_fahrwagenStudioLinksRechts != 0)
        {
          if (Math.Abs(neuesSollLinks - 0) > double.Epsilon)
          {
            // Set-point 300 and steering 50 give 75, so positive steering leaves left 300 and
            // right 225; with -300 the value is -75 and right becomes -225, so reversing also
            // slows that side.
            double zusatz = (double)(neuesSollLinks / 2) / 100 * Math.Abs(_fahrwagenStudioLinksRechts);
            if (_fahrwagenStudioLinksRechts < 0)
              neuesSollLinks -= zusatz;
            else
              neuesSollRechts -= zusatz;
          }
          else
          {
            // Steering 100 gives 150: negative steering yields left -150 and right 150, positive
            // the reverse.
            double zusatz = ((double)MAX_MM_PRO_SEKUNDE / 2) / 100 * Math.Abs(_fahrwagenStudioLinksRechts);
            if (_fahrwagenStudioLinksRechts < 0)
            {
              neuesSollLinks = -zusatz;
              neuesSollRechts = zusatz;
            }
            else
            {
              neuesSollLinks = zusatz;
              neuesSollRechts = -zusatz;
            }
          }
        }

        // The casts truncate fractions toward zero; the message receives right before left.
        _lastGeschwindigkeit = (Int16)neuesSollRechts;
        CANMsg msg = _canMessageProvider.GetFahrenMessage((Int16)neuesSollRechts, (Int16)neuesSollLinks, _raddurchmesserInMm);

        var fahrwagenHD = this as FahrwagenRenvenoHD;
        if (fahrwagenHD != null)
        {
          msg.IP_ADDRESS = (uint)fahrwagenHD.IPAdresse;
        }

        _peripherie.SendToCan(msg);

        // A straight forward run (both sides equal and positive) restarts the diameter check; a
        // stop, reverse or set ignore flag disposes any pending timer, while forward with steering
        // leaves it untouched.
        if (_lastGeschwindigkeit > 0 && !_ignorePrüfeRaddurchmesser)
        {
          if (neuesSollRechts == neuesSollLinks)
          {
            StartePrüfeRadDurchmesser();
          }
        }
        else
        {
          DisposeTimerPrüfeRadDurchmesser();
        }
      }
    }

    /// <summary>
    /// Only when the position source supports the check: any running timer is discarded and the
    /// position handler attached, so the timer starts on a later position event.
    /// </summary>
    private void StartePrüfeRadDurchmesser()
    {
      if (this._peripherie.Stationierung is IPrüfePrüfeRadDurchmesser)
      {
        DisposeTimerPrüfeRadDurchmesser();
        RegisterStationierungChange();
      }
    }

    private void DisposeTimerPrüfeRadDurchmesser()
    {
      lock (_timerPrüfeRadDurchmesserLock)
      {
        if (_timerPrüfeRadDurchmesser != null)
        {
          _timerPrüfeRadDurchmesser.Stop();
          _timerPrüfeRadDurchmesser.Dispose();
          _timerPrüfeRadDurchmesser = null;
        }
      }
    }

    /// <summary>
    /// Raises PropertyChanged and FahrwagenNeigungChange, both only on an actual change.
    /// </summary>
    public decimal Neigung
    {
      get
      {
        return _neigung;
      }
      set
      {
        if (_neigung != value)
        {
          _neigung = value;
          OnPropertyChanged();

          if (FahrwagenNeigungChange != null)
          {
            FahrwagenNeigungChange(_neigung);
          }
        }
      }
    }

    /// <summary>
    /// Detaching first keeps the handler from being attached twice when the check is restarted
    /// repeatedly.
    /// </summary>
    private void RegisterStationierungChange()
    {
      DeregisterStationierungChange();

      if (_peripherie != null && _peripherie.Stationierung != null)
      {
        _peripherie.Stationierung.StationierungChange += Stationierung_StationierungChange;
      }
    }

    private void DeregisterStationierungChange()
    {
      if (_peripherie != null && _peripherie.Stationierung != null)
      {
        _peripherie.Stationierung.StationierungChange -= Stationierung_StationierungChange;
      }
    }

    /// <summary>
    /// Needs StationierungMeter of at least 2, no timer yet and the Kabeltrommel master; it then
    /// records the current speed as start parameter and detaches itself, so later position events
    /// do nothing.
    /// </summary>
    private void Stationierung_StationierungChange()
    {
      if (_peripherie.Stationierung != null && _peripherie.Stationierung.StationierungMeter >= 2 && _timerPrüfeRadDurchmesser == null)
      {
        IPrüfePrüfeRadDurchmesser prüfePrüfeRadDurchmesser = _peripherie.Stationierung as IPrüfePrüfeRadDurchmesser;
        if (prüfePrüfeRadDurchmesser != null && prüfePrüfeRadDurchmesser.Master == StationierungMaster.Kabeltrommel)
        {
          _timerPrüfeRadDurchmesser = new Timer();
          _timerPrüfeRadDurchmesser.Interval = _millisecondsPrüfeRadDurchmesser;
          _timerPrüfeRadDurchmesser.Elapsed += _timerPrüfeRadDruchmesser_Tick;
          _timerPrüfeRadDurchmesser.Stop();
          _timerPrüfeRadDurchmesser.Start();
          prüfePrüfeRadDurchmesser.SetzeStartParameter(_lastGeschwindigkeit);
          DeregisterStationierungChange();
        }
      }
    }

    /// <summary>
    /// A tick from a timer already replaced or disposed is ignored; otherwise the timer is
    /// disposed, making the check one-shot although System.Timers.Timer repeats by default. The
    /// event is raised only if the master is still Kabeltrommel, ErgebnisPrüfeRadDurchmesser
    /// returns true for the window and the ignore flag is not set.
    /// </summary>
    private void _timerPrüfeRadDruchmesser_Tick(object sender, EventArgs e)
    {
      lock (_timerPrüfeRadDurchmesserLock)
      {
        if (sender != _timerPrüfeRadDurchmesser)
        {
          return;
        }
        DisposeTimerPrüfeRadDurchmesser();
      }
      IPrüfePrüfeRadDurchmesser prüfePrüfeRadDurchmesser = _peripherie.Stationierung as IPrüfePrüfeRadDurchmesser;
      if (prüfePrüfeRadDurchmesser != null && prüfePrüfeRadDurchmesser.Master == StationierungMaster.Kabeltrommel)
      {
        if (prüfePrüfeRadDurchmesser.ErgebnisPrüfeRadDurchmesser(_millisecondsPrüfeRadDurchmesser) && (!_ignorePrüfeRaddurchmesser))
        {
          if (ShowPrüfeDurchmesser != null)
          {
            ShowPrüfeDurchmesser();
          }
        }
      }
    }

    /// <summary>
    /// Clears cruise and stored axes without sending a message or touching the lock, so the next
    /// set-point is built from zero.
    /// </summary>
    internal void ResetJoystickValues()
    {
      IsTempomat = false;
      _fahrwagenStudioLinksRechts = 0;
      _fahrwagenStudioVorZurück = 0;
    }

    #endregion Public Methods
  }

  /// <summary>
  /// Adds per-side readings: current samples become averaged power values and revolutions become
  /// the actual speed.
  /// </summary>
  public class FahrwagenRenvenoKlein : FahrwagenRenvenoBase, INotifyPropertyChanged, IFahrwagenNeigung
  {
    #region Constructors

    public FahrwagenRenvenoKlein(IPeripherie peripherie)
      : base(peripherie)
    {
    }

    #endregion Constructors

    #region Public Properties

    public Int16 L_Drehzahl
    {
      get;
      set;
    }

    public Int16 L_Stationierung
    {
      get;
      set;
    }

    public Int16 R_Drehzahl
    {
      get;
      set;
    }

    public Int16 R_Stationierung
    {
      get;
      set;
    }

    double _leistungLinks;
    public double LeistungLinks
    {
      get
      {
        return this._leistungLinks;
      }
      set
      {
        this._leistungLinks = value;
        OnPropertyChanged();
      }
    }

    double _leistungRechts;
    public double LeistungRechts
    {
      get
      {
        return this._leistungRechts;
      }
      set
      {
        this._leistungRechts = value;
        OnPropertyChanged();
      }
    }

    private Int16 _l_Spannung;
    public Int16 L_Spannung
    {
      get
      {
        return _l_Spannung;
      }
      set
      {
        _l_Spannung = value;
        UpdateLeistungLinks();
      }
    }

    private Int16 _r_Spannung;
    public Int16 R_Spannung
    {
      get
      {
        return _r_Spannung;
      }
      set
      {
        _r_Spannung = value;
        UpdateLeistungRechts();
      }
    }

    private Int16 _l_Strom;
    public Int16 L_Strom
    {
      get
      {
        return _l_Strom;
      }
      set
      {
        _l_Strom = value;
        UpdateLeistungLinks();
      }
    }

    private Int16 _r_Strom;
    public Int16 R_Strom
    {
      get
      {
        return _r_Strom;
      }
      set
      {
        _r_Strom = value;
        UpdateLeistungRechts();
      }
    }

    #region Helper

    /// <summary>
    /// Collects 20 samples, then publishes their mean and clears the list. Each sample is |96 *
    /// current / 1000|, e.g. 2500 gives 240. Both the voltage and current setters add a sample,
    /// though only current enters the formula. The display value is the latest sample times 10, not
    /// the mean.
    /// </summary>
    List<double> _leistungLinksList = new List<double>(20);
    private void UpdateLeistungLinks()
    {
      var powerActual = Math.Abs(96 * _l_Strom / 1000.0);
      _leistungLinksList.Add(powerActual);
      if (_leistungLinksList.Count == 20)
      {
        LeistungLinks = Math.Abs(_leistungLinksList.Sum() / 20.0);
        _leistungLinksList.Clear();
        LeistungLinksAnzeige = powerActual * 10;
      }
    }

    List<double> _leistungRechtsList = new List<double>(20);
    /// <summary>
    /// Same scheme as the left side, fed by R_Spannung and R_Strom.
    /// </summary>
    private void UpdateLeistungRechts()
    {
      var powerActual = Math.Abs(96 * _r_Strom / 1000.0);
      _leistungRechtsList.Add(powerActual);
      if (_leistungRechtsList.Count == 20)
      {
        LeistungRechts = Math.Abs(_leistungRechtsList.Sum() / 20.0);
        _leistungRechtsList.Clear();
        LeistungRechtsAnzeige = powerActual * 10;
      }
    }

    #endregion Helper

    /// <summary>
    /// Circumference is the diameter / 10 times π, e.g. 125 gives about 39.27; each side uses gear
    /// ratio 80 and the two speeds are averaged, so opposite turning on the spot averages to about
    /// 0.
    /// </summary>
    internal void BerechneIstGeschwindigkeit()
    {
      double raddurchmesserInMetern = ((double)RaddurchmesserInMm / 10) * Math.PI;
      double geschwindigkeitLinks = GetGeschwindigkeit(L_Drehzahl, raddurchmesserInMetern, 80);
      double geschwindigkeitRechts = GetGeschwindigkeit(R_Drehzahl, raddurchmesserInMetern, 80);
      double geschwindigkeit = (geschwindigkeitLinks + geschwindigkeitRechts) / 2;
      IstGeschwindigkeit = geschwindigkeit;
    }

    #endregion Public Properties
  }
}
