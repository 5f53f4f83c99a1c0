/*
 * Exposes Kamera as a plain object, getter-only Show flags, settable switching flags and two
 * DelegateCommand commands. Because Kamera is typed object, users must cast it before calling
 * anything on it.
 */
using Utilities.Command;

namespace PeripherieBus.Contract
{
    public interface IPeripherieFremdhersteller
    {
        object Kamera { get; }
        bool ShowHilfeButton { get; }
        bool ShowSteigung { get; }
        bool ShowSchwenkwinkel { get; }
        bool ShowDrehwinkel { get; }
        bool IsVideoHauptkameraAktiv { get; set; }
        bool UseSatellitenKameraStationierung { get; set; }
        bool CanSwitchVideo { get; set; }
        bool CanSwitchStationierung { get; set; }
        bool ShowStationierung { get; }
        bool ShowStationierungGesamt { get; }

        DelegateCommand DcHilfeseiteAufrufen { get; }
        DelegateCommand DcSimulateStationierungChanged { get; }
    }
}
