/*
 * Serializable record of one entry: its kind, text, decimal position, optional angle and from/to
 * values, frame number and photo name; ToString returns only the text, so lists show that.
 */
using System;

namespace Easy.DTO
{
    [Serializable]
    public class FeststellungInfo
    {
        public FESTSTELLUNG_TYP FeststellungTyp;
        public string FeststellungText;
        public decimal Stationierung;
        public string FotoName;
        public double? Winkel;
        public int? VonUhrzeit;
        public int? BisUhrzeit;
        public long FrameNr;
        public DateTime ErstellungsDatum;
        public string Durchmesser;

        public override string ToString()
        {
            return FeststellungText;
        }
    }
}
