/*
 * SetHubarmRohrmitte takes a diameter in millimetres and returns a double.
 * FahreHubarmAufSollWinkel takes no arguments, so it can only use state already set on the
 * instance, such as HubWinkelSoll.
 */
namespace PeripherieBus.Contract
{
    public interface IFahrwagenHubarm
    {
        double SetHubarmRohrmitte(double rohrDurchmesserMM);
        void SetHubwinkelSchritt(double winkel);

        void FahreHubarmAufSollWinkel();
        double Durchmesser { get; set; }

        double HubWinkelSoll { get; set; }
    }
}
