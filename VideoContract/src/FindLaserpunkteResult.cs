/*
 * Carries the result of a laser-point search: a distance in pixels and the pixel column of each of
 * two laser points.
 */
using System;

namespace VideoContract
{
    /// <summary>
    /// Ergebnisobjekt für FindLaserpunkte mit Abstand zwischen den Punkten
    /// </summary>
    public class FindLaserpunkteResult
    {
        private Single _laserAbstandInPixel;
        private Single _pixelSpalteLaser1;
        private Single _pixelSpalteLaser2;

        /// <summary>
        /// The setters are private, so the values cannot change once the constructor has run and
        /// callers can only read them.
        /// </summary>
        public Single LaserAbstandInPixel
        {
            get { return _laserAbstandInPixel; }
            private set { _laserAbstandInPixel = value; }
        }

        public Single PixelSpalteLaser1
        {
            get { return _pixelSpalteLaser1; }
            private set { _pixelSpalteLaser1 = value; }
        }

        public Single PixelSpalteLaser2
        {
            get { return _pixelSpalteLaser2; }
            private set { _pixelSpalteLaser2 = value; }
        }

        /// <summary>
        /// Stores the three values exactly as passed; the distance is not recomputed from the two
        /// columns.
        /// </summary>
        public FindLaserpunkteResult(Single laserAbstandInPixel, Single pixelSpalteLaser1, Single pixelSpalteLaser2)
        {
            LaserAbstandInPixel = laserAbstandInPixel;
            PixelSpalteLaser1 = pixelSpalteLaser1;
            PixelSpalteLaser2 = pixelSpalteLaser2;
        }
    }
}
