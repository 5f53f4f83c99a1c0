/*
 * Holds what every overlay element shares: a position in the 720x720 OSD coordinate space, the X
 * and Y factors that map that space onto the actual frame, the configuration item, and a frame
 * down-counter that subclasses use to hide themselves. The constructor copies the item's position
 * and subscribes to its position-changed event, so moving the item in the configuration moves the
 * element. Dispose must be called to drop that subscription. Subclasses implement Zeichne and
 * multiply PosLeft/PosTop by the scale factors at draw time; for example, PosLeft 100 with
 * ScaleX_OSD 2.0 is drawn at x 200.
 */
using PeripherieBus.Contract;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using VideoContract;

namespace Osd
{
    /// <summary>
    /// Basisklasse für Osd Darstellungen
    /// </summary>
    public abstract class OsdBase
    {       

        private int _posLeft;

        /// <summary>
        /// Left-Pos im OSD-Bezogenen Bild (720x720) Muss zuvor berechnet werden
        /// </summary>
        public int PosLeft
        {
            get { return _posLeft; }
            set { _posLeft = value; }
        }

        private int _posTop;

        /// <summary>
        /// Top-Pos im OSD-Bezogenen Bild (720x720) Muss zuvor berechnet werden
        /// </summary>
        public int PosTop
        {
            get { return _posTop; }
            set { _posTop = value; }
        }

        private VideoContract.OsdItem _osdItem = null;

        /// <summary>
        /// OsdItem: Welche Eigenschaft, Position, Anzeige, Größe etc verwendet werden soll.
        /// </summary>        
        public OsdItem OsdItem
        {
            get { return _osdItem; }
            set { _osdItem = value; }
        }

        private double _scaleX_OSD;

        /// <summary>
        /// Der Scale-Faktor(X) im Bezug zum OSD-Object(720x720) normalerweise =1
        /// Nur wenn die Source nicht 720x720, z.bsp 1920x1080 ist. muss diese gesetzet werden
        /// </summary>
        public double ScaleX_OSD
        {
            get { return _scaleX_OSD; }
            internal set { _scaleX_OSD = value; }
        }

        private double _scaleY_OSD;

        /// <summary>
        /// Der Scale-Faktor(Y) im Bezug zum OSD-Object(720x720) normalerweise =1
        /// Nur wenn die Source nicht 720x720, z.bsp 1920x1080 ist. muss diese gesetzet werden
        /// </summary>
        public double ScaleY_OSD
        {
            get { return _scaleY_OSD; }
            internal set { _scaleY_OSD = value; }
        }

        /// <summary>
        /// Starts at long.MaxValue, so an element whose counter is never set stays visible. Derived
        /// classes compare it with zero and decrement it once per drawn frame.
        /// </summary>
        private long _frameDownCounterShow = long.MaxValue;

        public long FrameDownCounterShow
        {
            get { return _frameDownCounterShow; }
            protected set { _frameDownCounterShow = value; }
        }


        /// <summary>
        /// OSD-Basis-Element, welches keine Infos zum schreiben enthält.
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>  
        /// <param name="scaleX_OSD">Der ScaleFaktor (X) der Live-Bildgröße bezogen auf die 720 Pixel des OSD-Devices</param>  
        /// <param name="scaleY_OSD">Der ScaleFaktor (Y) der Live-Bildgröße bezogen auf die 720 Pixel des OSD-Devices</param>
        protected OsdBase(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD)
        {
            _osdItem = osdItem;
            _scaleX_OSD = scaleX_OSD;
            _scaleY_OSD = scaleY_OSD;

            // With a null item the position stays 0,0 and no event is subscribed, so Dispose then
            // has nothing to undo.
            if (osdItem != null)
            {
                // PositionX/PositionY are doubles and are truncated here, e.g. 120.9 becomes 120.
                PosLeft = (int)this.OsdItem.PositionX;
                PosTop = (int)this.OsdItem.PositionY;
                // The item keeps a reference to this element through the handler until Dispose
                // removes it.
                this.OsdItem.OsdPositionChanged += OsdItem_OsdPositionChanged;
            }
         
        }

