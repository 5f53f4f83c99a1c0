/*
 * Runs the circle as one macro step. SendeCanBefehle picks the tilt and starts a background
 * thread, and the queue keeps waiting on this step through Wait until the thread clears _isWait or
 * IsAbbruch is set. The thread sends one position message per step and keeps the steps 50 ms apart
 * while polling for an abort.
 */
using PeripherieBus.Contract.ASCII_Commands;
using System;
using System.Threading;

namespace PeripherieBus.Contract.MakroBefehle
{
    /// <summary>
    /// Muffe abfahren mit dem Schwenkkopf (K70, K60): der Kopf schwenkt zur Rohrwand und dreht einmal
    /// ganz herum, in Schritten von <c>geschwindigkeit</c> Zehntelgrad alle 50 ms. Wartet, bis der Kreis
    /// durchlaufen oder das Makro abgebrochen ist.
    /// </summary>
    public class KameraK70VertikalerKreis : IMakroBefehl, IMakroBefehl_Digital
    {
        private const int SCHRITT_MS = 50;

        private readonly double _geschwindigkeitZehntelGrad;
        private readonly KameraRenvenoK70 _kamera;
        private IPeripherie _peripherie;
        private ICanMessageProvider _canMessageProvider;
        /// <summary>
        /// Both flags are shared between the queue and the circle thread.
        /// </summary>
        private volatile bool _isWait = true;
        private volatile bool _isAbbruch;

        public KameraK70VertikalerKreis(double geschwindigkeitZehntelGrad, KameraRenvenoK70 kamera)
        {
            // A non-positive speed is raised to 1 tenth of a degree, so the loop always advances.
            _geschwindigkeitZehntelGrad = geschwindigkeitZehntelGrad > 0 ? geschwindigkeitZehntelGrad : 1;
            _kamera = kamera;
        }

        public IP_Devices IPAdresse { get; set; }

        public bool IsAbbruch
        {
            get { return _isAbbruch; }
            set { _isAbbruch = value; }
        }

        public bool IsCameraMoveMakro => true;

        public bool IsRoverMoveMakro => false;

        /// <summary>
        /// An abort ends the wait at once, even before the thread has noticed it.
        /// </summary>
        public bool Wait => _isWait && !_isAbbruch;

        public int WaitCount { get; set; }

        public void SetPeripherie(IPeripherie peripherie, ICanMessageProvider canMessageProvider, ICanMessageProviderHD canMessageProviderHD)
        {
            _peripherie = peripherie;
            // The HD provider is not kept; position messages come from the standard provider.
            _canMessageProvider = canMessageProvider;
        }

        public void SendeCanBefehle()
        {
            if (_peripherie == null || _canMessageProvider == null)
            {
                // Without a bus the step completes immediately instead of blocking the queue.
                _isWait = false;
                return;
            }

            double schwenkWinkel = 90;
            // The tilt is 90° unless the camera allows less. A null camera or a non-positive
            // maximum keeps 90°, which is passed on as 900 tenths.
            if (_kamera != null && _kamera.MaxSchwenkWinkel > 0)
            {
                schwenkWinkel = Math.Min(schwenkWinkel, _kamera.MaxSchwenkWinkel);
            }

            // On a background thread, so SendeCanBefehle returns right away.
            var thread = new Thread(() => Kreis(schwenkWinkel * 10)) { IsBackground = true };
            thread.Start();
        }

        private void Kreis(double schwenkZehntelGrad)
        {
            try
            {
                // Runs from 0 to 3600 tenths inclusive: a speed of 10 gives 361 positions, about
                // 18 s. The cast to short drops any fraction.
                for (double dreh = 0; dreh <= 3600 && !_isAbbruch; dreh += _geschwindigkeitZehntelGrad)
                {
                    _peripherie.SendToCan(_canMessageProvider.GetPositionAnfahrenMessage((short)dreh, (short)schwenkZehntelGrad));
                    var start = DateTime.Now;
                    // Waiting in 1 ms sleeps lets an abort end the step within about a
                    // millisecond.
                    while (!_isAbbruch && (DateTime.Now - start).TotalMilliseconds < SCHRITT_MS)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            finally
            {
                // Cleared in finally, so the queue stops waiting even if sending throws.
                _isWait = false;
            }
        }
    }
}
