/*
 * Defines the contract for an on-screen display that is filled in two steps. Add methods take an
 * OsdItem for each kind of content, such as date, time, camera position, findings or logos, and
 * the matching Set methods take the current value for that content. DrawOsdObjects then renders
 * everything onto a GDI+ Graphics for a given frame number, sample grabber mode and info text, so
 * items and values must be in place before drawing. OsdInfo computes factors with the same names
 * as ScaleX_OSD and ScaleY_OSD, and they can be passed to UpdateScale_OSD.
 */
using PeripherieBus.Contract;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace VideoContract
{
    /// <summary>
    /// Methoden zur Anzeige des OSD
    /// </summary>
    public interface IOsd
    {
        /// <summary>
        /// Fügt das OSD-Item Datum hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddDateNow(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item Uhrzeit hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddTimeNow(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item Aufnahmezeit hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddRecordTime(OsdItem osdItem);

        /// <summary>
        /// Fügt ein Video-Informations-Text zum OSD hinzu
        /// zB. SPOS-Protokoll ID:Text ID1:Test2 ...
        /// </summary>
        /// <param name="osdItem"></param>
        void AddVideoInfoText(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item TvBesatzung hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddTvBesatzung(OsdItem osdItem);

        /// <summary>
        /// Fügt die Auftragnehmer-Info zum OSD hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddAuftragnehmer(OsdItem osdItem);

        /// <summary>
        /// Fügt den OSD-Item Ort/Stadt hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddOrtStadt(OsdItem osdItem);

        /// <summary>
        /// Fügt den OSD-Item Strasse hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddStrasse(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item PosKamera hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddPosKamera(OsdItem osdItem, bool showSchwenkwinkel = true);

        /// <summary>
        /// Fügt den Feststellungstext zum OSD hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        /// <param name="sec">Wie viele Sekunden lang soll der Text angezeigt werden</param>
        void AddFeststellungText(OsdItem osdItem, int sec);

        /// <summary>
        /// Fügt den Fließrichtungspfeil zum OSD hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddFließrichtung(OsdItem osdItem);

        /// <summary>
        /// Aktualisiert die Richtung des Liquid-Arrows im OSD abhängig von der Kameraausrichtung.
        /// </summary>
        void UpdateFließrichtung(OsdItem fließrichtung);

        /// <summary>
        /// Fügt das OSD-Item Leitungsbezeichnung hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddLeitungsbezeichnung(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item fortlaufenden Framenummer hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddFrameNr(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item Innendruck hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddInnendruck(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item Stationierung hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        /// <param name="stringFormat"></param>
        void AddStationierung(OsdItem osdItem, string stringFormat);

        /// <summary>
        /// Fügt das OSD-Item Neigung hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddNeigung(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item Firmenlogo hinzu
        /// </summary>
        /// <param name="osdItem"></param>
        void AddFirmenLogo(OsdItem osdItem);

        /// <summary>
        /// Fügt das OSD-Item Kameralogo hinzu
        /// </summary>
        /// <param name="kameraLogo"></param>
        void AddKameraLogo(OsdItem kameraLogo);

        /// <summary>
        /// Unlike the other Add methods, the overview item gets its layout from the caller: the
        /// total height, the start X, and the Y at which its value text starts.
        /// </summary>
        void AddÜbersicht(OsdItem osdItem, float gesamtHöhe, float startX, float startYWertText);


        /// <summary>
        /// Each of these Add methods pairs with a Set method: SetMaterial, SetDurchmesser,
        /// SetKanalart, SetWetter and SetUntersuchungsnummer. Note the lower-case n in the last
        /// one.
        /// </summary>
        void AddMaterial(OsdItem osdItem);

        void AddDurchmesser(OsdItem osdItem);

        void AddKanalart(OsdItem osdItem);

        void AddWetter(OsdItem osdItem);

        void AddUntersuchungsNummer(OsdItem osdItem);

        /// <summary>
        /// Zeichnet das OSD
        /// </summary>
        /// <param name="g"></param>
        /// <param name="aktFrameNr"></param>
        /// <param name="modus"></param>
        /// <param name="infoText"></param>
        void DrawOsdObjects(Graphics g, long aktFrameNr, SampleGrabberOSD.SampleGrabberModus modus, string infoText);

        /// <summary>
        /// Text setters for the items registered by AddTvBesatzung, AddAuftragnehmer, AddOrtStadt
        /// and AddStrasse.
        /// </summary>
        void SetTvBesatzung(string text);
        void SetAuftragnehmer(string text);
        void SetOrtStadt(string text);
        void SetStrasse(string text);

        /// <summary>
        /// The Innendruck value and the camera pan and turn position arrive as
        /// PeripherieBus.Contract objects, not as plain numbers.
        /// </summary>
        void SetInnendruck(IInnendruck innendruck);

        /// <summary>
        /// KameraRenveno is passed along with the pan position as a separate argument.
        /// </summary>
        void SetKameraSchwenkDrehPos(IKameraSchwenkPos kameraSchwenkPos, KameraRenveno kameraRenveno);

        /// <summary>
        /// sec means the same as in AddFeststellungText: how many seconds the text stays visible.
        /// </summary>
        void SetFeststellungText(string text, int sec);

        void SetLeitungsbezeichnung(string text);
        /// <summary>
        /// This overload also sets the OsdSichtbarkeit of the line label.
        /// </summary>
        void SetLeitungsbezeichnung(string text, OsdSichtbarkeit osdSichtbarkeit);

        /// <summary>
        /// The nullable flag has a third state, null, besides true and false, and callers can pass
        /// it on purpose.
        /// </summary>
        void SetFließrichtung(bool? value);

        /// <summary>
        /// Stationierung and Neigung arrive as decimal, so their decimal digits reach the format
        /// string given to AddStationierung without binary rounding.
        /// </summary>
        void SetStationierung(decimal stationierung);

        /// <summary>
        /// Only durchmesser is required. The second diameter and ohneDN default to null when they
        /// are left out.
        /// </summary>
        void SetDurchmesser(double durchmesser, double? durchmesser2 = null, bool? ohneDN = null);

        void SetMaterial(string material);

        void SetNeigung(decimal neigung);

        /// <summary>
        /// Logos are System.Drawing images here, not WPF Image controls, because this file imports
        /// System.Drawing and not System.Windows.Controls.
        /// </summary>
        void SetFirmenLogo(Image image);

        void SetKameraLogo(Image image);

        /// <summary>
        /// Overview entries are key/value pairs and are passed together with pbNummer.
        /// </summary>
        void SetÜbersicht(List<DictionaryEntry> liste, string pbNummer);

        /// <summary>
        /// The frame rate is a double, so fractional rates such as 29.97 can be passed.
        /// </summary>
        void SetFramesPerSecond(double framesPerSecond);

        void SetStationierungVisibility(bool value);

        void SetUntersuchungsnummer(string value);

        void SetVideoInfoText(string text);

        void SetKanalart(string text);

        void SetWetter(string text);


        void SetLiveEmpty5Seconds(bool value);

        /// <summary>
        /// The brushes are System.Drawing.Brush, the same type that ILive.InitLive and
        /// IPlay.OpenPlayer receive. osdFarbenId is passed along with them.
        /// </summary>
        void SetColors(Brush backgroundBrush, Brush foregroundBrush, int osdFarbenId = 0);

        void SetOsdNeigungVisibility(bool p);

        /// <summary>
        /// Only the SchwenkkopfUhr visibility has a getter. The other visibility setters can only
        /// be written, so callers must keep their own state.
        /// </summary>
        bool GetOsdSchwenkkopfUhrVisibility();
        void SetOsdSchwenkkopfUhrVisibility(bool p);
        void SetOsdInnendruckVisibility(bool p);

        /// <summary>
        /// To end a freeze, use CancelFreezeStationierung below together with this flag.
        /// </summary>
        bool FreezeStationierung { get; set; }

        /// <summary>
        /// Beendet das Einfrieren der Stationierung und holt die aktuelle Stationierung vom Zähler
        /// </summary>
        void CancelFreezeStationierung();

        double ScaleY_OSD { get; }

        double ScaleX_OSD { get; }

        /// <summary>
        /// The scale factors are read separately but written together, so X and Y change as a pair
        /// and only through this method.
        /// </summary>
        void UpdateScale_OSD(double scaleX_OSD, double scaleY_OSD);

        void ForceUpdateOSD(bool force);

        /// <summary>
        /// Turning the OSD on or off keeps the registered items, whereas ClearAllOsds below removes
        /// every item except those named in the exception list.
        /// </summary>
        bool IsOSDEnabled { get; set; }

        /// <summary>
        /// Entfernt alle OSDs, bis auf die Ausnahmen in der Ausnahmeliste
        /// </summary>
        void ClearAllOsds(List<string> ausnahmen);

        /// <summary>
        /// Aktuelle Rohrachse vom 3D Profi in durch OSD Skalierung veränderter Richtung
        /// </summary>
        /// <param name="vector3D">Blickrichtung in Weltkoordinaten</param>
        void SetCurrentPipeDirection(Vector3D? vector3D);
    }
}
