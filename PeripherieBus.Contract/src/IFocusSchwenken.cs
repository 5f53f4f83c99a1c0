/*
 * Holds a read-write int FocusSchwenken. IKameraVektorMakro and IKameraRaumkoordinatenVector
 * declare int members with the same name.
 */
namespace PeripherieBus.Contract
{
    public interface IFocusSchwenken
    {
        int FocusSchwenken { get; set; }
    }
}
