/*
 * Turns the rover camera through a full circle about the X axis, starting from its current head
 * direction. SendeCanBefehle derives the angular step from the zoom factor, sends the current
 * direction, builds every intermediate direction in advance and hands them to a new background
 * thread. That thread sends one direction every 50 milliseconds and clears the wait flag when it
 * finishes or is aborted, so Wait links the caller and the thread. The thread reads IsAbbruch on
 * every step and every millisecond of its pause.
 */
using PeripherieBus.Contract.ASCII_Commands;
using System;
using System.Windows.Media.Media3D;
using System.Threading;

namespace PeripherieBus.Contract.MakroBefehle
{
    public class FahrwagenVertikalerKreis : IMakroBefehl, IMakroBefehl_Digital
    {
        private IPeripherie _peripherie;
        private ICanMessageProvider _canMessageProvider;
        private Vector3D _startVector;
        private int _waitCount;
        private bool _isAbbruch;
        private IP_Devices _ipAdresse;
        private double _geschwindigkeitMaxZoom = 0.3;
        private double _geschwindigkeitMinZoom = 1.0;
        /// <summary>
        /// Angular step in degrees between two sent directions; SendeCanBefehle recomputes it from
        /// the zoom.
        /// </summary>
        private double _geschwindigkeitMuffeAbfahren = 0.7;
        /// <summary>
        /// Cleared only by the worker thread after its loop ends.
        /// </summary>
        private bool _isWait = true;

        public FahrwagenVertikalerKreis(double geschwindigkeitMinZoom, double geschwindigkeitMaxZoom)
        {
           _geschwindigkeitMinZoom = geschwindigkeitMinZoom;
            _geschwindigkeitMaxZoom = geschwindigkeitMaxZoom;
        }
        
        public void SendeCanBefehle()
        {
            if (_peripherie.FahrwagenRenveno != null)
            {
                var fk = _peripherie.FahrwagenRenveno as FahrwagenRenveno;
                if (fk != null)
                {
                    var y2 = _geschwindigkeitMaxZoom;
                    var y1 = _geschwindigkeitMinZoom;
                    var x2 = 1.0;
                    var x1 = 3.0;

                    // Interpolates the step linearly between two points: zoom 1.0 gives the
                    // min-zoom step and zoom 3.0 the max-zoom step. Example with 1.0 and 0.3: zoom
                    // 2.0 gives 0.3 + (3 - 2) * 0.7 / 2 = 0.65 degrees. Zooms outside 1 to 3
                    // extend the same line.
                    double zoom = fk.ZoomFaktor / 100;
                    var y = y2 + (x1 - zoom) * (y1 - y2) / (x1 - x2);

                    _geschwindigkeitMuffeAbfahren = y;

                    var aktuelleKameraRichtungX = fk.KopfRichtungX;
                    var aktuelleKameraRichtungY = fk.KopfRichtungY;
                    var aktuelleKameraRichtungZ = fk.KopfRichtungZ;
                    // The start direction is sent once before the circle, so the head begins from
                    // its own current position.
                    fk.SetKameraWinkelChanged(aktuelleKameraRichtungX, aktuelleKameraRichtungY, aktuelleKameraRichtungZ);
                    _startVector = new Vector3D(aktuelleKameraRichtungX, aktuelleKameraRichtungY, aktuelleKameraRichtungZ);

                    var vectors = CalculateVectors();
                    Thread thread = new Thread(DoWork);
                    thread.Start(vectors);
                }
            }
        }

        private Vector3D[] CalculateVectors()
        {
            var axis = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
            var transformation = new RotateTransform3D(axis);

            // One slot per step plus the start at 0 degrees. Example: a step of 0.7 gives
            // (int)514.28 + 1 = 515 slots. The count guard in the loop stops it if accumulated
            // rounding in i would produce more angles than there are slots.
            Vector3D[] vectors = new Vector3D[(int)((360 / _geschwindigkeitMuffeAbfahren) + 1)];
            var count = 0;
            for (double i = 0; i <= 360 && count < vectors.Length; i = i + _geschwindigkeitMuffeAbfahren)
            {
                // Rotation about (1, 0, 0) keeps X and moves Y and Z on a circle; WPF's
                // AxisAngleRotation3D takes the angle in degrees.
                axis.Angle = i;
                var vector  = transformation.Transform(_startVector);
                // Each rotated component is truncated to a whole number before it is stored.
                vectors[count] = new Vector3D((int)vector.X, (int)vector.Y, (int)vector.Z);

                count++;
            }

            return vectors;
        }

        private void DoWork(object state)
        {
            var vectors = state as Vector3D[];
            if (vectors != null && (vectors.Length > 1 && _peripherie.FahrwagenRenveno != null))
            {
                var fk = _peripherie.FahrwagenRenveno as FahrwagenRenveno;
                if (fk != null)
                {
                    // Example: 361 directions at a step of 1.0 take at least 361 * 50 ms, about 18
                    // seconds.
                    for (int i = 0; i < vectors.Length && !_isAbbruch; i++)
                    {
                        fk.SetKameraWinkelChanged((int)vectors[i].X, (int)vectors[i].Y, (int)vectors[i].Z);
                        
                        var start = DateTime.Now;
                        // The 50 ms pause checks the abort flag every millisecond instead of
                        // sleeping once, so an abort stops the circle almost at once.
                        while (!_isAbbruch && (DateTime.Now - start).TotalMilliseconds < 50)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    
                    // Reached both after the last direction and after an abort, so Wait turns
                    // false in either case.
                    _isWait = false;
                }
            }
        }

        public bool Wait
        {
            get
            {
                return _isWait;
            }
        }

        public bool IsAbbruch
        {
            get
            {
                return _isAbbruch;
            }
            set
            {
                _isAbbruch = value;
            }
        }

        public int WaitCount
        {
            get
            {
                return _waitCount;
            }
            set
            {
                _waitCount = value;
            }
        }

        public void SetPeripherie(IPeripherie peripherie, ICanMessageProvider canMessageProvider,
            ICanMessageProviderHD canMessageProviderHD)
        {
            _peripherie = peripherie;
            _canMessageProvider = canMessageProvider;
        }

        public bool IsCameraMoveMakro
        {
            get
            {
                return true;

            }
        }

        public bool IsRoverMoveMakro
        {
            get
            {
                return false;

            }
        }

        public IP_Devices IPAdresse
        {
            get { return _ipAdresse; }
            set
            {
                _ipAdresse = value;
            }
        }
    }
}
