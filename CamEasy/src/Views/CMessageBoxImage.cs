namespace CamEasy.Views
{
    public enum CMessageBoxImage
        {
            None = 0,
            Error = 0x10, // 0x00000010
            Hand = 0x100, // 0x00000100
            Question = 0x20, // 0x00000020
            Exclamation = 0x30, // 0x00000030
            Warning = 0x400, // 0x00000400
            Asterisk = 0x40, // 0x00000040
            Information = 0x800, // 0x00000800
            Success = 0x80, // 0x00000080
            Stop = 0x200, // 0x00000200
        }
}
