using System;
using System.Windows;
using System.Windows.Media;

namespace VideoContract
{
    public class DeformationsMessungEintrag : IPointAufKreis
    {
        #region Constants

        public const int DEFORMATIONSMESSUNGZEILEN = 480;

        #endregion

        private float _entfernung;
        private float _entfernungMMBerechnetCenter;
        private float _winkelBerechnetCenter;
        private int _zeile;

        public bool IsValid
        {
            get
            {
                if (Entfernung != -1f)
                    return true;

                return false;
            }
        }

        public float Winkel
        {
            get
            {
                return (((float)Zeile) / DEFORMATIONSMESSUNGZEILEN) * 360f - 27.8f;
            }
        }


        /// <summary>
        /// Alter Aufruf SetCenterPointVersatz muss vorher mindestens einmal aufgerufen worden sein
        /// Winkel von BerechnetCenter
        /// </summary>
        public float WinkelBerechnetCenter
        {
            get
            {
                return _winkelBerechnetCenter;
            }
        }

        /// <summary>
        /// Alter Aufruf SetCenterPointVersatz muss vorher mindestens einmal aufgerufen worden sein
        /// Winkel von BerechnetCenter wird noch um FWVerdrehung verdreht
        /// </summary>
        public float WinkelBerechnetCenterFWVerdrehung
        {
            get
            {
                return _winkelBerechnetCenter - (float)FwVerdrehung;
            }
        }

        private Nullable<Point> _pointVerdreht = null;
        public Point PointAufKreis
        {
            get
            {
                if (_pointVerdreht.HasValue == false)
                {
                    RotateTransform rt = new RotateTransform(Winkel);
                    _pointVerdreht = rt.Transform(new Point(EntfernungMM, 0)); // erst geht es nach rechts weg vom Mittelpunkt (Gedrehtsein Beachtung), dann verdreht
                }

                return _pointVerdreht.Value;
            }
        }

        public float Entfernung
        {
            get
            {
                return _entfernung;
            }
            set
            {
                _entfernung = value;
                _pointVerdreht = null;
            }
        }

        public float EntfernungMM
        {
            get
            {
                // von 15.3 - 15.8 sollte jeder Wert in Ordnung sein
                return Entfernung / 15.5f;
            }
        }


        /// <summary>
        /// Alter Aufruf SetCenterPointVersatz muss vorher mindestens einmal aufgerufen worden sein
        /// Entfernung von BerechnetCenter
        /// </summary>
        public float EntfernungMMBerechnetCenter
        {
            get
            {
                return _entfernungMMBerechnetCenter;
            }
        }

        public void SetCenterPointVersatz(float versatzX, float versatzY)
        {
            Point p = PointAufKreis;
            Point center = new Point(versatzX, versatzY);

            // Abstand Entfernung 
            double distanceSq = (p.X - center.X) * (p.X - center.X) + (p.Y - center.Y) * (p.Y - center.Y);
            double distance = Math.Sqrt(distanceSq);
            _entfernungMMBerechnetCenter = (float)distance;

            double angle = Math.Atan2(p.Y - center.Y, p.X - center.X) * 180 / Math.PI;
            _winkelBerechnetCenter = (float)angle;
        }

        public int Zeile
        {
            get
            {
                return _zeile;
            }
            set
            {
                _zeile = value;
                _pointVerdreht = null;
            }
        }

        public DeformationsMessungEintrag(int zeile, float entfernung)
        {
            _entfernung = entfernung;
            _zeile = zeile;
        }

        /// <summary>
        /// Winkel, welcher die Forward Facing Kamera verdreht ist
        /// </summary>
        public double FwVerdrehung
        {
            get;
            set;
        }
    }
}
