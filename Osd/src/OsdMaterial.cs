/*
 * Draws the Material string as outline text on every frame, with no visibility flag or
 * down-counter check.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;

namespace Osd
{
    /// <summary>
    /// Wird im OSD-Bild als Material angezeigt.
    /// </summary>
    public class OsdMaterial : OsdBaseOutlineText
    {

        private string _material;

        public string Material
        {
            get { return _material; }
            set { _material = value; }
        }

        /// <summary>
        /// Zeigt im OSD-Bild das aktuelle Material an
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        public OsdMaterial(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD) { }

      
        /// <summary>
        /// Zeichnet den angeforderten Wert im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        public override void Zeichne(Graphics g, bool force)
        {
            // A null material draws nothing, and an unchanged string reuses the cached path.
            ZeichneOutLineText(g, this.Material, force);                
        }
    }
}
