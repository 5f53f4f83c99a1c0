/*
 * Holds the enum of sample grabber modes that IOsd.DrawOsdObjects and IPlay.OpenPlayer receive.
 */
namespace VideoContract
{
    public class SampleGrabberOSD
    {
        /// <summary>
        /// Der Modus des SampleGrabberOSD
        /// </summary>
        public enum SampleGrabberModus
        {
            /// <summary>
            /// NONE is 0, which is the value of an unset field of this enum type.
            /// </summary>
            NONE = 0,
            RECORD = 1,  // Aufnahmemodus
            TRANSFORM = 2,
            PLAY = 3,  // Abspielmodus
            PLAY_WITH_PREVIEW = 4,  // Abspielemodus mit anzeigen des Netzwerkstreams
            // Names the callers use (Osd.OSD, 006 SampleGrabberOSD, 021 live drawing)
            Record = RECORD,
            Transform = TRANSFORM,
            PlayWithPreview = PLAY_WITH_PREVIEW,
            Live = 5,  // Livebild (wird aufgenommen)
            Sync = 6,
            Video = 7,
            Audio = 8,
            Full = 9,
            Preview = 10
        }
    }
}
