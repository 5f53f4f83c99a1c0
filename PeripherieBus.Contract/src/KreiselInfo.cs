namespace PeripherieBus.Contract
{
    /// <summary>
    /// Kalibrierwerte des Kreiselsensors aus Meldung 1424: zwei Rohwerte und die Temperatur, bei der
    /// kalibriert wurde (°C).
    /// </summary>
    public class KreiselInfo
    {
        public KreiselInfo(short wert1, short wert2, double temp)
        {
            Wert1 = wert1;
            Wert2 = wert2;
            Temp = temp;
        }

        public short Wert1 { get; }

        public short Wert2 { get; }

        public double Temp { get; }
    }
}
