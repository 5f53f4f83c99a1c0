using System;
using System.ComponentModel;
using Utilities.Extensions;

namespace Utilities.Helper
{
    public class BytesConverter
    {
        #region Public Enums

        /// <summary>
        ///     Unterschiedliche Byte-Einheiten und deren Eigenschaften.
        /// </summary>
        public enum Einheit
        {
            [Description("none")]
            NONE = -1,
            [Description("bytes")]
            BYTES,
            [Description("KB")]
            KILOBYTES,
            [Description("MB")]
            MEGABYTES,
            [Description("GB")]
            GIGABYTES,
            [Description("TB")]
            TERABYTES,
            [Description("PB")]
            PETABYTES,
            [Description("EB")]
            EXABYTE,
            [Description("ZB")]
            ZETTABYTES,
            [Description("YB")]
            YOTTABYTES
        }

        #endregion Public Enums

        #region Public Methods

        /// <summary>
        ///     Konvertiert Bytes in eine angegebene Einheit.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="zielEinheit"></param>
        /// <param name="nachkommastellen"></param>
        /// <returns></returns>
        public static string ConvertBytesToEinheit(long bytes, Einheit zielEinheit, int nachkommastellen)
        {
            double einheit = bytes;

            //Dividiert die Bytes entsprechend der Zieleinheit (ie. 1024^2 bei Megabytes)
            for (int i = 0; i < (int) zielEinheit; i++)
            {
                einheit = einheit / 1024.0;
            }
            Math.Round(einheit, nachkommastellen);

            return einheit.ToString("F" + nachkommastellen);
        }

        /// <summary>
        ///     Konvertiert Bytes in die größte mögliche Byte-Größenordnung.
        ///     0-1024 B
        ///     1-1024 KB
        ///     1mio-1024 MB
        ///     1bil-1024 GB
        ///     1trilli-1024 TB
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="nachkommastellen"></param>
        /// <returns></returns>
        public static string ConvertBytesToSizeSuffix(long bytes, int nachkommastellen)
        {
            if (nachkommastellen < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(nachkommastellen));
            }

            if (bytes == 0)
            {
                return $"{0} bytes";
            }

            int index = (int)Math.Log(bytes, 1024);
            decimal number = (decimal)bytes / (1L << index * 10);

            if (Math.Round(number, nachkommastellen) >= 1000)
            {
                index += 1;
                number /= 1024;
            }

            Einheit einheit = Einheit.NONE;
            foreach (Einheit info in Enum.GetValues(typeof(Einheit)))
            {
                if ((int)info == index)
                {
                    einheit = info;
                    break;
                }
            }
            var einheitString = einheit.GetDescription();

            return string.Format("{0:n" + nachkommastellen + "} {1}", number, einheitString);
        }

        /// <summary>
        ///     Konvertiert Bytes in Megabytes.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static double ConvertBytesToMegabytes(long bytes)
        {
            return bytes / 1024d / 1024d;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        ///     Konvertiert Kilobytes in Megabytes.
        /// </summary>
        /// <param name="kilobytes"></param>
        /// <returns></returns>
        private static double ConvertKilobytesToMegabytes(long kilobytes)
        {
            return kilobytes / 1024d;
        }

        #endregion Private Methods
    }
}
