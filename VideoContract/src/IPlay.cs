/*
 * Defines the contract for the video player. OpenPlayer prepares playback with colours, sample
 * grabber mode, video size, info text, frame rate and container format, using MPEG2 by default,
 * and ClosePlayer releases the player. In between, Play, Pause and Stop control playback,
 * CurrentPositionFrameNr and PlayRate move and pace it, and FrameChanged reports progress. The
 * player keeps its own OSD, filled through Add and Set methods that mirror IOsd, and its finding
 * texts are added, updated or removed by frame number. WaitForRender lets callers block until
 * rendering has finished, up to a timeout, before they start the next run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace VideoContract
{
    /// <summary>
    /// Allgemeine Schnittstelle für den Playerbereich
    /// </summary>
    public interface IPlay
    {
        /// <summary>
        /// Stellt einen Player für Wiedergabe ist ready zum abspiehlen eines Videos auf dem client ein (DShowWPFPlayer)
        /// </summary>
        /// <param name="videoPfad">Video-Pfad Manager, muss zwingend dem Frontend-Backend uebermittelt werden.</param>
        /// <param name="backgroundBrush"></param>
        /// <param name="foregroundBrush"></param>
        /// <param name="videoWidth"></param>
        /// <param name="videoHeight"></param>
        /// <param name="infoText"></param>
        /// <param name="framesPerSecond"></param>
        /// <param name="videoTyp"></param>
        void OpenPlayer(string videoPfad, Brush backgroundBrush, Brush foregroundBrush, SampleGrabberOSD.SampleGrabberModus sampleGrabberModus, int videoWidth, int videoHeight, string infoText, double framesPerSecond, VideoContainerFormat videoTyp = VideoContainerFormat.MPEG2);

        /// <summary>
        /// Schliesst den Player am Client
        /// </summary>
        void ClosePlayer();

        /// <summary>
        /// Playback controls; call them after OpenPlayer has set up the player.
        /// </summary>
        void Play();
        void Pause();
        void Stop();

        /// <summary>
        /// Übergibt ein Feststellungsliste an das Player-OSD
        /// </summary>
        /// <param name="feststellungen">ID, Text1, Text2, Text3, Text4, Text5, Text6, Text7, Text8, Text9, Text10, Text11, Text12, Text13</param>
        void SetFeststellungen(List<DictionaryEntry> feststellungen);

        /// <summary>
        /// Übergibt ein Liste mit Sondereigenschaften an das Player-OSD
        /// </summary>
        /// <param name="feststellungen">ID, Text1, Text2, Text3, Text4, Text5, Text6, Text7, Text8, Text9, Text10, Text11, Text12, Text13</param>
        void SetSondereigenschaftFeststellungen(List<DictionaryEntry> feststellungen);

        /// <summary>
        /// These are the same Add methods as in IOsd, applied to the player's own OSD. Each item
        /// gets its value from the matching Set method below.
        /// </summary>
        void AddTvBesatzung(OsdItem osdItem);
        void AddMaterial(OsdItem osdItem);
        void AddAuftragnehmer(OsdItem osdItem);
        void AddOrtStadt(OsdItem osdItem);
        void AddStrasse(OsdItem osdItem);
        void AddUntersuchungsNummer(OsdItem osdItem);
        void AddVideoInfoText(OsdItem osdItem);
        void AddLeitungsbezeichnung(OsdItem osdItem);
        /// <summary>
        /// seconds means the same as sec in IOsd.AddFeststellungText: how long the finding text
        /// stays on screen.
        /// </summary>
        void AddFeststellungText(OsdItem osdItem, int seconds);

        /// <summary>
        /// Like IOsd.AddÜbersicht, the caller supplies the total height, the start X and the Y
        /// where the value text starts.
        /// </summary>
        void AddÜbersicht(OsdItem osdItem, float gesamtHöhe, float startX, float startYWertText);

        void SetÜbersicht(List<DictionaryEntry> list, string pbNummer);

        void SetLeitungsbezeichnung(string name);

        void SetAuftragnehmer(string name);

        void SetOrtStadt(string name);

        void SetStrasse(string name);

        void SetTvBesatzung(string name);

        void SetMaterial(string material);

        /// <summary>
        /// This is spelled SetUntersuchungsNummer here but SetUntersuchungsnummer in IOsd, so
        /// callers that forward between the two need both spellings.
        /// </summary>
        void SetUntersuchungsNummer(string untersuchungNr);

        void SetVideoInfoText(string text);


        /// <summary>
        /// Unlike ILive.FrameChanged, which is a plain EventHandler, this event carries an int, the
        /// same type as CurrentPositionFrameNr.
        /// </summary>
        event Action<int> FrameChanged;


        /// <summary>
        /// Liefert immer die aktuell angezeigte Stelle des Bildes, auch während sich die 
        /// Kamera bewegt (liest dazu vom SampleGrabber)
        /// </summary>
        CroppedBitmap GetBitmapFrame();
        double Duration { get; }
        Image Image { set; }
        UserControl VideoMonitor { get; }
        /// <summary>
        /// The playback position is an int frame number, while findings and IRecord work with long
        /// frame numbers.
        /// </summary>
        int CurrentPositionFrameNr { get; set; }
        bool IsPlaying { get; }
        /// <summary>
        /// PlayRate is a double, so fractional playback speeds can be set.
        /// </summary>
        double PlayRate { get; set; }

        /// <summary>
        /// Übergibt dem Player-OSD eine neuen Feststellungstext (kann leer sein wenn mit
        /// dem Löschfeststellungsbutton die aktuell laufende Meldung beendet werden soll)
        /// </summary>
        /// <param name="text">Feststellungstext</param>
        /// <param name="frameNr">Framenummer</param>
        /// <param name="sonderEigenschaftNr">Sondereigenschaftsnummer</param>
        /// <param name="sonderEigenschaftText">Sondereigenschaftstext</param>
        void UpdateFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText);

        /// <summary>
        /// Fügt eine neue Feststellung in die Osd-Itemliste ein
        /// </summary>
        /// <param name="text">Feststellungstext</param>
        /// <param name="frameNr">Framenummer</param>
        /// <param name="sonderEigenschaftNr">Sondereigenschaftsnummer</param>
        /// <param name="sonderEigenschaftText">Sondereigenschaftstext</param>
        /// <param name="remove">Feststellung wird aus der Liste entfernt (nach bestimmter Zeit)</param>
        void AddOrRemoveFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText, bool remove = false);

        /// <summary>
        /// Wartet bis der SPOSD fertig ist (z.B. wenn SIM im Repeatmode durch ist)
        /// SPOSD hat tw. eine sehr lange Bearbeitungszeit, deswegen muss verhindert werden, 
        /// dass eine neue Sim gestartet wird, bevor das SPOSD nicht fertig ist
        /// </summary>
        /// <param name="millisecondsTimeout">Timeout</param>
        void WaitForRender(int millisecondsTimeout);
    }
}
