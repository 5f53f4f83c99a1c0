/*
 * Stores eight double values: Licht, Focus, DrehWinkel and SchwenkWinkel, each once for Ausrichten
 * and once for Schwenken. IKameraVektorMakro declares int members with the same Licht and Focus
 * names. One class implementing both interfaces therefore needs an explicit implementation on one
 * side.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraDrehSchwenkMakro
    {
        double LichtAusrichten { get; set; }
        double LichtSchwenken { get; set; }
        double FocusAusrichten { get; set; }
        double FocusSchwenken { get; set; }
        double DrehWinkelAusrichten { get; set; }
        double SchwenkWinkelAusrichten { get; set; }
        double DrehWinkelSchwenken { get; set; }
        double SchwenkWinkelSchwenken { get; set; }
    }
}
