/*
 * Builds a diameter caption from one or two values and draws it as outline text. OhneDN selects
 * between a DN prefix and a millimetre suffix, and a first diameter of zero or less leaves the
 * element blank.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;

namespace Osd
{
    /// <summary>
    /// Osd-Element zeigt den angeforderten Durchmesser im OSD Bild an.
    /// </summary>
    public class OsdDurchmesser : OsdBaseOutlineText
    {
       
        public double Durchmesser { get; set; }
        public double? Durchmesser2 { get; set; }
        public bool? OhneDN { get; set; }

        /// <summary>
        /// Zeigt einen Durchmesser im Osd an. 
        /// Setzt im OSD Bild immer den benötigten angefrderten Schriftzug zusammen. Abhängig is die Anzeige von OhneDN.
        /// </summary>
        public OsdDurchmesser(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD) { }

        /// <summary>
        /// Zeichnet den angeforderten Wert im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        public override void Zeichne(Graphics g, bool force)
        {
            string TextOsd = string.Empty;

            // Null or false OhneDN gives the DN form, and values are rounded to whole numbers by
            // "#0". For example, Durchmesser 300 with Durchmesser2 250 gives "DN300 / DN250", or
            // "300mm / 250mm" when OhneDN is true.
            if ((this.OhneDN.HasValue == false) || (this.OhneDN == false))
            {
                if (this.Durchmesser > 0)
                {
                    if (this.Durchmesser2 == null)
                    {
                        TextOsd = "DN" + this.Durchmesser.ToString("#0");
                    }
                    else
                    {
                        TextOsd = "DN" + this.Durchmesser.ToString("#0") + " / DN" + this.Durchmesser2.Value.ToString("#0");
                    }
                }
            }
            else
            {
                if (this.Durchmesser > 0)
                {
                    if (this.Durchmesser2 == null)
                    {
                        TextOsd = this.Durchmesser.ToString("#0") + "mm";
                    }
                    else
                    {
                        TextOsd = this.Durchmesser.ToString("#0") + "mm / " + this.Durchmesser2.Value.ToString("#0") + "mm";
                    }
                }
            }
            // An empty caption skips the draw entirely, so no empty background box appears. The
            // down-counter is not checked here.
            if (string.IsNullOrEmpty(TextOsd) == false)
                ZeichneOutLineText(g, TextOsd, force);
        }

       

    }
}
