/*
 * Defines the contract for video recording. InitRecord sets the container, frame format, quality,
 * autopause, colours and the Map buffer. After that, SetFileName, StartRecord, PauseRecord and the
 * StopRecord variants drive the recording, and CloseRecord ends it. Frame counts and the autopause
 * countdown come back through the FrameNrChanged and AutoPauseIn events.
 */
using System.Drawing;

namespace VideoContract
{
    /// <summary>
    /// Allgemeine Schnittstelle für den Recordbereich (Untersuchung)
    /// </summary>
    public interface IRecord
    {
        /// <summary>
        /// Wird für eine OSD-Aktualisierung aufgerufen
        /// </summary>
        void SetFrameChanged();

        int VideoWidthRecord { get; }
        int VideoHeightRecord { get; }
        bool IsRecording { get; }
        int FrameRate { get; }

        double FileSizeMB { get; }
        long FileSizeBytes { get; }
        long FileSizeBytesFromSinkFilter { get; }

        /// <summary>
        /// The map can be a FakeMap that wraps an existing camera or bitmap buffer, because FakeMap
        /// derives from Map.
        /// </summary>
        void InitRecord(
            VideoContainerFormat videoContainerFormat,
            VideoFrameFormat videoFrameFormat, 
            VideoQuality aVideoQuality,
            int autopause, 
            Brush backgroundBrush, 
            Brush foregroundBrush, 
            Map map);

        void CloseRecord();

        void SetFileName(string fileName, long lastFrameNr);

        void StartRecord();
        void StopRecord();
        void StopRecordEasy();
        void PauseRecord();

        /// <summary>
        /// The frame count can be read with GetFrameNr and preset with SetFrameNr. It is a long,
        /// like the lastFrameNr passed to SetFileName.
        /// </summary>
        long GetFrameNr();

        void SetFrameNr(long frameNr);

        void ResetAutoPause();

        void ClearFilterFileSinkFileName();

        void StopRecord(bool setEndOfStream);

        void UpdateAutoPauseZeit(int autoPause);

        event EventAutoPauseIn AutoPauseIn;

        event EventFrameNrChanged FrameNrChanged;
    }
}
