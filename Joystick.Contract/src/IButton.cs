/*
 * Contract for a button: a read-only Id with settable press and release commands.
 */
namespace Joystick.Contract
{
    public interface IButton
    {
        int Id { get; }

        IInputCommand Down { get; set; }

        IInputCommand Up { get; set; }

    }
}
