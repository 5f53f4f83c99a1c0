using System;
using System.Windows;
using System.Windows.Media.Media3D;
using EventAggregator;
using EventAggregator.Events.Hardware;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Hält die Blickrichtung einer HD-Kamera auf einem Ziel (DestinationDirection). Bei jeder neuen
    /// Lage der Kamera (KameraAbsoluteRichtungChanged aus KameraRenvenoHD.UpdateLookDirection)
    /// berechnet er, in welche Bildrichtung und um wie viel Grad die aktuelle Blickrichtung vom Ziel
    /// abweicht, meldet das der Kamera (InfoChanged) und der Anzeige (AutoPilotInfoChanged).
    /// </summary>
    public class AutoPilot : IDisposable, ISubscriber<KameraAbsoluteRichtungChanged>
    {
        private readonly Func<bool> _isEnabled;
        private readonly Func<bool> _isGeradeAktiv;
        private readonly object _lock = new object();
        private Vector3D? _destinationDirection;
        private Vector3D _physikalischeXRichtung;
        private Vector3D _physikalischeYRichtung;
        private bool _disposed;

        public delegate void AutoPilotInfoChangedHandler(Vector3D physicalCameraDirection, Vector3D destinationDirection,
            Vector direction2D, Vector correctionDirection2D, double winkelGrad, Vector3D currentLookDirectionActual,
            Vector3D physicalXAxis, Vector3D physicalYAxis);

        public AutoPilot(Func<bool> isEnabled, Func<bool> isGeradeAktiv)
        {
            _isEnabled = isEnabled ?? (() => false);
            _isGeradeAktiv = isGeradeAktiv ?? (() => false);
            EventAggregator.EventAggregator.Instance.Subscribe(this);
        }

        public event AutoPilotInfoChangedHandler InfoChanged;

        public Vector3D? DestinationDirection
        {
            get
            {
                lock (_lock)
                {
                    return _destinationDirection;
                }
            }
        }

        public void SetDestinationDirection(Vector3D destination)
        {
            lock (_lock)
            {
                _destinationDirection = Normalize(destination);
            }
        }

        /// <summary>
        /// Steigung einer Richtung in Grad (positiv nach oben), null für eine Richtung ohne Länge.
        /// </summary>
        public double? GetSteigungGrad(Vector3D direction)
        {
            var n = Normalize(direction);
            if (n == null)
            {
                return null;
            }

            return Math.Asin(Math.Max(-1, Math.Min(1, n.Value.Y))) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Dreht eine Richtung um <paramref name="shiftGrad"/> Grad zu der Bildrichtung
        /// <paramref name="shiftDirection"/> (x nach rechts, y nach oben), bezogen auf die zuletzt
        /// gemeldeten Bildachsen der Kamera. Null, solange keine Lage gemeldet wurde.
        /// </summary>
        public Vector3D? Shift(Vector3D physicalCameraDirection, Vector shiftDirection, float shiftGrad)
        {
            Vector3D x, y;
            lock (_lock)
            {
                x = _physikalischeXRichtung;
                y = _physikalischeYRichtung;
            }

            var dir = Normalize(physicalCameraDirection);
            if (dir == null || x.LengthSquared == 0 || y.LengthSquared == 0 || shiftDirection.LengthSquared == 0)
            {
                return null;
            }

            var ziel = x * shiftDirection.X + y * shiftDirection.Y;
            var achse = Vector3D.CrossProduct(dir.Value, ziel);
            if (achse.LengthSquared == 0)
            {
                return dir;
            }

            var rotation = new RotateTransform3D(new AxisAngleRotation3D(achse, shiftGrad));
            return rotation.Transform(dir.Value);
        }

        public void OnEventHandler(KameraAbsoluteRichtungChanged e)
        {
            if (_disposed || e == null)
            {
                return;
            }

            Vector3D? destination;
            lock (_lock)
            {
                _physikalischeXRichtung = e.PhysikalischeXRichtung;
                _physikalischeYRichtung = e.PhysikalischeYRichtung;
                destination = _destinationDirection;
            }

            var current = Normalize(e.PhysikalischeRichtungMitBildShiftActual) ?? Normalize(e.PhysikalischeRichtung);
            if (current == null)
            {
                return;
            }

            var ziel = destination ?? current.Value;
            var direction2D = new Vector(Vector3D.DotProduct(ziel, e.PhysikalischeXRichtung), Vector3D.DotProduct(ziel, e.PhysikalischeYRichtung));
            var differenz = ziel - current.Value;
            var correction2D = new Vector(Vector3D.DotProduct(differenz, e.PhysikalischeXRichtung), Vector3D.DotProduct(differenz, e.PhysikalischeYRichtung));
            if (correction2D.LengthSquared > 0)
            {
                correction2D.Normalize();
            }

            var winkelGrad = Vector3D.AngleBetween(current.Value, ziel);
            if (double.IsNaN(winkelGrad))
            {
                winkelGrad = 0;
            }

            InfoChanged?.Invoke(e.PhysikalischeRichtung, ziel, direction2D, correction2D, winkelGrad, current.Value,
                e.PhysikalischeXRichtung, e.PhysikalischeYRichtung);

            EventAggregator.EventAggregator.Instance.Publish(new AutoPilotInfoChanged
            {
                CurrentDirection = current.Value,
                DestinationDirection = ziel,
                Direction2D = direction2D,
                CorrectionDirection2D = correction2D,
                WinkelInGrad = winkelGrad,
                Enabled = _isEnabled(),
                AutoPilotGeradeAktiv = _isGeradeAktiv()
            });
        }

        private static Vector3D? Normalize(Vector3D v)
        {
            if (double.IsNaN(v.X) || double.IsNaN(v.Y) || double.IsNaN(v.Z) || v.LengthSquared == 0)
            {
                return null;
            }

            v.Normalize();
            return v;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            EventAggregator.EventAggregator.Instance.Unsubscribe(this);
        }
    }
}
