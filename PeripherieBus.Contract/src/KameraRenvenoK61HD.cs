using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// K61 HD: Schwenkkopf-HD-Kamera mit Laser-Abstandsmessung (LasermessungHelper). Der Lasermodus
    /// wird mit 0x50E ein- und 0x50F ausgeschaltet; die Kamera liefert dann abwechselnd Bilder mit
    /// und ohne Laser. Aus dem Abstand der beiden Laserpunkte im Bild (Pixel) wird der
    /// Rohrdurchmesser über die zwei Korrekturpunkte (mm, Pixel) der Kamera berechnet, die sie auf
    /// 0x788 mit 1928 meldet und mit 0x57F gespeichert bekommt. Modell: Pixel = a + b / mm.
    /// </summary>
    public class KameraRenvenoK61HD : KameraRenvenoSchwenkkopfHD, IKameraHDLasermessung
    {
        private readonly object _lock = new object();
        private double? _mm1;
        private double? _mm2;
        private double? _pixel1;
        private double? _pixel2;

        public KameraRenvenoK61HD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie, ipAdresse)
        {
            IsZoomErlaubt = true;
        }

        public event Action LasermessungKorrekturWerteChanged;

        public bool IsLaserModeAktiv { get; private set; }

        public bool HasLasermessungKorrekturWerte
        {
            get
            {
                lock (_lock)
                {
                    return _mm1.HasValue && _mm2.HasValue && _pixel1.HasValue && _pixel2.HasValue
                           && _mm1.Value > 0 && _mm2.Value > 0 && _mm1.Value != _mm2.Value;
                }
            }
        }

        /// <summary>
        /// Antwort 1928 der Kamera: die gespeicherten Korrekturpunkte (mm1 ↔ pixel1, mm2 ↔ pixel2).
        /// </summary>
        public void SetzeLasermessungKorrekturWerte(short mm1, short mm2, double pixel1, double pixel2)
        {
            lock (_lock)
            {
                _mm1 = mm1;
                _mm2 = mm2;
                _pixel1 = pixel1;
                _pixel2 = pixel2;
            }

            LasermessungKorrekturWerteChanged?.Invoke();
        }

        public void StartLaserMode()
        {
            IsLaserModeAktiv = true;
            if (!HasLasermessungKorrekturWerte)
            {
                SendeAnKamera(_canMessageProviderHD.GetK61HD_LaserkorrekturpunkteAbfragen());
            }

            SendeAnKamera(_canMessageProviderHD.GetLaserModeOn());
        }

        public void StopLaserMode()
        {
            IsLaserModeAktiv = false;
            SendeAnKamera(_canMessageProviderHD.GetLaserModeOff());
        }

        /// <summary>
        /// Rohrdurchmesser in mm zum Laserpunktabstand in Pixel; -1, solange die Kamera keine
        /// Korrekturpunkte gemeldet hat oder der Abstand außerhalb des Modells liegt.
        /// </summary>
        public double CalculateRohrdurchmesser(double abstandPixel, bool mitZentrierWagen, bool mitNeuemZentrierWagen)
        {
            if (!GetModell(out double a, out double b))
            {
                return -1;
            }

            var nenner = abstandPixel - a;
            if (Math.Abs(nenner) < 1e-9)
            {
                return -1;
            }

            var mm = b / nenner;
            return mm > 0 ? mm : -1;
        }

        /// <summary>
        /// Pixelabstand, den ein Rohr mit <paramref name="mm"/> Durchmesser nach dem Modell hat.
        /// </summary>
        public double GetVorgabePixelFromMm(double mm)
        {
            if (mm <= 0 || !GetModell(out double a, out double b))
            {
                return -1;
            }

            return a + b / mm;
        }

        /// <summary>
        /// Speichert zwei gemessene Korrekturpunkte in der Kamera (0x57F) und fragt sie zur
        /// Bestätigung wieder ab (0x788, Antwort 1928).
        /// </summary>
        public void WriteLasermessungKorrekturenToCamera(double mm1, double mm2, double pixel1, double pixel2)
        {
            SendeAnKamera(_canMessageProviderHD.SetK61HD_Laserkorrekturpunkte((short)Math.Round(mm1), (short)Math.Round(mm2), (float)pixel1, (float)pixel2));
            SendeAnKamera(_canMessageProviderHD.GetK61HD_LaserkorrekturpunkteAbfragen());
        }

        private bool GetModell(out double a, out double b)
        {
            a = 0;
            b = 0;
            if (!HasLasermessungKorrekturWerte)
            {
                return false;
            }

            double mm1, mm2, px1, px2;
            lock (_lock)
            {
                mm1 = _mm1.Value;
                mm2 = _mm2.Value;
                px1 = _pixel1.Value;
                px2 = _pixel2.Value;
            }

            b = (px1 - px2) / (1 / mm1 - 1 / mm2);
            a = px1 - b / mm1;
            return true;
        }

        private void SendeAnKamera(CANMsg msg)
        {
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);
        }
    }
}
