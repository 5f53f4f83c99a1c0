using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Akkuzustand des Grundgeräts. CCanBus füllt ihn aus den Meldungen 790 (Spannung mV, Strom,
    /// Kapazität), 795 (maximale Kapazität) und 800 (Warnung/Fehler), die Joysticks über
    /// SetAkkuValuesChanged. Jede Änderung geht als AkkuChanged an den HardwareManager.
    /// </summary>
    public class AkkuRenveno
    {
        public event Action<int, int, int, int, int, int> AkkuChanged;

        public event Action<int> AkkuMaxCapazitätChanged;

        public event Action AkkuShowWarnung;

        public event Action AkkuShowError;

        public int Spannung { get; private set; }

        public int Strom { get; private set; }

        public int KapazitätGesamt { get; private set; }

        public int KapazitätRest { get; private set; }

        public int Füllstand { get; private set; }

        public int Status { get; private set; }

        public int MaxKapazität { get; private set; }

        public void SetAkkuChanged(int spannung, int strom, int kapazitätGesamt, int kapazitätRest, int füllstand, int status)
        {
            Spannung = spannung;
            Strom = strom;
            KapazitätGesamt = kapazitätGesamt;
            KapazitätRest = kapazitätRest;
            Füllstand = füllstand;
            Status = status;

            AkkuChanged?.Invoke(spannung, strom, kapazitätGesamt, kapazitätRest, füllstand, status);
        }

        public void SetMaxAkkuCapazität(int maxKapazität)
        {
            MaxKapazität = maxKapazität;
            AkkuMaxCapazitätChanged?.Invoke(maxKapazität);
        }

        public void SetAkkuShowWarnung()
        {
            AkkuShowWarnung?.Invoke();
        }

        public void SetAkkuShowError()
        {
            AkkuShowError?.Invoke();
        }
    }
}
