/*
 * Supplies fixed geometry and mode values for one camera model on top of KameraRenvenoHD, and
 * enables zoom when the camera is constructed.
 */
namespace PeripherieBus.Contract
{
    public class KameraRenvenoK28HD : KameraRenvenoHD, IKameraVerlaufsmessung
    {
        /// <summary>
        /// The empty setter discards assignments, so measuring mode reads as active whatever
        /// callers set.
        /// </summary>
        public override bool  IsVermessenModusAktiv { get => true; set { } }
        public override double FieldOfView          { get => 48.0d;}
        public override decimal StationierungOffsetVideoBild { get => 0.00M;}
        public override bool          IsChangeStationierungBlickwinkel       { get => false; }
        public override decimal       Kameralänge           { get => 0.108M; }
        public override decimal       KameraDurchmesser     { get => 0.027M; }
        public override decimal       OptikAbstandVomBoden  { get => 0.0135M; }

        public KameraRenvenoK28HD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie, ipAdresse)
        {
            // This runs after the base constructor, so it overrides any zoom value the base
            // assigns.
            IsZoomErlaubt = true;
        }
    }
}
