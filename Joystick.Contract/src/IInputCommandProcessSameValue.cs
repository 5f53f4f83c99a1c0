namespace Joystick.Contract
{
    /// <summary>
    /// Kennzeichnet einen Command, der auch dann ausgeführt wird, wenn sich der Achsenwert seit dem
    /// letzten Report nicht geändert hat (z.B. Licht, Fokus, Zoom: Wert hält die Bewegung an).
    /// </summary>
    public interface IInputCommandProcessSameValue
    {
    }
}
