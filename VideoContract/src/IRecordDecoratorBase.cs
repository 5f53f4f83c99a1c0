/*
 * Base for decorators around a recorder: it wraps another IRecord and forwards every member,
 * including both StopRecord overloads and the two events, to that instance. Subclasses override
 * single members and call base to reach the wrapped recorder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;

namespace VideoContract
{
    public abstract class IRecordDecoratorBase : IRecord
    {
        /// <summary>
        /// It is readonly and checked for null in the constructor, so every forwarding member can
        /// use it without a check of its own.
        /// </summary>
        private readonly IRecord _record;
        

        /// <summary>
        /// Protected because the class is abstract; only subclasses pass in the recorder to wrap.
        /// </summary>
        protected IRecordDecoratorBase(IRecord record)
        {
            if (record == null)
                throw new ArgumentNullException("record");

            _record = record;
        }

        #region IRecord Member

        /// <summary>
        /// Each property reads the wrapped recorder's value on every access; nothing is cached.
        /// </summary>
        public virtual int VideoWidthRecord
        {
            get { return _record.VideoWidthRecord; }
        }

        public virtual int VideoHeightRecord
        {
            get { return _record.VideoHeightRecord; }
        }

        public virtual bool IsRecording
        {
            get { return _record.IsRecording; }
        }

        public virtual int FrameRate
        {
            get { return _record.FrameRate; }
        }

        public virtual double FileSizeMB
        {
            get { return _record.FileSizeMB; }
        }

        public virtual long FileSizeBytesFromSinkFilter
        {
            get { return _record.FileSizeBytesFromSinkFilter; }
        }

        public virtual long FileSizeBytes
        {
            get { return _record.FileSizeBytes; }
        }

        public virtual void CloseRecord()
        {
            _record.CloseRecord();
        }

        public virtual long GetFrameNr()
        {
            return _record.GetFrameNr();
        }

        /// <summary>
        /// The map is passed on as the same reference, so the inner recorder and the caller share
        /// one mapped-buffer object.
        /// </summary>
        public virtual void InitRecord(VideoContainerFormat videoContainerFormat, VideoFrameFormat videoFrameFormat, VideoQuality aVideoQuality, int autopause, Brush backgroundBrush, Brush foregroundBrush, Map map)
        {
            _record.InitRecord(videoContainerFormat, videoFrameFormat, aVideoQuality, autopause, backgroundBrush, foregroundBrush, map);
        }

        public virtual void PauseRecord()
        {
            _record.PauseRecord();
        }

        /// <summary>
        /// This overload and the parameterless StopRecord below are forwarded separately, each to
        /// the matching inner overload.
        /// </summary>
        public virtual void StopRecord(bool setEndOfStream)
        {
            _record.StopRecord(setEndOfStream);
        }

        public virtual void ClearFilterFileSinkFileName()
        {
            _record.ClearFilterFileSinkFileName();
        }

        public virtual void ResetAutoPause()
        {
            _record.ResetAutoPause();
        }

        public virtual void UpdateAutoPauseZeit(int autoPause)
        {
            _record.UpdateAutoPauseZeit(autoPause);
        }

        /// <summary>
        /// Handlers are stored on the wrapped recorder's event, so that recorder raises them
        /// directly, and removing them through the decorator detaches them there.
        /// </summary>
        public virtual event EventAutoPauseIn AutoPauseIn
        {
            add { _record.AutoPauseIn += value; }
            remove { _record.AutoPauseIn -= value; }
        }

        public virtual event EventFrameNrChanged FrameNrChanged
        {
            add { _record.FrameNrChanged += value; }
            remove { _record.FrameNrChanged -= value; }
        }

        public virtual void SetFileName(string fileName, long lastFrameNr)
        {
            _record.SetFileName(fileName, lastFrameNr);
        }

        public virtual void SetFrameChanged()
        {
            _record.SetFrameChanged();
        }

        public virtual void SetFrameNr(long frameNr)
        {
            _record.SetFrameNr(frameNr);
        }

        public virtual void StartRecord()
        {
            _record.StartRecord();
        }

        public virtual void StopRecord()
        {
            _record.StopRecord();
        }

        public virtual void StopRecordEasy()
        {
            _record.StopRecordEasy();
        }

        #endregion
    }
}
