/*
 * Declares builders that each return a ready CANMsg for one device command; none of them sends
 * anything. The caller routes the message, as FahrwagenRenvenoHD does after writing its address
 * into it.
 */
namespace PeripherieBus.Contract
{
    /// <summary>
    /// Builders of the classic CAN messages (001 CanMessageProvider). CCanBus holds one, and the
    /// device classes, macros and 007 call these members through it.
    /// </summary>
    public interface ICanMessageProvider
    {
        CANMsg GetFahrwagenLicht(short licht);
        /// <summary>
        /// The speed parameter defaults to 100 when callers omit it.
        /// </summary>
        CANMsg GetFahrwagenFocusAbsolut(short value, short geschwindigkeit = 100);
        CANMsg GetFahrwagenSchärfeFilter();
        CANMsg GetLedStrom(short valueLed1, short valueLed2, short mode, short helligkeit);
        CANMsg GetHomeSweetHome(bool valueFahrwagen, bool valueKabeltrommel);
        CANMsg GetJoystockRohdatenMessage(short x, short y, short z);
        CANMsg GetFahrenMessage(short rechts, short links, short durchmesser);
        CANMsg GetFahrwagenZoom(short zoom, short zoomDigital);
        CANMsg GetResetMessage();
        CANMsg GetAbfrageGruppeTypVersion();
        CANMsg GetKameraSteuerModus(int x, int y, int z);
        CANMsg GetAusrichtenMessage();
        CANMsg GetKameraStopMessage();
        CANMsg GetCamFlexMotornullpositionAnfahren();
        CANMsg GetPositionAnfahrenMessage(short p0, short p1);
        CANMsg Get96VStromMessage(bool value);
        CANMsg GetStromGrundgerätMessage(bool value);
        /// <summary>
        /// The overload without an argument and the one taking a short differ only in that extra
        /// value.
        /// </summary>
        CANMsg GetShutdownMessage();
        CANMsg GetShutdownMessage(short zehntelSekunden);
        CANMsg GetJoystickPostitionChanged(double x, double y);
        CANMsg GetFocusChanged(short proz);
        /// <summary>
        /// OrtungFrequenz in FahrwagenRenvenoHD sends through this builder on every assignment.
        /// </summary>
        CANMsg GetOrtungssondeFahrwagen(short frequenz);
        /// <summary>
        /// Overloads: one takes an on/off flag, the other a frequency value.
        /// </summary>
        CANMsg GetOrtungssonde(bool an);
        CANMsg GetOrtungssonde(short frequenz);
        CANMsg GetLichtChanged(short value);
        CANMsg GetJoystickPositionChangedHaltebetrieb(double x, double y);
        CANMsg GetWeißabgleichMessage(bool isAuto);
        CANMsg GetKalibrierungMessage(short p);
        CANMsg GetFocusFahrwagenChanged(int value);
        CANMsg GetDeformationsmessung(bool aktiv);
        CANMsg GetFernlichtFahrwagenMessage(short wert);
        CANMsg GetFocusBildausschnitt(int x, int y);
        /// <summary>
        /// FahreHubarmAufSollWinkel sends this angle message before the diameter message built by
        /// the next member.
        /// </summary>
        CANMsg GetCamRoverHubeinheitWinkelSetzen(double winkel);
        CANMsg GetHubeinheitDurchmesser(double durchmesser);
        CANMsg GetZoomGeschwindigkeitMessage(short value);
        CANMsg GetLichtGeschwindigkeitMessage(short value);
        CANMsg GetLichtRelativMessage(short relativ);
        CANMsg GetCamRoverPositionAnfahrenKameraKopf(short drehWinkel, short schwenkWinkel, short aktPos);
        CANMsg GetCamFlexModusMessage(CamFlexModus modus, double par1);
        CANMsg GetLaserAnMessage();
        CANMsg GetLasermessungAbbruch();
        CANMsg GetZusatzBeleuchtung(double newLichtValProzent);
    }
}
