/*
 * Runs the circle laser measurement on a background thread. The thread switches the laser on,
 * steps the rotation from 0 to 360 degrees at a fixed tilt, and raises FindeLaserpunkt at each
 * step. The volatile flag is checked on every step and can be cleared by Abbruch,
 * OnLasermessungFertig or Dispose. A single measurement raises FindeLaserpunkt once at the current
 * rotation and starts no thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// K70 HD: Schwenkkopf-HD-Kamera mit Laserring für die Kreismessung (HDLasermessungKreisViewModel).
    /// Die Zuordnung Pixel ↔ Entfernung des Rings meldet die Kamera auf 0x787 als Liste (1927,
    /// PixelEntfernungs). Die Lasermessung schaltet den Laser ein (0x509), dreht den Kopf einmal im
    /// Kreis und meldet danach LasermessungFertig.
    /// </summary>
    public class KameraRenvenoK70HD : KameraRenvenoSchwenkkopfHD, IKameraLasermessung
    {
        /// <summary>
        /// From 0 to 360 inclusive this gives 73 positions; at 100 ms each, a full circle takes
        /// about 7.3 seconds.
        /// </summary>
        private const double KREIS_SCHRITT_GRAD = 5;
        private const int KREIS_SCHRITT_MS = 100;

        private List<PixelEntfernung> _pixelEntfernungs = new List<PixelEntfernung>();
        /// <summary>
        /// Volatile because UI calls write it while the circle thread reads it.
        /// </summary>
        private volatile bool _isLasermessungAktiv;
        private Thread _kreisThread;

        public KameraRenvenoK70HD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie, ipAdresse)
        {
            IsZoomErlaubt = true;
        }

        public event Action LasermessungFertig;

        public event Action<double> FindeLaserpunkt;

        public List<PixelEntfernung> PixelEntfernungs
        {
            get { return _pixelEntfernungs; }
            set
            {
                // Null is replaced by an empty list, so the property never returns null.
                _pixelEntfernungs = value ?? new List<PixelEntfernung>();
                OnPropertyChanged(nameof(PixelEntfernungs));
            }
        }

        /// <summary>
        /// This camera always reports 0 here.
        /// </summary>
        public float AbstandLaserInMM => 0f;

        public bool IsLasermessungAktiv => _isLasermessungAktiv;

        public void LasermessungStart()
        {
            // A second start while a measurement is running is ignored.
            if (_isLasermessungAktiv)
            {
                return;
            }

            _isLasermessungAktiv = true;
            SetLaser(true);
            // The tilt is captured once, so the whole circle uses the tilt from the start.
            var kipp = IstKippWinkelGrad;
            _kreisThread = new Thread(() => Kreis(kipp)) { IsBackground = true };
            _kreisThread.Start();
        }

        public void LasermessungSingleStart()
        {
            // There is no guard and no thread; the flag stays true until Abbruch or
            // OnLasermessungFertig.
            _isLasermessungAktiv = true;
            SetLaser(true);
            FindeLaserpunkt?.Invoke(IstDrehWinkelGrad);
        }

        public void LasermessungAbbruch()
        {
            _isLasermessungAktiv = false;
            // The circle loop stops at its next check and then skips OnLasermessungFertig, so no
            // LasermessungFertig event follows.
            SetLaser(false);
        }

        public void LasermessungTest(bool result)
        {
            // A failed test result is ignored here.
            if (result)
            {
                OnLasermessungFertig();
            }
        }

        public void SetLaser(bool val)
        {
            var msg = _canMessageProviderHD.GetLaserAnMessage(val ? (short)1 : (short)0);
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);
        }

        public void OnLasermessungFertig()
        {
            // The laser is switched off only if the measurement is still active, but the event is
            // raised in every case.
            if (_isLasermessungAktiv)
            {
                _isLasermessungAktiv = false;
                SetLaser(false);
            }

            LasermessungFertig?.Invoke();
        }

        private void Kreis(double kippWinkelGrad)
        {
            for (double dreh = 0; dreh <= 360 && _isLasermessungAktiv; dreh += KREIS_SCHRITT_GRAD)
            {
                SendeKopfPosition(kippWinkelGrad, dreh, true, false);
                FindeLaserpunkt?.Invoke(dreh);
                Thread.Sleep(KREIS_SCHRITT_MS);
            }

            // Completion is reported only if the run was not aborted during the loop.
            if (_isLasermessungAktiv)
            {
                OnLasermessungFertig();
            }
        }

        public override void Dispose()
        {
            // Clearing the flag ends the circle loop before the base class disposes.
            _isLasermessungAktiv = false;
            base.Dispose();
        }
    }
}
