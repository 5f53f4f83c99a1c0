/*
 * Declares builders that each return one CANMsg made from plain arguments for HD camera, Haspel,
 * laser and light settings. Nothing here transmits anything. A caller builds a message and then
 * passes it on, for instance to IPeripherie.SendToCan, which takes the same CANMsg type.
 */
namespace PeripherieBus.Contract
{
    public interface ICanMessageProviderHD
    {
        CANMsg GetEasyKameraAn(int kamera);
        /// <summary>
        /// Takes the speed as an int but each limit as a short, so the caller must narrow larger
        /// limits before calling. The three bool flags are separate arguments, and none of them is
        /// derived from another.
        /// </summary>
        CANMsg GetVorschubDigitalHaspel(int geschwindigkeit, bool isVorwärts, short maxGeschwindigkeitRecord, bool isRecord,
            short maxGeschwindigkeitVorwärts, short maxGeschwindigkeitRückwärts, bool isStufenlos);
        CANMsg GetVorschubSpreizerDigitalHaspel(short geschwindigkeit);
        CANMsg GetLaserAnMessage(short an);
        CANMsg GetFokusUndHelligkeit(short focus, short helligkeit);
        CANMsg GetCamFlexHD_Schwenken(short richtungswinkel, short knickwinkelHinten, short knickwinkelVorne, short bildShift);
        CANMsg GetCamFlexHD_Schwenken_Neu(short richtungsWinkel, short knickWinkelGesamt, short shiftRichtungWinkel, short bildShiftPixel);
        CANMsg GetK61HD_Kippen_Drehen(short kippWinkelZehntelGrad, short drehWinkelZehntelGrad, bool nurMechanisch, bool kameraDeaktivieren, bool resetInShift, bool reset);
        CANMsg GetK61HD_LaserkorrekturpunkteAbfragen();
        CANMsg SetK61HD_Laserkorrekturpunkte(short mm1, short mm2, float pixel1, float pixel2);
        /// <summary>
        /// Both trailing arguments are optional and default to null, so a call that gives only the
        /// rotation angle passes null for both. When the call goes through this interface, these
        /// defaults come from this declaration.
        /// </summary>
        CANMsg GetK61HD_BildRotation(short rotationsWinkelZehntelGrad, short? planVerdrehungZehntelGrad = null, bool? isInFallRohrModus = null);
        CANMsg K61HD_MotorRotationSetzen(short rotationGrad, short motorSteigungZehntelGrad);
        /// <summary>
        /// fernlichtModus is nullable but has no default, so every caller must pass either a value
        /// or null explicitly.
        /// </summary>
        CANMsg GetCameraFlashMode(short mode, short? fernlichtModus);
        CANMsg GetBelichtungsZeitLaserModus(short licht);
        CANMsg SendHelligkeitsHistrogrammInfos(short posX, short posY, short zoomFaktorHD, short kameraModus);
        CANMsg GetK60HDSChwenkOffsetSpeichern();
        CANMsg GetFokusKalibrieren(short minValue, short defaultValue, short maxValue, short helligkeit);
        CANMsg SetKameraAuflösung(short id);
        CANMsg GetKalibrierungswerteFokusLicht();
        CANMsg GetSetzeFokusAbsolut(short focusAbsolut);
        /// <summary>
        /// Takes int coordinates, unlike the short arguments used by most other builders here.
        /// </summary>
        CANMsg GetAutoFokusHDKamera(int x, int y);
        /// <summary>
        /// Takes doubles, the only builder here with floating-point double arguments.
        /// </summary>
        CANMsg GetBildshiftOffsetKalibrieren(double x, double y);
        CANMsg GetCamFlexHDNeigungKalibrieren();
        CANMsg GetTypDigitalHaspelSetzen(byte letztesByteIPAdresse);
        CANMsg GetDigitalHaspelStromMessage(bool stromAn);
        CANMsg GetResetMessageCamFlexHD();
        CANMsg GetEntlastenMessageCamFlexHD(bool entlasten);
        CANMsg SendDrehWinkelFallRohr(short drehWinkel);
        CANMsg GetLaserModeOn();
        CANMsg GetLaserModeOff();
        CANMsg GetPushBuddyGeschwindigkeit(int geschwindigkeit, byte spreizerRichtung, bool radioAktiv);
        CANMsg GetBelichtungszeit(short? ms);
        CANMsg GetLichtSteuerung(short modus, short belichtungszeit, short ledFern, short ledNah);
        CANMsg GetRohrsohleMitte(bool rohrsohleMitteAutomatik, short rohrsohleMitteFenster, short rohrsohleMitteGeschwindigkeitFaktor);
    }
}
