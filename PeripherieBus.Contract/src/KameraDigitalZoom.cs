/*
 * Animates the zoom and image offsets of a KameraRenvenoHD in ten linear steps on a pool thread
 * and publishes every step. A new call cancels the running animation through the shared
 * CancellationTokenSource and installs its own under the lock. Only the animation that is still
 * current clears the busy flag, and only a run that reaches its last step raises ZoomFinished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Digitaler Zoom einer HD-Kamera: das Bild wird im Video ausgeschnitten (021), die Kamera selbst
    /// zoomt nicht. StarteZoomAnimation fährt Zoom und Bildversatz in Schritten von 40 ms über
    /// 400 ms auf die Zielwerte und meldet danach ZoomFinished.
    /// </summary>
    public class KameraDigitalZoom
    {
        private const int SCHRITTE = 10;
        /// <summary>
        /// The sleep comes only between steps, so the final step is published without a trailing
        /// pause.
        /// </summary>
        private const int SCHRITT_MS = 40;

        private readonly KameraRenvenoHD _kamera;
        private readonly object _lock = new object();
        private CancellationTokenSource _animation;
        /// <summary>
        /// Volatile because the pool thread writes it while callers read IsZoomFertig; true means
        /// no animation is running.
        /// </summary>
        private volatile bool _isZoomFertig = true;

        public KameraDigitalZoom(KameraRenvenoHD kamera)
        {
            _kamera = kamera;
        }

        public event Action ZoomFinished;

        public float Zoom => _kamera.Zoom;

        public bool IsZoomFertig => _isZoomFertig;

        public void StarteZoomAnimation(float zoom, float offsetX = 0, float offsetY = 0)
        {
            CancellationTokenSource cts;
            // Cancelling the old token and installing the new one under the same lock keeps a
            // finishing older task from treating itself as current.
            lock (_lock)
            {
                _animation?.Cancel();
                cts = _animation = new CancellationTokenSource();
                _isZoomFertig = false;
            }

            // Start values are read on the calling thread, so after a cancelled run the new
            // animation continues from wherever the old one stopped.
            float startZoom = _kamera.Zoom;
            float startX = _kamera.OffsetX;
            float startY = _kamera.OffsetY;

            Task.Run(() =>
            {
                bool fertig = false;
                for (int i = 1; i <= SCHRITTE && !cts.IsCancellationRequested; i++)
                {
                    // Linear interpolation, for example i = 3 gives 0.3, so a zoom from 1 to 2 is
                    // set to 1.3 at that step.
                    float anteil = (float)i / SCHRITTE;
                    _kamera.Zoom = startZoom + (zoom - startZoom) * anteil;
                    _kamera.OffsetX = startX + (offsetX - startX) * anteil;
                    _kamera.OffsetY = startY + (offsetY - startY) * anteil;
                    _kamera.PublishZoomChanged();
                    // Only the tenth step sets this to true, so a cancelled run never raises
                    // ZoomFinished.
                    fertig = i == SCHRITTE;
                    if (!fertig)
                    {
                        Thread.Sleep(SCHRITT_MS);
                    }
                }

                lock (_lock)
                {
                    // A superseded run must not set the flag, because its successor is still
                    // animating.
                    if (_animation == cts)
                    {
                        _isZoomFertig = true;
                    }
                }

                if (fertig)
                {
                    // The event is raised on the pool thread and outside the lock.
                    ZoomFinished?.Invoke();
                }
            });
        }

        public void StopZoomAnimation()
        {
            lock (_lock)
            {
                _animation?.Cancel();
                // The flag is set at once; the task stops before its next step.
                _isZoomFertig = true;
            }
        }
    }
}
