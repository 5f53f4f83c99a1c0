/*
 * Combines movement, Neigung and Kreisel measurement contracts with CamFlex mode flags, a diameter
 * setter, calibration, a mode switch and Kreisel start and stop calls.
 * INeigungsmessungEinAchsigerDrehratenSensorAnpeilen already extends INeigungsmessungAnpeilen and
 * IEinAchsigerDrehratenSensorAnpeilen. Naming those two again therefore adds no members, and an
 * implementing class provides each inherited member once.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraCamFlex : IKameraMove, INeigungsmessungEinAchsigerDrehratenSensorAnpeilen, INeigungsmessungAnpeilen,IEinAchsigerDrehratenSensorAnpeilen, IAbbiegbar
    {
        bool IsNormal { get; set; }
        bool IsHaltebetrieb { get; set; }
        bool IsHaltebetriebZ { get; set;}
        bool IsKreiselmessung { get; set; }
        double VorGefälle { get; set; }

        CamFlexModus AktCamFlexModus { get; }

        double BlickWinkel { get; set; }
        void SetDurchmesser(double aktDurchmesser);
        void SetCamFlexMotornullpositionAnfahrenAusführen();
        void KreiselVermessungStart();
        void KreiselVermessungStop();
        void ChangeModus();
        void SetKalibrierung(short obj);
    }
}
