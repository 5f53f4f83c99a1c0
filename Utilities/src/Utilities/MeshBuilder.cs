/*
 * Baut ein Dreiecksnetz (MeshGeometry3D) aus einfachen Körpern für die 3D-Anzeige der Kamera-
 * Blickrichtung: Pfeil (Zylinder mit Kegelspitze), Kegel und ein gebogenes Rohr (Bogen um die
 * y-Achse). Alle Körper sind Rotationskörper aus Ringen mit thetaDiv Punkten; die Ringe
 * benachbarter Stufen werden zu Dreiecken verbunden. Mit erzeugeNormalen werden die Normalen
 * mitgeliefert, sonst berechnet WPF sie aus den Dreiecken.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Utilities
{
    public class MeshBuilder : IDisposable
    {
        private List<Point3D> _positions = new List<Point3D>();
        private List<Vector3D> _normals;
        private List<int> _triangleIndices = new List<int>();

        public MeshBuilder(bool erzeugeNormalen)
        {
            if (erzeugeNormalen)
            {
                _normals = new List<Vector3D>();
            }
        }

        /// <summary>
        /// Pfeil von point1 nach point2: Schaft mit dem Durchmesser diameter, Spitze mit dem
        /// doppelten Durchmesser und der Länge headLength * diameter.
        /// </summary>
        public void AddArrow(Point3D point1, Point3D point2, double diameter, double headLength, int thetaDiv)
        {
            Vector3D richtung = point2 - point1;
            double länge = richtung.Length;
            if (länge <= 0)
            {
                return;
            }
            richtung.Normalize();

            double spitzenLänge = Math.Min(headLength * diameter, länge);
            Point3D spitzenAnfang = point2 - richtung * spitzenLänge;

            AddCylinder(point1, spitzenAnfang, diameter, thetaDiv);
            AddConus(spitzenAnfang, point2, diameter * 2, thetaDiv);
        }

        /// <summary>
        /// Geschlossener Zylinder von point1 nach point2.
        /// </summary>
        public void AddCylinder(Point3D point1, Point3D point2, double diameter, int thetaDiv)
        {
            double r = diameter / 2;
            AddRotationskörper(point1, point2 - point1, new[] { 0.0, 0.0, 1.0, 1.0 }, new[] { 0.0, r, r, 0.0 }, thetaDiv);
        }

        /// <summary>
        /// Kegel mit der Grundfläche (Durchmesser diameter) bei basis und der Spitze bei spitze.
        /// </summary>
        public void AddConus(Point3D basis, Point3D spitze, double diameter, int thetaDiv)
        {
            AddRotationskörper(basis, spitze - basis, new[] { 0.0, 0.0, 1.0 }, new[] { 0.0, diameter / 2, 0.0 }, thetaDiv);
        }

        /// <summary>
        /// Rohrbogen mit dem Biegeradius bendRadius (bis zur Rohrmitte) und dem Rohrdurchmesser
        /// diameter über angle Grad in der x-z-Ebene um center, symmetrisch zur +x-Richtung.
        /// </summary>
        public void AddBend(double bendRadius, double diameter, double angle, Point3D center, int thetaDiv = 18, int schritte = 36)
        {
            double r = diameter / 2;
            double start = -angle / 2 * Math.PI / 180;
            double ende = angle / 2 * Math.PI / 180;
            var y = new Vector3D(0, 1, 0);

            int ersterIndex = _positions.Count;
            for (int i = 0; i <= schritte; i++)
            {
                double phi = start + (ende - start) * i / schritte;
                var radial = new Vector3D(Math.Cos(phi), 0, Math.Sin(phi));
                Point3D mitte = center + radial * bendRadius;

                for (int j = 0; j < thetaDiv; j++)
                {
                    double theta = 2 * Math.PI * j / thetaDiv;
                    Vector3D normale = radial * Math.Cos(theta) + y * Math.Sin(theta);
                    AddPunkt(mitte + normale * r, normale);
                }
            }

            for (int i = 0; i < schritte; i++)
            {
                VerbindeRinge(ersterIndex + i * thetaDiv, ersterIndex + (i + 1) * thetaDiv, thetaDiv);
            }
        }

        /// <summary>
        /// Rotationskörper um die Achse ab ursprung in Richtung achse: Stufe k liegt bei
        /// ursprung + achse * t[k] mit dem Radius r[k].
        /// </summary>
        private void AddRotationskörper(Point3D ursprung, Vector3D achse, double[] t, double[] r, int thetaDiv)
        {
            if (achse.Length <= 0 || thetaDiv < 3)
            {
                return;
            }

            Vector3D w = achse;
            w.Normalize();
            Vector3D u = Vector3D.CrossProduct(w, Math.Abs(w.Y) < 0.9 ? new Vector3D(0, 1, 0) : new Vector3D(1, 0, 0));
            u.Normalize();
            Vector3D v = Vector3D.CrossProduct(w, u);

            int ersterIndex = _positions.Count;
            for (int k = 0; k < t.Length; k++)
            {
                Point3D mitte = ursprung + achse * t[k];
                for (int j = 0; j < thetaDiv; j++)
                {
                    double theta = 2 * Math.PI * j / thetaDiv;
                    Vector3D radial = u * Math.Cos(theta) + v * Math.Sin(theta);
                    // Normale: bei gleichem Radius wie der Nachbar radial, sonst zur Kappe/Spitze geneigt
                    Vector3D normale = radial;
                    if (k > 0 && r[k] == 0 && r[k - 1] == 0) normale = w;
                    else if (k + 1 < t.Length && r[k] == 0 && r[k + 1] == 0) normale = -w;
                    AddPunkt(mitte + radial * r[k], normale);
                }
            }

            for (int k = 0; k + 1 < t.Length; k++)
            {
                VerbindeRinge(ersterIndex + k * thetaDiv, ersterIndex + (k + 1) * thetaDiv, thetaDiv);
            }
        }

        private void AddPunkt(Point3D punkt, Vector3D normale)
        {
            _positions.Add(punkt);
            _normals?.Add(normale);
        }

        private void VerbindeRinge(int ring1, int ring2, int anzahl)
        {
            for (int j = 0; j < anzahl; j++)
            {
                int j2 = (j + 1) % anzahl;
                // gegen den Uhrzeigersinn von außen gesehen, damit die Vorderseite außen liegt
                _triangleIndices.Add(ring1 + j);
                _triangleIndices.Add(ring2 + j2);
                _triangleIndices.Add(ring2 + j);

                _triangleIndices.Add(ring1 + j);
                _triangleIndices.Add(ring1 + j2);
                _triangleIndices.Add(ring2 + j2);
            }
        }

        /// <summary>
        /// Das bisher gebaute Netz.
        /// </summary>
        public MeshGeometry3D ToMeshGeometry3D()
        {
            var mesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection(_positions),
                TriangleIndices = new System.Windows.Media.Int32Collection(_triangleIndices)
            };
            if (_normals != null)
            {
                mesh.Normals = new Vector3DCollection(_normals);
            }
            return mesh;
        }

        public void Dispose()
        {
            _positions = new List<Point3D>();
            _normals = _normals == null ? null : new List<Vector3D>();
            _triangleIndices = new List<int>();
        }
    }
}
