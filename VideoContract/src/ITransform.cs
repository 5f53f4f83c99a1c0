/*
 * Declares a transform from a source to a target with container, frame and quality settings that
 * callers start and stop, with progress, warnings and completion reported through events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Drawing;
using Image = System.Windows.Controls.Image;

namespace VideoContract
{
    public interface ITransform
    {
        Image PreviewImage { set; }

        IOsd OsdRecord { get; }

        event EventGraphCompleted GraphCompleted;

        void SetupGraphTransform(String source, String target,
          VideoContainerFormat recordFormat,
          VideoContainerFormat exportFormat,
          VideoFrameFormat videoFrameFormat,
          VideoQuality quality,
          Brush backgroundBrush,
          Brush foregroundBrush,
          Boolean nachträglichEinblenden);

        void SetFeststellungen(List<DictionaryEntry> feststellungen);
        void SetSondereigenschaftFeststellungen(List<DictionaryEntry> feststellungenSondereigenschaft);

        void StartTransform();

        void StopTransform();

        TimeSpan FileTime { get; }

        TimeSpan FileTimeGesamt { get; }

        TimeSpan RunTime { get; }

        void StartTransform(Image image);

        event Action<Double> PercentFinishedChanged;

        event Action<String> WarningChanged;

        Boolean IsNVENC_Available { get; }

        /// <summary>
        /// Dispose is declared directly rather than through IDisposable, so a using statement works
        /// only if the implementer also implements IDisposable.
        /// </summary>
        void Dispose();
    }
}
