/*
 * Declares a single int LichtAusrichten, matching the int members of IKameraVektorMakro and
 * IKameraRaumkoordinatenVector.
 */
namespace PeripherieBus.Contract
{
    public interface ILichtAusrichten
    {
        int LichtAusrichten { get; set; }
    }
}
