/*
 * Extends IStationierung with a read-only HasSatKamera, a settable IsFahrwagenAktiv, and
 * ChangeStationierung, which takes a flag and a value.
 */
namespace PeripherieBus.Contract
{
    public interface IStationierungSatsystem: IStationierung
    {
        bool HasSatKamera { get; }

        bool IsFahrwagenAktiv { get; set; }

        void ChangeStationierung(bool useFW, decimal stationierung);
    }
}
