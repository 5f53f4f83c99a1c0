/*
 * Declares one parameterless MakroMuffeAbfahren call that returns nothing to the caller.
 */
namespace PeripherieBus.Contract
{
    public interface IMakroMuffeAbfahren
    {
        void MakroMuffeAbfahren();
    }
}
