/*
 * Declares one parameterless Ausrichten call. IKameraSchwenkPos inherits this interface, so every
 * IKameraSchwenkPos implementation must provide the call.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraAusrichten
    {
        void Ausrichten();
    }
}
