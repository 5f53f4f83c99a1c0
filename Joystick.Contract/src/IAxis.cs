/*
 * Contract for an axis: a read-only Id plus a settable command.
 */
namespace Joystick.Contract
{
    public interface IAxis
    {
        int Id { get; }

        IInputCommand Command { get; set; }

    }
}
