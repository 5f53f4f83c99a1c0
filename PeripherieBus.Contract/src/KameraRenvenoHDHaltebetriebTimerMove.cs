/*
 * Combines joystick deflection with a held image position and drives the camera's exponential move
 * from both on a 40 ms timer. On each tick the code adds LastX/LastY to the held values and clamps
 * them. It then recomputes the digital-zoom pixel offsets rotated by the current image rotation
 * and calls SetMoveExpo when something changed. Reset and the tick share one lock, stop the timer
 * and restart it only if not disposed, and BildRotationChanged events mark the offsets for
 * resending. The constructor subscribes and starts the timer, so Dispose is needed to stop both.
 */
using EventAggregator;
using EventAggregator.Events.Hardware;
using PeripherieBus.Contract.Hardware.Kamera.HD;
using System;
using System.Timers;
using System.Windows;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Diese Klasse wird benutzt um den Joystick Input des PCD mit dem Haltebetrieb zu kombinieren
    /// </summary>
    public class KameraRenvenoHDHaltebetriebTimerMove : IDisposable, ISubscriber<BildRotationChanged>
    {
        /// <summary>
        /// Pixel size used for the zoom offsets; the crop margin per side is (720 - 720/zoom)/2.
        /// </summary>
        const float MAX_WIDTH_HEIGHT = 720;

        IKameraMoveExponential _ikameraMove;
        /// <summary>
        /// Set only for the three camera types the constructor checks and null otherwise; in that
        /// case the offsets use a factor of 1 and no animation is stopped.
        /// </summary>
        KameraDigitalZoom _kameraDigitalZoom;

        Timer _timerHaltebetriebMove;
        /// <summary>
        /// Held position in internal units, which are the public value times _relValue, clamped to
        /// ±_maxHaltebetrieb.
        /// </summary>
        double _haltebetriebX;
        double _haltebetriebY;
        /// <summary>
        /// Latest joystick deflection, added raw to the held position on every tick.
        /// </summary>
        double _lastX;
        double _lastY;
        /// <summary>
        /// Last image rotation accepted by OnEventHandler, in degrees.
        /// </summary>
        float _rotationInGrad;
        /// <summary>
        /// Set when zoom or rotation changes, so the next tick resends even without joystick
        /// movement.
        /// </summary>
        bool _offsetChanged;
        /// <summary>
        /// Null at start, so when a digital zoom is present the first tick sees a change and sends
        /// once.
        /// </summary>
        float? _lastDigitalZoom;
        readonly object _haltebetriebLock = new object();

        // Skalierung derHaltebetriebswerte entspricht der
        // Joystick Auflösung
        readonly double _relValue = 100;
        readonly double _minHaltebetrieb = -1000;
        readonly double _maxHaltebetrieb = 1000;

        public KameraRenvenoHDHaltebetriebTimerMove(IKameraMoveExponential ikameraMove, int relValue = 10)
        {
            _ikameraMove = ikameraMove;

            _relValue = relValue;
            // With the default relValue of 10 the internal limit is ±1000, which is ±100 in public
            // units.
            _minHaltebetrieb = 100 * _relValue * -1;
            _maxHaltebetrieb = 100 * _relValue;

            // K50, K60 and CamFlex cameras must supply a digital zoom object or construction
            // throws; any other move target runs without one.
            var k50 = _ikameraMove as KameraRenvenoK50HD;
            if (k50 != null)
            {
                _kameraDigitalZoom = k50.KameraDigitalZoom;
                if (_kameraDigitalZoom == null)
                    throw new InvalidOperationException("KameraDigitalZoom is null");
            }
            else
            {
                var k60 = _ikameraMove as KameraRenvenoK60HD;
                if (k60 != null)
                {
                    _kameraDigitalZoom = k60.KameraDigitalZoom;
                    if (_kameraDigitalZoom == null)
                        throw new InvalidOperationException("KameraDigitalZoom is null");
                }
                else
                {
                    var camflex = _ikameraMove as KameraRenvenoCamFlexHD;
                    if (camflex != null)
                    {
                        _kameraDigitalZoom = camflex.KameraDigitalZoom;
                        if (_kameraDigitalZoom == null)
                            throw new InvalidOperationException("KameraDigitalZoom is null");
                    }
                }
            }

            // A 40 ms interval gives 25 ticks per second.
            _timerHaltebetriebMove = new Timer(40);
            _timerHaltebetriebMove.Elapsed += _timerHaltebetriebMove_Elapsed;

            EventAggregator.EventAggregator.Instance.Subscribe(this);

            _timerHaltebetriebMove.Start();
        }

        public double LastX
        {
            get
            {
                return _lastX;
            }
            // Any change of the joystick value stops a running zoom animation.
            set
            {
                if (_lastX != value)
                {
                    _lastX = value;
                    StoppeAnimationen();
                }
            }
        }

        public double LastY
        {
            get
            {
                return _lastY;
            }
            set
            {
                if (_lastY != value)
                {
                    _lastY = value;
                    StoppeAnimationen();
                }
            }
        }

        public float OffsetX { get; internal set; }

        public float OffsetY { get; internal set; }

        /// <summary>
        /// Enabled is briefly false while a tick runs, because the tick stops the timer until it
        /// finishes.
        /// </summary>
        public bool IsActive { get { return _timerHaltebetriebMove.Enabled; } }

        public bool IsCamFlexHalteModus { get; set; }

        /// <summary>
        /// Gibt die akktuell aktive x-Verschiebung im Haltebetrieb zurück
        /// </summary>
        public double AktHalteBetriebX
        {
            // Public units are the internal value divided by _relValue; a NaN assignment is
            // ignored and keeps the old value.
            get { return _haltebetriebX / _relValue; }
            set
            {
                if (!double.IsNaN(value))
                    _haltebetriebX = value * _relValue;
            }
        }

        /// <summary>
        /// Gibt die akktuell aktive y-Verschiebung im Haltebetrieb zurück
        /// </summary>
        public double AktHalteBetriebY
        {
            get { return _haltebetriebY / _relValue; }
            set
            {
                if (!double.IsNaN(value))
                    _haltebetriebY = value * _relValue;
            }
        }

        public Timer TimerHaltebetriebMove
        {
            get { return _timerHaltebetriebMove; }
        }

        /// <summary>
        /// Zurücksetzen der X-, Y-Verschiebung auf den gesetzten Wert
        /// </summary>
        /// <param name="x">Gesetzter X-Wert auf den zurückzusetzen ist</param>
        /// <param name="y">Gesetzter Y-Wert auf den zurückzusetzen ist</param>
        public void Reset(double x, double y, bool clearJoystickValues = true)
        {
            // The lock covers the whole try statement, so a running tick finishes before Reset
            // stops the timer and the finally block restarts it.
            lock (_haltebetriebLock)
            try
            {
                _timerHaltebetriebMove.Stop();

                // The hold values are read before being overwritten, so the SetMoveExpo call still
                // receives the old position.
                var lastx = AktHalteBetriebX;
                var lasty = AktHalteBetriebY;
                if (clearJoystickValues)
                {
                    // The backing fields are cleared directly, bypassing the LastX/LastY setters,
                    // so no zoom animation is stopped.
                    _lastX = _lastY = 0;
                }
                OffsetX = OffsetY = 0;
                // Passes the joystick values first and the previous hold values second.
                _ikameraMove?.SetMoveExpo(LastX, LastY, lastx, lasty);

                AktHalteBetriebX = x;
                AktHalteBetriebY = y;
            }
            finally
            {
                // Restarted only while not disposed, so a Reset overlapping Dispose does not start
                // the timer again.
                if (!_disposed)
                    _timerHaltebetriebMove.Start();
            }
        }

        /// <summary>
        /// Zoom Animation anhalten da ConstantMove erkannt wurde
        /// </summary>
        void StoppeAnimationen()
        {
            // Acts only while a zoom animation is still running: the animation is stopped, a K50
            // or K60 in normal mode or a CamFlex in hold mode falls back to StandardZoom, and the
            // image shift timer is stopped.
            if (_kameraDigitalZoom != null && !_kameraDigitalZoom.IsZoomFertig)
            {
                _kameraDigitalZoom.StopZoomAnimation();
                var k50 = _ikameraMove as KameraRenvenoK50HD;
                if (k50 != null)
                {
                    if (k50.IsNormal)
                        k50.Zoom = k50.StandardZoom;
                    k50.StoppeBildShiftTimer();
                }
                else
                {
                    var k60 = _ikameraMove as KameraRenvenoK60HD;
                    if (k60 != null)
                    {
                        if (k60.IsNormal)
                            k60.Zoom = k60.StandardZoom;
                        k60.StoppeBildShiftTimer();
                    }
                    else
                    {
                        var camflex = _ikameraMove as KameraRenvenoCamFlexHD;
                        if (camflex != null)
                        {
                            if (camflex.IsHaltebetrieb)
                                camflex.Zoom = camflex.StandardZoom;
                            camflex.StoppeBildShiftTimer();
                        }
                    }
                }
            }
        }

        private bool _forceHalteBetriebValuesChanged = false;
        public bool ForceHalteBetriebValuesChanged { get { return _forceHalteBetriebValuesChanged; } set { _forceHalteBetriebValuesChanged = value; } }

        void _timerHaltebetriebMove_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer at the start and restarting it at the end keeps ticks from
            // overlapping, and the lock keeps Reset out in the meantime.
            lock (_haltebetriebLock)
            {
            _timerHaltebetriebMove?.Stop();

            var zoom = _kameraDigitalZoom?.Zoom;
            // A digital zoom change alters the pixel offsets, so it forces a send.
            if (zoom != _lastDigitalZoom)
            {
                _lastDigitalZoom = zoom;
                _offsetChanged = true;
            }

            var lastX = LastX;
            var lastY = LastY;
            // Raw joystick values are added in internal units: LastX = 20 moves the held X by 2
            // public units per tick, or 50 per second.
            var changed = SetHalteBetriebValuesInternal(_haltebetriebX + lastX, _haltebetriebY + lastY);

            BerechneZoomOffsets(AktHalteBetriebX, AktHalteBetriebY);

            // Sends when joystick input moved the held position, when zoom or rotation flagged the
            // offsets, or when ForceHalteBetriebValuesChanged was set; each flag is cleared once
            // it has been used.
            if ((changed && (lastX != 0 || lastY != 0)
                || _offsetChanged)
                || _forceHalteBetriebValuesChanged)
            {
                _forceHalteBetriebValuesChanged = false;
                // The arguments are the held position and the joystick deflection, both in public
                // units.
                _ikameraMove.SetMoveExpo(AktHalteBetriebX, AktHalteBetriebY, lastX / _relValue, lastY / _relValue);
                if (_offsetChanged)
                    _offsetChanged = false;
            }

            if (!_disposed)
                _timerHaltebetriebMove.Start();
            }
        }

        public bool SetHalteBetriebValues(double x, double y, bool calculateOffsets = false)
        {
            // Takes public units and scales them to internal ones; offsets are recalculated only
            // when requested, and otherwise the next tick does it.
            var returnValue = SetHalteBetriebValuesInternal(x * _relValue, y * _relValue);
            if (calculateOffsets)
                BerechneZoomOffsets(AktHalteBetriebX, AktHalteBetriebY);

            return returnValue;
        }

        bool SetHalteBetriebValuesInternal(double x, double y)
        {
            var changed = false;
            Vector v = new Vector(x, y);
            // When either component reaches the limit, the vector is scaled so its larger
            // component equals the limit while keeping its direction: (1500, 500) with limit 1000
            // becomes (1000, 333.3).
            if (Math.Max(Math.Abs(x), Math.Abs(y)) >= _maxHaltebetrieb)
            {
                v.Normalize();
                double max = Math.Max(Math.Abs(v.X), Math.Abs(v.Y));
                var faktor = _maxHaltebetrieb / max;

                v = v * faktor;
            }

            var neuX = v.X;
            var neuY = v.Y;

            // Compared in internal units and stored through the public setters, which scale back
            // up.
            if (_haltebetriebX != neuX || _haltebetriebY != neuY)
            {
                changed = true;
                AktHalteBetriebX = neuX / _relValue;
                AktHalteBetriebY = neuY / _relValue;
            }

            return changed;
        }

        void BerechneZoomOffsets(double x, double y)
        {
            // Negated image rotation in radians; v1 = (cos d, sin d) and v2 = (sin d, -cos d) form
            // the rotated image axes.
            double drehung = -((_rotationInGrad) / 180 * Math.PI);

            var winkel1 = Math.Atan2(0, 1) + drehung;
            var winkel2 = Math.Atan2(-1, 0) + drehung;

            Vector v1 = new Vector(Math.Cos(winkel1), Math.Sin(winkel1));
            Vector v2 = new Vector(Math.Cos(winkel2), Math.Sin(winkel2));
            v1.Normalize();
            v2.Normalize();
            float zoomBildgröße = 1f;
            if (_kameraDigitalZoom != null)
                zoomBildgröße = (MAX_WIDTH_HEIGHT - (MAX_WIDTH_HEIGHT / _kameraDigitalZoom.Zoom)) / 2;

            // Hold values of ±100 reach the full margin: with zoom 2 and no rotation, x = 100
            // gives OffsetX 180 and y = 100 gives OffsetY -180.
            var x1 = (x / 100) * zoomBildgröße;
            var y2 = (y / 100) * zoomBildgröße;

            var v = new Point() + (v1 * x1) + (v2 * y2);

            // CamFlex hold mode keeps both offsets at zero.
            if (IsCamFlexHalteModus)
            {
                OffsetX = 0;
                OffsetY = 0;
            }
            else
            {
                OffsetX = (float)v.X;
                OffsetY = (float)v.Y;
            }
        }

        public void OnEventHandler(BildRotationChanged e)
        {
            // Rotation steps of 0.99 degrees or less are ignored and not stored, so slow drift is
            // picked up only once it exceeds that amount from the last accepted value.
            if (Math.Abs(e.BildRotationInGrad - _rotationInGrad) > 0.99)
            {
                _rotationInGrad = e.BildRotationInGrad;

                var k50 = _ikameraMove as KameraRenvenoK50HD;
                var k60 = _ikameraMove as KameraRenvenoK60HD;
                // Because && binds tighter than ||, offsets are resent for a K50 in hold mode or a
                // K60 in normal mode, and otherwise for a CamFlex in swivel mode. In any other
                // mode only the new rotation is stored.
                if (k50 != null && k50.IsHaltebetrieb || k60 != null && k60.IsNormal)
                {
                    _offsetChanged = true;
                }
                else
                {
                    var camFlexHD = _ikameraMove as KameraRenvenoCamFlexHD;
                    if (camFlexHD != null && camFlexHD.IsSchwenkbetrieb)
                    {
                        _offsetChanged = true;
                    }
                }
            }
        }

        bool _disposed;

        /// <summary>
        /// Unsubscribes and stops the timer; _disposed keeps a tick or Reset that is already
        /// running from starting it again.
        /// </summary>
        public void Dispose()
        {
            EventAggregator.EventAggregator.Instance.Unsubscribe(this);
            _timerHaltebetriebMove.Stop();
            _timerHaltebetriebMove.Elapsed -= _timerHaltebetriebMove_Elapsed;
            _timerHaltebetriebMove.Dispose();
            _disposed = true;
        }

        public void PauseTimer()
        {
            _timerHaltebetriebMove.Stop();
        }

        public void ResumeTimer()
        {
            _timerHaltebetriebMove.Start();
        }
    }
}
