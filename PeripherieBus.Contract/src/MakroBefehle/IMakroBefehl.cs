namespace PeripherieBus.Contract.MakroBefehle
{
    /// <summary>
    /// Ein Schritt der Makro-Warteschlange von CCanBus: AddMakro bindet ihn mit SetPeripherie an den Bus,
    /// VerarbeiteMakro ruft SendeCanBefehle, und solange Wait true ist, zählt UpdateMakro WaitCount hoch.
    /// </summary>
    public interface IMakroBefehl
    {
        bool IsAbbruch { get; set; }

        bool IsCameraMoveMakro { get; }

        bool IsRoverMoveMakro { get; }

        bool Wait { get; }

        int WaitCount { get; set; }

        void SendeCanBefehle();

        void SetPeripherie(IPeripherie peripherie, ICanMessageProvider canMessageProvider, ICanMessageProviderHD canMessageProviderHD);
    }
}
