/*
 * Takes joystick positions as ints and button changes by number, unlike the sbyte values of
 * IKameraMove.
 */
namespace PeripherieBus.Contract
{
    public interface IProcessInputCommand
    {
        void SetMove(int joystickNr, int x, int y);
        void ButtonStateChanged(int buttonNr, bool pressed);
    }
}
