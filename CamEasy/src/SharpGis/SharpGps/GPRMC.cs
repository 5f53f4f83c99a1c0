using Microsoft.VisualBasic;
using System.Linq;
using System.Net.NetworkInformation;

namespace SharpGis.SharpGps
{
    /// <summary>
    /// Defines the type of data received from a GPS event.
    /// </summary>
    public enum GPSEventType
    {
        /// <summary>
        /// Recommended minimum specific GNSS sentence
        /// </summary>
        GPRMC,

        /// <summary>
        /// Recommended minimum specific GNSS sentence
        /// </summary>
        GNRMC,

        /// <summary>
        /// Global positioning system fixed data
        /// </summary>
        GPGGA,

        /// <summary>
        /// GPS Satellites in view (For GPS)
        /// </summary>
        GPGSV,

        /// <summary>
        /// GPS Satellites in view (For GLONAS)
        /// </summary>
        GLGSV,

        /// <summary>
        /// GPS DOP and ACTIVE SATELLITES ("GPS")
        /// </summary>
        GPGSA,

        /// <summary>
        /// Geographic Position - Latitude and Longitude
        /// </summary>
        GPGLL,

        /// <summary>
        /// Geographic Position - Latitude and Longitude
        /// </summary>
        GNGLL,

        /// <summary>
        /// Estimated Error
        /// </summary>
        PGRME,

        GNGSA,

        /// <summary>
        /// Gps device times out
        /// </summary>
        TIME_OUT = 10,

        /// <summary>
        /// unknown NMEA data
        /// </summary>
        UNKNOWN = 11,

        /// <summary>
        /// Fix lost
        /// </summary>
        FIX_LOST = 12,

        /// <summary>
        /// Fix acquired
        /// </summary>
        FIX_AQUIRED = 13
    }

    /// <summary>
    /// Represents a method that can send invoking calls with parameters
    /// <br></br>
    /// Used by GPSHandlers to invoke the GPS event notifications to the owner
    /// </summary>
    delegate void MethodCallInvoker(object[] o);

}
