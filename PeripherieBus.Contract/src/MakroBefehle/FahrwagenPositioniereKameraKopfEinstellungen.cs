using System.Windows.Media.Media3D;

namespace PeripherieBus.Contract.MakroBefehle
{
    /// <summary>
    /// Bundles optional light, focus, zoom, digital zoom and head position with a required
    /// diameter; null marks a value as not given, and the type checks no ranges.
    /// </summary>
    public class FahrwagenPositioniereKameraKopfEinstellungen
    {
        public FahrwagenPositioniereKameraKopfEinstellungen(double? licht, double? focus, double? zoom, double? zoomDigital, Vector3D? position, double durchmesser)
        {
            Licht = licht;
            Focus = focus;
            Zoom = zoom;
            ZoomDigital = zoomDigital;
            Position = position;
            Durchmesser = durchmesser;
        }

        /// <summary>
        /// Every property keeps a public setter, so callers can change values after construction.
        /// </summary>
        public double Durchmesser { get; set; }
        public Vector3D? Position { get; set; }
        public double? ZoomDigital { get; set; }
        public double? Zoom { get; set; }
        public double? Focus { get; set; }
        public double? Licht { get; set; }
    }
}