        /// <summary>
        /// Tauscht im Durch Angabe aller Toleranzwerte je Argbfarbe die angebenen Farben aus.
        /// </summary>
        /// <param name="inputImage">Das bearbeitete Bild</param>
        /// <param name="tolerance1">Tauscht Farbe 1 im angebenen Rahmen</param>
        /// <param name="oldColor1">Die alte Farbe 1</param>
        /// <param name="newColor1">Die neue Farbe 1</param>
        /// <param name="tolerance2">Tauscht Farbe 2 im angebenen Rahmen</param>
        /// <param name="oldColor2">Die alte Farbe 2</param>
        /// <param name="newColor2">Die neue Farbe 2</param>
        /// <returns></returns>
        protected Image ColorReplace(Image inputImage, int tolerance1, Color oldColor1, Color newColor1, int tolerance2, Color oldColor2, Color newColor2)
        {
            // Works on a 96 dpi copy, so the input image is left as it was. The caller receives
            // the new bitmap and owns it.
            Bitmap bmp = new Bitmap(inputImage.Width, inputImage.Height);
            bmp.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.DrawImage(inputImage, 0, 0);
            }

            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color pixel = bmp.GetPixel(x, y);

                    //Farbe 1
                    int a1 = oldColor1.A - pixel.A;
                    int r1 = oldColor1.R - pixel.R;
                    int g1 = oldColor1.G - pixel.G;
                    int b1 = oldColor1.B - pixel.B;

                    //Farbe 2
                    int a2 = oldColor2.A - pixel.A;
                    int r2 = oldColor2.R - pixel.R;
                    int g2 = oldColor2.G - pixel.G;
                    int b2 = oldColor2.B - pixel.B;

                    // A pixel matches when all four ARGB channels differ by at most the tolerance.
                    // Color 1 is tested first and wins when both match. Example: with tolerance1
                    // 10 and oldColor1 (255,255,0,0), pixel (255,250,5,5) gives differences
                    // 0,5,5,5 and so becomes newColor1. Pixels that match neither color keep their
                    // value.
                    if (Math.Abs(a1) <= tolerance1 && Math.Abs(r1) <= tolerance1 && Math.Abs(g1) <= tolerance1 && Math.Abs(b1) <= tolerance1)
                    {
                        bmp.SetPixel(x, y, newColor1);
                    }
                    else if (Math.Abs(a2) <= tolerance2 && Math.Abs(r2) <= tolerance2 && Math.Abs(g2) <= tolerance2 && Math.Abs(b2) <= tolerance2)
                    {
                        bmp.SetPixel(x, y, newColor2);
                    }
                }
            }

            return bmp;
        }

        #region 'Events'

        /// <summary>
        /// Dispose -> Muss vom Anwender aufgerufen werden.
        /// </summary>
        public void Dispose()
        {
            // Reads the item into a local before unsubscribing. A second call sees a null item and
            // does nothing.
            OsdItem osdItem = this.OsdItem;
            if (osdItem != null)
            {
                osdItem.OsdPositionChanged -= OsdItem_OsdPositionChanged;
                this.OsdItem = null;
            }
          
        }

        /// <summary>
        /// Positions arrive in OSD coordinates and are truncated to whole pixels; scaling is
        /// applied later when drawing.
        /// </summary>
        private void OsdItem_OsdPositionChanged(double positionX, double positionY)
        {
            this.PosLeft = (int)positionX;
            this.PosTop = (int)positionY;

        }

        /// <summary>
        /// Aktualisiert die Position der Anzeige eines Items. Wird aufgerufen,
        /// wenn das Video seine Größe ändert.
        /// </summary>
        internal void UpdateScale_OSD()
        {
            // Passes the current positions back through the same handler used for position events.
            // The scale factors themselves are read on every draw.
            this.OsdItem_OsdPositionChanged(this.PosLeft, this.PosTop);
        }
        #endregion

        /// <summary>
        /// Zeicht den angegebenen Text mit der aktuell angegebenen Schriftart ect.
        /// </summary>
        /// <param name="g">Das geöffnete OSD-Grafik Object</param>
        public abstract void Zeichne(Graphics g, bool force = false);
    }
}
