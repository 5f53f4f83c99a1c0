/*
 * Returns a new fixed CAN message on each call, with ID 0x50C, LEN 2 and P0 set to 1.
 */
namespace PeripherieBus.Contract
{
    public static class CanSendMsg
    {
        public static CANMsg SchwenkkopfAusrichten()
        {
            return new CANMsg(8) { ID = 0x50C, LEN = 2, P0 = 1 };
        }
    }
}
