/*
 * Opens and closes the connection, exposes camera, Fahrwagen, Akku and Stationierung parts as
 * getters, and sends power, shutdown and raw CANMsg commands. It raises events for received CAN
 * messages, camera and Fahrwagen changes, sensors, Akku and Stationierung. The builders from
 * CanMessageProvider and CanMessageProviderHD return CANMsg, the type SendToCan takes, so a caller
 * can build a message and send it in two steps.
 */
using static PeripherieBus.Contract.CCanBus;
using PeripherieBus.Contract.MakroBefehle;
using System;
using System.Collections.Generic;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Only K60 is named, with value 4. Other numbers cast to this enum are legal but print as
    /// digits.
    /// </summary>
    public enum KameraSoftwareID
    {
        K60 = 4
    }

    /// <summary>
    /// These delegates pass only the sender. IPeripherieUSB uses the two joystick delegates for its
    /// events.
    /// </summary>
    public delegate void JoystickRemovedEventHandler(object sender);
    public delegate void JoystickArrivedEventHandler(object sender);
    /// <summary>
    /// Has the same shape as Action&lt;CANMsg&gt; but is a distinct type, so an instance of one
    /// cannot be assigned to the other.
    /// </summary>
    public delegate void NewCanMessage(CANMsg canMessage);
    public delegate void NoArgDelegate();

    public interface IPeripherie
    {
        void SetDigitalVorschubStationierung(decimal newSationierung);
        void SetDigitalVorschub(bool digitalVorschubConnected);
        void SetDigitalKeySteuerPlatineProfi4(int seriennummer);
        void SetDigitalKeyPowerPlatineProfi4(int seriennummer);
        IMakroBefehl Makro { get; }

        IEnumerable<VersionsInfo> VersionsInfos { get; }
        bool SupportsPowermanagement { get; }

        bool CanSwitchVideo { get; set; }
        bool IsVideoHauptkameraAktiv { get; set; }

        int Status { get; }

        bool IsDigitalAnalogWandler { get; set; }

        bool IsLasermessungAktiv { get; set; }

        long Counter534 { get; }

        string Version { get; }

        bool HasKameraOrtungssonde { get; set; }

        bool HasFahrwagenOrtungssonde { get; set; }

        Ortungssonde Ortungssonde { get; }

        IFahrwagenNeigung FahrwagenNeigung { get; }

        ITemperatur Temperatur { get; }

        IKameraSchwenkPos KameraSchwenkPos { get; }

        IKameraMove KameraMove { get; }

        IKameraAusrichten KameraAusrichten { get; }

        IKameraInnendruck KameraInnendruck { get; }

        IKameraTemperatur KameraTemperatur { get; }

        IKameraFeuchtigkeit KameraFeuchtigkeit { get; }

        bool IsCompactPlus { get; set; }

        KameraRenveno KameraRenveno { get; }

        IKameraVerlaufsmessung KameraVerlaufsmessung { get; }

        IKameraDrehPosOffset KameraDrehPosOffset { get; }

        IKameraLicht KameraLicht { get; }

        IKameraFernlicht KameraFernlicht { get; }

        IKameraFocus KameraFocus { get; }

        IKameraZoom KameraZoom { get; }

        IKameraCamFlex KameraCamFlex { get; }

        IKameraKreiselsensor KameraKreiselsensor { get; }

        IKameraLasermessung KameraLasermessung { get; }

        IStationierung Stationierung { get; }

        /// <summary>
        /// AkkuRenveno and the PlatinenSoftwareNummern list have setters, unlike the other
        /// object-valued getters here, so outside code can replace the whole instance or list.
        /// </summary>
        AkkuRenveno AkkuRenveno { get; set; }

        List<PlatinenSoftwareNummer> PlatinenSoftwareNummern { get; set; }

        FahrwagenRenvenoBase FahrwagenRenveno { get; }

        RenvenoKameras LastKameraArtNr { get; }
        RenvenoFahrwägen LastFwArtNr { get; }
        RenvenoMeterzählungen LastHaspelArtNr { get; }

        void ResetStationierung();

        ICanMessageProvider CanMessageProvider { get; }
        ICanMessageProviderHD CanMessageProviderHD { get; }

        bool IsFlashing { get; set; }

        void BearbeiteBildDa();
        void BearbeiteBildWeg();
        bool BildWegStromWeg { get; set; }

        event EventHandler KameraChanged;

        event Action FahrwagenChanged;

        event Action ResetAutoPause;

        event EventHandler AkkuChanged;

        event EventHandler SystemHerunterfahren;

        event Action OrtungChanged;

        /// <summary>
        /// These int? events, like SendGradMagnetSensorChanged and SendeStatusMagnetSensorChanged,
        /// accept null, so handlers must cope with a missing value.
        /// </summary>
        event Action<int?> GradMagnetSensorChanged;

        event Action<int?> StatusMagnetSensorChanged;

        event Action StationierungObjectChanged;

        event Action<BetriebsstundenInfo> BetriebsstundenInfoReceived;

        /// <summary>
        /// EventHandler events use the sender and EventArgs pattern, while the others use Action,
        /// so each subscriber needs the matching signature.
        /// </summary>
        event EventHandler CANBusErrorRegister;

        /// <summary>
        /// Declares one receive event for CANMsg and another for CANMsgEx. Subscribing to one does
        /// not deliver the other.
        /// </summary>
        event Action<CANMsg> ReceivedCanBus;
        event Action<CANMsgEx> ReceivedCanMsgEx;

        void SimulateBild(bool value);

        event Action<bool> ChangeStrom48V;

        event Action PlatinenSoftwareNummernChanged;
        event Action PlatinenSoftwareNummernItemsChanged;

        event Action<float> KameraHDZoomChanged;

        event Action<int> TranslationEndRingeChanged;
        event Action FotoErzeugen;

        void TabletFotoButton();

        void SendGradMagnetSensorChanged(int? gradMagnetSensor);

        void SendeStatusMagnetSensorChanged(int? statusMagnetSensor);

        void ChangeBildStatus(bool isBildDa);

        void SendKameraStrom(bool value);

        void SendDigitalHaspelStrom(bool stromAn, IP_Devices ipDevice);

        void Send96VStrom(bool value);

        void SendShutdown();

        void SendToCan(CANMsg canMsg);

        void CreateStationierung();

        /// <summary>
        /// Declares two Open overloads: a parameterless one, and a remote one taking ip, port and
        /// two bools for joystick and USB-to-CAN over Ethernet. Both return a bool.
        /// </summary>
        bool Open();

        bool Open(bool remoteOpen, string ip, int port, bool sendJoystickOverEthernet, bool sendUsbToCanOverEthernet);

        void Close();

        void SendVersionsInfo();

        IExterneTexteinblendung ExterneTexteinblendung { get; }

        bool IgnoreMeterzählungTimeOut { get; set; }

        /// <summary>
        /// Nullable and settable, using the same int? type as the matching Send method and event.
        /// </summary>
        int? GradMagnetSensor { get; set; }

        /// <summary>
        /// Takes six ints in a fixed order: spannung, strom, kapazitätGesamt, kapazitätRest,
        /// füllstand and status. Because all share one type, swapping two of them still compiles.
        /// </summary>
        void SetAkkuValuesChanged(int spannung, int strom, int kapazitätGesamt, int kapazitätRest, int füllstand, int status);

        void SetAkkuChangedToProfi4();

        void SendKameraChanged(int mode);

        void ClearMakros();

        void SetHDZoom(float hdZoom);

        void Init_HD_Haspel_Konfig();

        void JoystickPressed(int value);

        void ChangeTranslationEndRinge(int value);
    }
}
