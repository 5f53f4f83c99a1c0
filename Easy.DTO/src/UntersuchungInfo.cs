/*
 * Serializable record of one session: storage path, video file name, a done flag, an optional
 * direction and the observable list of FeststellungInfo entries, plus the UntersuchungMode enum.
 */
using System;
using System.Collections.ObjectModel;

namespace Easy.DTO
{
    [Serializable]
    public class UntersuchungInfo
    {
        public string SpeicherPfad;
        public DateTime ErstellungsDatum;
        public string VideoDateiName;
        public Boolean UntersuchungFertig;
        /// <summary>
        /// Null means no direction was chosen.
        /// </summary>
        public bool? IsInFließrichtung;
        public ObservableCollection<FeststellungInfo> Feststellungen;
    }

    /// <summary>
    /// Zero is KEIN_VIDEO, so a default mode equals Stop; 5 and 6 exist only under their own names.
    /// </summary>
    public enum UntersuchungMode
    {
        KEIN_VIDEO = 0,
        RECORD = 1,
        PAUSE = 2,
        PLAY = 3,
        AUTOPAUSE = 4,
        // Namen, unter denen 007 den Modus setzt und abfragt
        Stop = KEIN_VIDEO,
        Start = RECORD,
        Pause = PAUSE,
        AutoPause = AUTOPAUSE,
        TASScanImageAndVideo = 5,
        TestBandScan = 6,
    }
}
