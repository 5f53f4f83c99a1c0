namespace renveFen.GPS
{
  

    public interface IGps
    {
     
        void Start();
        void Open();
        /// <summary>
        ///     Close gps device index
        /// </summary>
        void Close();

        /// <summary>
        ///     Gets a value indicating whether this instance is open.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is open; otherwise, <c>false</c>.
        /// </value>
        bool IsOpen { get; }

        /// <summary>
        ///     Gets the latitude.
        /// </summary>
        /// <value>
        ///     The latitude.
        /// </value>
        double Latitude { get; }

        /// <summary>
        ///     Gets the longitude.
        /// </summary>
        /// <value>
        ///     The longitude.
        /// </value>
        double Longitude { get; }
        double Altitude { get; }
        double UtmX { get; }
        double UtmY { get;  }
       
        bool SignalOk { get; }
    }
}
