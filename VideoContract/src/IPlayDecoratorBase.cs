/*
 * Base for decorators around a video player: it wraps another IPlay and forwards every member one
 * to one to that inner instance. Subclasses override only the members whose behaviour they change
 * and call base to reach the wrapped player. Because the wrapped player may itself be a decorator,
 * decorators can be stacked, each one wrapping the next. The wrapped player is the only state, and
 * it is set once in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace VideoContract
{
    public abstract class IPlayDecoratorBase : IPlay
    {
        /// <summary>
        /// The wrapped player that receives every forwarded call; it may itself be another
        /// decorator.
        /// </summary>
        private IPlay _play;

        public IPlayDecoratorBase(IPlay play)
        {
            _play = play;
        }

        #region IPlay Members

        /// <summary>
        /// Default parameter values come from the declaration the compiler sees at the call site.
        /// The MPEG2 default here therefore applies only to calls made through this class or a
        /// subclass; a call through an IPlay reference uses the default declared there.
        /// </summary>
        public virtual void OpenPlayer(string videoPfad, Brush backgroundBrush, Brush foregroundBrush, SampleGrabberOSD.SampleGrabberModus sampleGrabberModus, int videoWidth, int videoHeight, string infoText, double framesPerSecond, VideoContainerFormat videoTyp = VideoContainerFormat.MPEG2)
        {
            _play.OpenPlayer(videoPfad, backgroundBrush, foregroundBrush, sampleGrabberModus, videoWidth, videoHeight, infoText, framesPerSecond, videoTyp);
        }

        public virtual void ClosePlayer()
        {
            _play.ClosePlayer();
        }

        /// <summary>
        /// Play, Pause and Stop are overridden by the frame-number decorator and the
        /// separate-thread decorator, which add their own handling before they reach the inner
        /// player through base.
        /// </summary>
        public virtual void Play()
        {
            _play.Play();
        }

        public virtual void Pause()
        {
            _play.Pause();
        }

        public virtual void Stop()
        {
            _play.Stop();
        }

        /// <summary>
        /// The list is passed on by reference, so the inner player works on the same instance the
        /// caller holds, and later changes by the caller are visible to it.
        /// </summary>
        public virtual void SetFeststellungen(List<DictionaryEntry> feststellungen)
        {
            _play.SetFeststellungen(feststellungen);
        }

        public virtual void SetSondereigenschaftFeststellungen(List<DictionaryEntry> feststellungen)
        {
            _play.SetSondereigenschaftFeststellungen(feststellungen);
        }

        public virtual void AddTvBesatzung(OsdItem osdItem)
        {
            _play.AddTvBesatzung(osdItem);
        }

        public virtual void AddAuftragnehmer(OsdItem osdItem)
        {
            _play.AddAuftragnehmer(osdItem);
        }

        public virtual void AddOrtStadt(OsdItem osdItem)
        {
            _play.AddOrtStadt(osdItem);
        }


        public virtual void AddStrasse(OsdItem osdItem)
        {
            _play.AddStrasse(osdItem);
        }

        public virtual void AddMaterial(OsdItem osdItem)
        {
            _play.AddMaterial(osdItem);
        }

        public virtual void AddVideoInfoText(OsdItem osdItem)
        {
            _play.AddVideoInfoText(osdItem);
        }

        public virtual void AddUntersuchungsNummer(OsdItem osdItem)
        {
            _play.AddUntersuchungsNummer(osdItem);
        }

        public virtual void AddLeitungsbezeichnung(OsdItem osdItem)
        {
            _play.AddLeitungsbezeichnung(osdItem);
        }

        public virtual void AddFeststellungText(OsdItem osdItem, int seconds)
        {
            _play.AddFeststellungText(osdItem, seconds);
        }

        public virtual void AddÜbersicht(OsdItem osdItem, float gesamtHöhe, float startX, float startYWertText)
        {
            _play.AddÜbersicht(osdItem, gesamtHöhe, startX, startYWertText);
        }

        public virtual void SetÜbersicht(List<DictionaryEntry> list, string pbNummer)
        {
            _play.SetÜbersicht(list, pbNummer);
        }

        public virtual void SetLeitungsbezeichnung(string name)
        {
            _play.SetLeitungsbezeichnung(name);
        }

        public virtual void SetUntersuchungsNummer(string untersuchungNr)
        {
            _play.SetUntersuchungsNummer(untersuchungNr);
        }

        public virtual void SetAuftragnehmer(string name)
        {
            _play.SetAuftragnehmer(name);
        }

        public virtual void SetOrtStadt(string name)
        {
            _play.SetOrtStadt(name);
        }

        public virtual void SetStrasse(string name)
        {
            _play.SetStrasse(name);
        }

        public virtual void SetTvBesatzung(string name)
        {
            _play.SetTvBesatzung(name);
        }

        public virtual void SetMaterial(string name)
        {
            _play.SetMaterial(name);
        }

        public virtual void SetVideoInfoText(string text)
        {
            _play.SetVideoInfoText(text);
        }

        public virtual CroppedBitmap GetBitmapFrame()
        {
            return _play.GetBitmapFrame();
        }

        /// <summary>
        /// Each property reads or writes the inner player's value on every access. Nothing is
        /// cached here, so a value reflects the inner player at the moment of the call.
        /// </summary>
        public virtual double Duration { get { return _play.Duration; } }

        public virtual bool IsPlaying { get { return _play.IsPlaying; } }

        /// <summary>
        /// Set-only: the image can be handed to the inner player but cannot be read back through
        /// the decorator.
        /// </summary>
        public virtual System.Windows.Controls.Image Image { set { _play.Image = value; } }

        public virtual UserControl VideoMonitor { get { return _play.VideoMonitor; } }

        /// <summary>
        /// Reads and writes both go straight to the inner player; subclasses override this to
        /// throttle frame changes or to move them to another thread.
        /// </summary>
        public virtual int CurrentPositionFrameNr { get { return _play.CurrentPositionFrameNr; } set { _play.CurrentPositionFrameNr = value; } }

        public virtual double PlayRate { get { return _play.PlayRate; } set { _play.PlayRate = value; } }

        public virtual void UpdateFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText)
        {
            _play.UpdateFeststellungstext(text, frameNr, sonderEigenschaftNr, sonderEigenschaftText);
        }

        public virtual void AddOrRemoveFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText, bool remove)
        {
            _play.AddOrRemoveFeststellungstext(text, frameNr, sonderEigenschaftNr, sonderEigenschaftText, remove);
        }

        /// <summary>
        /// Blocks for as long as the inner implementation blocks; the frame-number decorator's
        /// worker calls it with 150 ms after each queued frame change.
        /// </summary>
        public virtual void WaitForRender(int millisecondsTimeout)
        {
            _play.WaitForRender(millisecondsTimeout);
        }

        /// <summary>
        /// Handlers are attached to the inner player's event itself, so the inner player raises
        /// them directly with the frame number, and removing a handler through the decorator
        /// detaches it there.
        /// </summary>
        public virtual event Action<int> FrameChanged { add { _play.FrameChanged += value; } remove { _play.FrameChanged -= value; } }
        #endregion
    }
}
