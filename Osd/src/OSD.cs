/*
 * Composes the overlay drawn onto each video frame out of separate overlay elements, each kept in
 * its own field and also in a shared list that is used for rescaling and bulk clearing. Callers
 * set colours, scale and frame rate first, then create elements through the Add methods, feed them
 * values through the Set methods, and call DrawOsdObjects once per frame with the frame number and
 * the mode. Record (and Live) mode draws only elements marked NurBeiAufnahme, while Transform and
 * PlayWithPreview draw only those marked ImmerSichtbar, and every mode begins with a phase that
 * shows only the overview. Timed findings are held in frame-keyed lists, which drive both the
 * findings text and the material element.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VideoContract;
using PeripherieBus.Contract;
using System.Windows.Media.Media3D;

namespace Osd
{
    /// <summary>
    /// Holds at most one instance per element type. Each Add method takes the previous instance out
    /// of the list and disposes it before the new one is built, so a caller can re-add an element
    /// to change its position or layout.
    /// </summary>
    public class OSD : IOsd
    {

        #region Felder

        /// <summary>
        /// Each element field stays null until its Add method runs. Drawing code and most Set
        /// methods check for null and quietly skip an element that is missing.
        /// </summary>
        private OsdDateNow _osdDateNow = null;
        private OsdTimeNow _osdTimeNow = null;
        private OsdRecordTime _osdRecordTime = null;
        private OsdStationierung _osdStationierung = null;
        private OsdLeitungBezeichnung _osdLeitungBezeichnung = null;
        private OsdFeststellungText _osdFeststellungText = null;
        private OsdFrameNr _osdFrameNr = null;
        private OsdNeigung _osdNeigung = null;
        private OsdText _osdTvBesatzung = null;
        private OsdText _osdKanalart = null;
        private OsdText _osdWetter = null;
        private OsdText _osdAuftragnehmer = null;
        private OsdText _osdOrtStadt = null;
        private OsdText _osdStrasse = null;
        private OsdSchwenkkopfUhr _osdSchwenkkopfUhr = null;
        private OsdInnendruck _osdInnendruck = null;
        private OsdDurchmesser _osdDurchmesser = null;
        private OsdMaterial _osdMaterial = null;
        private OsdFließrichtung _osdFließrichtung = null;
        private OsdFirmenLogo _osdFirmenLogo = null;
        private OsdKameraLogo _osdKameraLogo = null;
        private OsdÜbersicht _osdÜbersicht = null;
        /// <summary>
        /// Number of frames during which Record mode shows only the overview. The value 125 matches
        /// what SetLiveEmpty5Seconds(true) computes at the default rate of 25 frames per second.
        /// </summary>
        private int _emptyFrame = 125;
        /// <summary>
        /// Frame number from the most recent DrawOsdObjects call. It is stored even while the
        /// overlay is disabled.
        /// </summary>
        private long _lastFrameNr = 0;
        /// <summary>
        /// These brushes and the colour id are handed to each element when it is created. SetColors
        /// changes only these fields, so elements created earlier keep the brushes they already
        /// have.
        /// </summary>
        private Brush _backgroundBrush = null;
        private Brush _foregroundBrush = null;
        private int _osdFarbenId = 0;
        /// <summary>
        /// Scale factors handed to element constructors and pushed to existing elements by
        /// UpdateScale_OSD. With the parameterless constructor both stay 0 until UpdateScale_OSD is
        /// called.
        /// </summary>
        private double _scaleX_OSD = 0;
        private double _scaleY_OSD = 0;
        /// <summary>
        /// Redraw flag passed to most Zeichne calls in Record mode. ForceUpdateOSD sets it, and it
        /// stays in effect until changed again.
        /// </summary>
        private bool _forceUpdateOsd = false;
        /// <summary>
        /// Every live element, used by UpdateScale_OSD and ClearAllOsds. The list object itself is
        /// also the lock that guards additions and removals.
        /// </summary>
        private List<OsdBase> _alleOsds = new List<OsdBase>();
        /// <summary>
        /// Findings whose key is a frame number and whose value is the text to show. The list
        /// passed to SetFeststellungen is stored by reference, so the removals made in
        /// DrawOSD_Feststellungen change the caller's list.
        /// </summary>
        private List<System.Collections.DictionaryEntry> _feststellungen = null;
        /// <summary>
        /// Entries whose value is a FeststellungInfo. Those with SonderEigenschaftNr 17 supply the
        /// text shown by the material element in Transform and preview playback.
        /// </summary>
        private List<System.Collections.DictionaryEntry> _feststellungenSondereigenschaft = null;
        /// <summary>
        /// Turns seconds into frame counts for the overview phase and the findings windows; for
        /// example, 5 seconds at 25 fps gives 125 frames.
        /// </summary>
        private double _framesPerSecond = 25.0;
        private string _foundFeststellungstext = "";
        /// <summary>
        /// The finding chosen for the current frame, or null when none applies. It is cleared again
        /// as soon as it has been handed to the findings element, so it never carries over to a
        /// later frame.
        /// </summary>
        private System.Collections.DictionaryEntry? _entry = null;
        private OsdText _osdUntersuchungsnummer = null;
        private OsdText _osdVideoInfoText = null;
        #endregion


        #region Eigenschaften

        /// <summary>
        /// When false, DrawOsdObjects draws nothing but still records the frame number.
        /// </summary>
        public bool IsOSDEnabled { get; set; } = true;

        private int EmptyFrame
        {
            get { return _emptyFrame; }
            set { _emptyFrame = value; }
        }


        /// <summary>
        /// Reads and writes _osdStationierung without a null check, so AddStationierung has to run
        /// before this property is used.
        /// </summary>
        public bool FreezeStationierung
        {
            get { return _osdStationierung.FreezeStationierung; }
            set { _osdStationierung.FreezeStationierung = value; }
        }

        /// <summary>
        /// Stift für den Füllvorgang.
        /// </summary>
        protected Brush fillBrush = Brushes.White;
        /// <summary>
        /// Stift für den Füllvorgang zugriff.
        /// </summary>
        public Brush FillBrush { get { return fillBrush; } set { fillBrush = value; } }

        public double ScaleY_OSD { get { return _scaleY_OSD; } }
        /// <summary>
        /// Groesse.
        /// </summary>
        public double ScaleX_OSD { get { return _scaleX_OSD; } }
        #endregion

        #region OSD Eigenschaften

        /// <summary>
        /// The setter is private, and AddDateNow is the only code that replaces this element.
        /// </summary>
        public OsdDateNow OsdDateNow
        {
            get { return _osdDateNow; }
            private set { _osdDateNow = value; }
        }

        /// <summary>
        /// Disposes and removes every element whose OsdItem language key is not listed in
        /// ausnahmen; a null ausnahmen removes all of them. The list is walked from the end so that
        /// RemoveAt does not shift the indices still to be visited. Only the list is cleared: the
        /// element fields such as _osdTimeNow keep their references.
        /// </summary>
        public void ClearAllOsds(List<string> ausnahmen)
        {
            if (_alleOsds != null)
            {
                lock (_alleOsds)
                {
                    for (int i = _alleOsds.Count - 1; i >= 0; i--)
                    {
                        var item = _alleOsds?.ElementAt(i);
                        if (ausnahmen != null)
                        {
                            // An element without an OsdItem yields a null key. That key is looked
                            // up too, so a null entry in ausnahmen keeps such elements.
                            if (ausnahmen.Contains(item?.OsdItem?.SprachSchlüssel))
                                continue;
                        }
                        if (item != null)
                        {
                            item.Dispose();

                            int alleOsdsCount = _alleOsds?.Count ?? 0;
                            int index = alleOsdsCount - 1;

                            if (alleOsdsCount > 0 && index >= 0 && index < alleOsdsCount)
                            {
                                _alleOsds?.RemoveAt(i);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Per-frame entry point. In Record and Transform, findings that have come due are moved
        /// into the findings element before anything is drawn, so a finding that starts at this
        /// frame already appears on it. PlayWithPreview picks its findings by time window inside
        /// its own method instead.
        /// </summary>
        public void DrawOsdObjects(Graphics g, long aktFrameNr, SampleGrabberOSD.SampleGrabberModus modus, string infoText)
        {
            if (IsOSDEnabled)
            {
                // Live frames are the frames that get recorded, so they are drawn like Record.
                if (modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Record || modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Live)
                {
                    DrawOSD_Feststellungen(g, aktFrameNr);
                    DrawOSDMode_RECORD(g, aktFrameNr);
                }
                else if (modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Transform)
                {
                    DrawOSD_Feststellungen(g, aktFrameNr);
                    DrawOSDMode_Transform(g, aktFrameNr, infoText);
                }
                else if (modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.PlayWithPreview)
                {
                    DrawOSDMode_PlayWithPreview(g, aktFrameNr, infoText);
                }
            }
            // Stored outside the enabled check, so the last frame number stays current even while
            // nothing is drawn.
            _lastFrameNr = aktFrameNr;
        }

        /// <summary>
        /// Takes every finding whose frame key is at or below the current frame. Each one is
        /// removed from the list, and i is stepped back so the entry that slides into the freed
        /// slot is not skipped. If several come due at once, the last one handled is shown; with
        /// keys 100 and 120 reached at frame 130, both are removed and the text of 120 appears.
        /// Once consumed, a finding cannot reappear after seeking backwards.
        /// </summary>
        private void DrawOSD_Feststellungen(Graphics g, long aktFrameNr)
        {
            if (_feststellungen != null)
            {
                for (int i = 0; i < _feststellungen.Count; i++)
                {
                    System.Collections.DictionaryEntry entry = _feststellungen[i];
                    // Int32.Parse works on the key's string form and throws if that text is not an
                    // integer.
                    if (Int32.Parse(entry.Key.ToString()) <= aktFrameNr)
                    {
                        _entry = entry;
                        if (_foundFeststellungstext == "")
                            _foundFeststellungstext = _entry.Value.ToString();
                        else
                            _foundFeststellungstext = Environment.NewLine + _entry.Value.ToString();
                        _feststellungen.Remove(entry);
                        i--;
                    }
                }
            }

            if (_entry.HasValue)
            {
                // Countdown length in seconds: the findings element's Sec, or 5 when no findings
                // element exists. In that case SetFeststellungText returns at once anyway.
                int sec = 5;
                if (_osdFeststellungText != null)
                    sec = _osdFeststellungText.Sec;

                SetFeststellungText(_entry.Value.Value.ToString(), sec);
                _entry = null;
                _foundFeststellungstext = "";
            }
        }

        /// <summary>
        /// During the first five seconds of playback, meaning frames below _framesPerSecond * 5 (0
        /// to 124 at 25 fps), only the overview is drawn, and it is flagged as a preview. After
        /// that, the finding to show is chosen by a time window and the list is left untouched, so
        /// seeking backwards shows earlier findings again.
        /// </summary>
        private void DrawOSDMode_PlayWithPreview(Graphics g, long aktFrameNr, string infoText)
        {
            if (_osdÜbersicht != null && _osdÜbersicht.OsdItem != null && aktFrameNr < (_framesPerSecond * 5))
            {
                if (_osdÜbersicht.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdÜbersicht.IsPreview = true;
                    _osdÜbersicht.Zeichne(g, true);
                }
            }
            else
            {
                // Cleared first so a finding chosen on an earlier frame does not linger when no
                // window matches on this one.
                _entry = null;


                if (_feststellungen != null)
                {
                    int sec = 5;
                    if (_osdFeststellungText != null)
                        sec = _osdFeststellungText.Sec;

                    foreach (System.Collections.DictionaryEntry entry in _feststellungen)
                    {
                        int frameNr = Int32.Parse(entry.Key.ToString());
                        // A finding is visible from its frame up to frameNr + fps * sec inclusive;
                        // with a key of 1000, 25 fps and 5 seconds, that is frames 1000 to 1125.
                        // The loop stops at the first match, so where windows overlap, the entry
                        // earlier in the list wins.
                        if (aktFrameNr >= frameNr && aktFrameNr <= frameNr + (_framesPerSecond * sec))
                        {
                            _entry = entry;
                            if (_foundFeststellungstext == "")
                            {
                                _foundFeststellungstext = _entry.Value.ToString();
                                break;
                            }
                            else
                            {
                                _foundFeststellungstext = Environment.NewLine + _entry.Value.ToString();
                                break;
                            }

                        }
                    }
                }

                if (_entry.HasValue)
                {
                    string text = _entry.Value.Value.ToString();
                    // Shown without a countdown, because visibility here comes from re-checking
                    // the window on every frame. HideFeststellungText clears the text on the first
                    // frame with no match.
                    SetFeststellungText(text);
                    _entry = null;
                    _foundFeststellungstext = "";
                }
                else
                {
                    HideFeststellungText();
                }


                // From here on, only elements marked ImmerSichtbar are drawn, and each receives
                // the caller's infoText before drawing.
                if (_osdLeitungBezeichnung != null && _osdLeitungBezeichnung.OsdItem != null && _osdLeitungBezeichnung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdLeitungBezeichnung.InfoText = infoText;
                    _osdLeitungBezeichnung.Zeichne(g, false);
                }

                if (_osdFeststellungText != null && _osdFeststellungText.OsdItem != null && _osdFeststellungText.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    // The findings element gets infoText through its Zeichne overload instead of
                    // the InfoText property.
                    _osdFeststellungText.Zeichne(g, infoText);
                }

                if (_osdOrtStadt != null && _osdOrtStadt.OsdItem != null && _osdOrtStadt.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdOrtStadt.InfoText = infoText;
                    _osdOrtStadt.Zeichne(g, false);
                }

                if (_osdStrasse != null && _osdStrasse.OsdItem != null && _osdStrasse.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdStrasse.InfoText = infoText;
                    _osdStrasse.Zeichne(g, false);
                }

                if (_osdAuftragnehmer != null && _osdAuftragnehmer.OsdItem != null && _osdAuftragnehmer.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdAuftragnehmer.InfoText = infoText;
                    _osdAuftragnehmer.Zeichne(g, false);
                }

                if (_osdTvBesatzung != null && _osdTvBesatzung.OsdItem != null && _osdTvBesatzung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdTvBesatzung.InfoText = infoText;
                    _osdTvBesatzung.Zeichne(g, false);
                }
                if (_osdUntersuchungsnummer != null && _osdUntersuchungsnummer.OsdItem != null && _osdUntersuchungsnummer.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdUntersuchungsnummer.InfoText = infoText;
                    _osdUntersuchungsnummer.Zeichne(g, false);
                }
                if (_osdVideoInfoText?.OsdItem != null && _osdVideoInfoText.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdVideoInfoText.InfoText = infoText;
                    _osdVideoInfoText.Zeichne(g, false);
                }

                // The material is the text of the last entry with SonderEigenschaftNr 17 whose
                // frame has been reached. If the first entry has that number, its text also
                // applies before its frame. With entries (100, A) and (500, B), frames 50 and 300
                // give A and frame 600 gives B. Without any such entry the material is empty. The
                // result depends on ascending frame order, which RemoveOrAddEintrag keeps.
                if (_osdMaterial?.OsdItem != null && _osdMaterial.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    string material = "";
                    if (_feststellungenSondereigenschaft != null)
                    {
                        for (int i = 0; i < _feststellungenSondereigenschaft.Count; i++)
                        {
                            System.Collections.DictionaryEntry entry = _feststellungenSondereigenschaft[i];
                            // Entries whose value is not a FeststellungInfo, such as plain
                            // strings, are skipped.
                            FeststellungInfo entryValue = entry.Value as VideoContract.FeststellungInfo;
                            if (entryValue != null)
                            {
                                if (entryValue?.SonderEigenschaftNr == 17)
                                {
                                    if (i == 0)
                                    {
                                        material = entryValue.Text;
                                    }
                                    int frameNr = Int32.Parse(entry.Key.ToString());
                                    if (aktFrameNr >= frameNr)
                                    {
                                        material = entryValue.Text;
                                    }
                                }
                            }
                        }
                    }
                    // Overwrites any value set through SetMaterial, on every frame drawn in this
                    // mode.
                    _osdMaterial.Material = material;
                    _osdMaterial.InfoText = infoText;
                    _osdMaterial.Zeichne(g, true);
                }
            }
        }

        /// <summary>
        /// Follows the same layout as preview playback, with two differences: the overview is drawn
        /// without the preview flag, and no finding is chosen here, because DrawOSD_Feststellungen
        /// has already set the text with its countdown before this method runs.
        /// </summary>
        private void DrawOSDMode_Transform(Graphics g, long aktFrameNr, string infoText)
        {
            if (_osdÜbersicht != null && _osdÜbersicht.OsdItem != null && aktFrameNr < (_framesPerSecond * 5))
            {
                if (_osdÜbersicht.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdÜbersicht.Zeichne(g, false);
                }
            }
            else
            {
                // The line name and findings elements are drawn here without setting InfoText; the
                // other text elements receive infoText as in preview playback.
                if (_osdLeitungBezeichnung != null && _osdLeitungBezeichnung.OsdItem != null && _osdLeitungBezeichnung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdLeitungBezeichnung.Zeichne(g, false);
                }

                if (_osdFeststellungText != null && _osdFeststellungText.OsdItem != null && _osdFeststellungText.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdFeststellungText.Zeichne(g, false);
                }

                if (_osdOrtStadt != null && _osdOrtStadt.OsdItem != null && _osdOrtStadt.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdOrtStadt.InfoText = infoText;
                    _osdOrtStadt.Zeichne(g, false);
                }

                if (_osdStrasse != null && _osdStrasse.OsdItem != null && _osdStrasse.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdStrasse.InfoText = infoText;
                    _osdStrasse.Zeichne(g, false);
                }

                if (_osdAuftragnehmer != null && _osdAuftragnehmer.OsdItem != null && _osdAuftragnehmer.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdAuftragnehmer.InfoText = infoText;
                    _osdAuftragnehmer.Zeichne(g, false);
                }

                if (_osdTvBesatzung != null && _osdTvBesatzung.OsdItem != null && _osdTvBesatzung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdTvBesatzung.InfoText = infoText;
                    _osdTvBesatzung.Zeichne(g, false);
                }
                if (_osdUntersuchungsnummer != null && _osdUntersuchungsnummer.OsdItem != null && _osdUntersuchungsnummer.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdUntersuchungsnummer.InfoText = infoText;
                    _osdUntersuchungsnummer.Zeichne(g, false);
                }
                if (_osdVideoInfoText?.OsdItem != null && _osdVideoInfoText.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    _osdVideoInfoText.InfoText = infoText;
                    _osdVideoInfoText.Zeichne(g, false);
                }
                // The material is worked out exactly as in DrawOSDMode_PlayWithPreview, including
                // the fallback to the first entry before its frame is reached.
                if (_osdMaterial?.OsdItem != null && _osdMaterial.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.ImmerSichtbar)
                {
                    string material = "";
                    if (_feststellungenSondereigenschaft != null)
                    {
                        for (int i = 0; i < _feststellungenSondereigenschaft.Count; i++)
                        {
                            System.Collections.DictionaryEntry entry = _feststellungenSondereigenschaft[i];

                            FeststellungInfo entryValue = entry.Value as VideoContract.FeststellungInfo;
                            if (entryValue != null)
                            {
                                if (entryValue?.SonderEigenschaftNr == 17)
                                {
                                    if (i == 0)
                                    {
                                        material = entryValue.Text;
                                    }
                                    int frameNr = Int32.Parse(entry.Key.ToString());
                                    if (aktFrameNr >= frameNr)
                                    {
                                        material = entryValue.Text;
                                    }
                                }
                            }
                        }
                    }

                    _osdMaterial.Material = material;
                    _osdMaterial.InfoText = infoText;
                    _osdMaterial.Zeichne(g, true);
                }
            }
        }

        /// <summary>
        /// Frames 1 to EmptyFrame - 1 show only the overview marked NurBeiAufnahme. Frame 0 and
        /// every frame from EmptyFrame onward draw the full overlay. With EmptyFrame at 125, frame
        /// 60 shows the overview and frame 125 the full set. SetLiveEmpty5Seconds(false) sets
        /// EmptyFrame to 0, so no frame shows the overview.
        /// </summary>
        private void DrawOSDMode_RECORD(Graphics g, long aktFrameNr)
        {
            if (aktFrameNr < this.EmptyFrame && aktFrameNr != 0)
            {
                if (_osdÜbersicht?.OsdItem != null && _osdÜbersicht.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdÜbersicht.Zeichne(g, false);
                }
            }
            else
            {
                // Only elements marked NurBeiAufnahme are drawn in this mode. Most receive
                // _forceUpdateOsd as their redraw flag, while the camera position, flow direction,
                // findings and logo elements always receive false.
                if (this.OsdDateNow != null && this.OsdDateNow.OsdItem != null && this.OsdDateNow.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    this.OsdDateNow.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdTimeNow != null && _osdTimeNow.OsdItem != null && _osdTimeNow.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdTimeNow.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdRecordTime != null && _osdRecordTime.OsdItem != null && _osdRecordTime.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    // Frame number and frame rate are refreshed on every frame before drawing, so
                    // the element always works from current values.
                    _osdRecordTime.Frame = aktFrameNr;
                    _osdRecordTime.FramesPerSecond = _framesPerSecond;
                    _osdRecordTime.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdTvBesatzung != null && _osdTvBesatzung.OsdItem != null && _osdTvBesatzung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdTvBesatzung.Zeichne(g, _forceUpdateOsd);
                }

                // Channel type and weather appear only in Record mode; neither playback mode draws
                // them.
                if (_osdKanalart != null && _osdKanalart.OsdItem != null && _osdKanalart.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdKanalart.Zeichne(g, _forceUpdateOsd);
                }
                if (_osdUntersuchungsnummer != null && _osdUntersuchungsnummer.OsdItem != null && _osdUntersuchungsnummer.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdUntersuchungsnummer.Zeichne(g, _forceUpdateOsd);
                }
                if (_osdVideoInfoText?.OsdItem != null && _osdVideoInfoText.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdVideoInfoText.Zeichne(g, _forceUpdateOsd);
                }
                if (_osdWetter != null && _osdWetter.OsdItem != null && _osdWetter.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdWetter.Zeichne(g, _forceUpdateOsd);
                }


                if (_osdAuftragnehmer != null && _osdAuftragnehmer.OsdItem != null && _osdAuftragnehmer.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdAuftragnehmer.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdOrtStadt != null && _osdOrtStadt.OsdItem != null && _osdOrtStadt.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdOrtStadt.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdStrasse != null && _osdStrasse.OsdItem != null && _osdStrasse.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdStrasse.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdSchwenkkopfUhr != null && _osdSchwenkkopfUhr.OsdItem != null && _osdSchwenkkopfUhr.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdSchwenkkopfUhr.Zeichne(g, false);
                }

                if (_osdStationierung != null && _osdStationierung.OsdItem != null && _osdStationierung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdStationierung.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdNeigung != null && _osdNeigung.OsdItem != null && _osdNeigung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdNeigung.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdInnendruck != null && _osdInnendruck.OsdItem != null && _osdInnendruck.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdInnendruck.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdMaterial != null && _osdMaterial.OsdItem != null && _osdMaterial.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdMaterial.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdDurchmesser != null && _osdDurchmesser.OsdItem != null && _osdDurchmesser.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdDurchmesser.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdFließrichtung != null && _osdFließrichtung.OsdItem != null && _osdFließrichtung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdFließrichtung.Zeichne(g, false);
                }

                if (_osdLeitungBezeichnung != null && _osdLeitungBezeichnung.OsdItem != null && _osdLeitungBezeichnung.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdLeitungBezeichnung.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdFeststellungText != null && _osdFeststellungText.OsdItem != null && _osdFeststellungText.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdFeststellungText.Zeichne(g, false);
                }

                if (_osdFrameNr != null && _osdFrameNr.OsdItem != null && _osdFrameNr.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdFrameNr.FrameNr = aktFrameNr;
                    _osdFrameNr.Zeichne(g, _forceUpdateOsd);
                }

                if (_osdFirmenLogo != null && _osdFirmenLogo.OsdItem != null && _osdFirmenLogo.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdFirmenLogo.Zeichne(g, false);
                }

                if (_osdKameraLogo != null && _osdKameraLogo.OsdItem != null && _osdKameraLogo.OsdItem.OsdSichtbarkeit == OsdSichtbarkeit.NurBeiAufnahme)
                {
                    _osdKameraLogo.Zeichne(g, false);
                }
            }
        }

        #endregion


        #region Methoden    

        /// <summary>
        /// Replaces the element: the old one is taken out of the list and disposed, then the new
        /// one is built with the current scale and brushes and added. A null osdItem only removes
        /// and disposes the old one.
        /// </summary>
        public void AddTimeNow(VideoContract.OsdItem osdItem)
        {
            if (_osdTimeNow != null)
            {
                AlleOsdsRemove(_osdTimeNow);
                _osdTimeNow.Dispose();
            }

            if (osdItem != null)
            {
                _osdTimeNow = new OsdTimeNow(osdItem, this._scaleX_OSD, this._scaleY_OSD);
                _osdTimeNow.FillBrush = this._backgroundBrush;
                _osdTimeNow.TextBrush = this._foregroundBrush;
                AlleOsdsAdd(_osdTimeNow);
            }
        }

        /// <summary>
        /// Unlike AddTimeNow and AddDateNow, this method builds the new element even when osdItem
        /// is null.
        /// </summary>
        public void AddRecordTime(VideoContract.OsdItem osdItem)
        {
            if (_osdRecordTime != null)
            {
                AlleOsdsRemove(_osdRecordTime);
                _osdRecordTime.Dispose();
            }

            _osdRecordTime = new OsdRecordTime(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdRecordTime.FillBrush = this._backgroundBrush;
            _osdRecordTime.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdRecordTime);
        }

        public void AddDateNow(VideoContract.OsdItem osdItem)
        {
            if (this.OsdDateNow != null)
            {
                AlleOsdsRemove(this.OsdDateNow);
                this.OsdDateNow.Dispose();
            }

            if (osdItem != null)
            { 
                this.OsdDateNow= new OsdDateNow(osdItem, this._scaleX_OSD, _scaleY_OSD);
                this.OsdDateNow.FillBrush = this._backgroundBrush;
                this.OsdDateNow.TextBrush = this._foregroundBrush;
                AlleOsdsAdd(this.OsdDateNow);
            }
        }


        /// <summary>
        /// Additions and removals take the lock on _alleOsds, the same lock ClearAllOsds holds, so
        /// they do not interleave with a bulk clear.
        /// </summary>
        private void AlleOsdsAdd(OsdBase item)
        {
            if (item != null)
            {
                lock (_alleOsds)
                {
                    _alleOsds.Add(item);
                }
            }
        }

        private void AlleOsdsRemove(OsdBase item)
        {
            if (item != null)
            {
                lock (_alleOsds)
                {
                    _alleOsds.Remove(item);
                }
            }
        }
        /// <summary>
        /// The distance value of the replaced element is handed to the new one, so re-adding the
        /// element keeps the current reading instead of starting again at 0. stringformat becomes
        /// the element's Formatierung.
        /// </summary>
        public void AddStationierung(VideoContract.OsdItem osdItem, string stringformat)
        {
            decimal lastAlteStationierung = 0;
            if (_osdStationierung != null)
            {
                lastAlteStationierung = _osdStationierung.Stationierung;
                AlleOsdsRemove(_osdStationierung);
                _osdStationierung.Dispose();
            }

            _osdStationierung = new OsdStationierung(osdItem, this._scaleX_OSD, this._scaleY_OSD, lastAlteStationierung);
            _osdStationierung.FillBrush = this._backgroundBrush;
            _osdStationierung.TextBrush = this._foregroundBrush;
            _osdStationierung.Formatierung = stringformat;
            AlleOsdsAdd(_osdStationierung);
        }

        public void SetStationierungVisibility(bool value)
        {
            if (_osdStationierung != null)
            {
                _osdStationierung.Visibility = value;
            }
        }

        /// <summary>
        /// Sets the same Visibility flag as SetOsdSchwenkkopfUhrVisibility.
        /// </summary>
        public void SetKameraRichtungVisibility(bool value)
        {
            if (_osdSchwenkkopfUhr != null)
            {
                _osdSchwenkkopfUhr.Visibility = value;
            }
        }

        public void AddNeigung(VideoContract.OsdItem osdItem)
        {
            if (_osdNeigung != null)
            {
                AlleOsdsRemove(_osdNeigung);
                _osdNeigung.Dispose();
            }

            _osdNeigung = new OsdNeigung(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdNeigung.FillBrush = this._backgroundBrush;
            _osdNeigung.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdNeigung);
        }

        /// <summary>
        /// The element's Sec is later read in all three modes as the display length, in seconds,
        /// for findings.
        /// </summary>
        public void AddFeststellungText(VideoContract.OsdItem osdItem, int sec)
        {
            if (_osdFeststellungText != null)
            {
                AlleOsdsRemove(_osdFeststellungText);
                _osdFeststellungText.Dispose();
            }

            _osdFeststellungText = new OsdFeststellungText(osdItem, sec, this._scaleX_OSD, _scaleY_OSD);
            _osdFeststellungText.FillBrush = this._backgroundBrush;
            _osdFeststellungText.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdFeststellungText);
        }

        public void AddLeitungsbezeichnung(VideoContract.OsdItem osdItem)
        {
            if (_osdLeitungBezeichnung != null)
            {
                AlleOsdsRemove(_osdLeitungBezeichnung);
                _osdLeitungBezeichnung.Dispose();
            }

            _osdLeitungBezeichnung = new OsdLeitungBezeichnung(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdLeitungBezeichnung.FillBrush = this._backgroundBrush;
            _osdLeitungBezeichnung.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdLeitungBezeichnung);
        }

        public void AddFrameNr(VideoContract.OsdItem osdItem)
        {
            if (_osdFrameNr != null)
            {
                AlleOsdsRemove(_osdFrameNr);
                _osdFrameNr.Dispose();
            }

            _osdFrameNr = new OsdFrameNr(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdFrameNr.FillBrush = this._backgroundBrush;
            _osdFrameNr.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdFrameNr);
        }

        public void AddTvBesatzung(VideoContract.OsdItem osdItem)
        {
            if (_osdTvBesatzung != null)
            {
                AlleOsdsRemove(_osdTvBesatzung);
                _osdTvBesatzung.Dispose();
            }

            _osdTvBesatzung = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdTvBesatzung.FillBrush = this._backgroundBrush;
            _osdTvBesatzung.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdTvBesatzung);
        }

        /// <summary>
        /// Channel type, weather, video info and examination number elements are added to and
        /// removed from _alleOsds directly, without going through AlleOsdsAdd and AlleOsdsRemove.
        /// </summary>
        public void AddKanalart(VideoContract.OsdItem osdItem)
        {
            if (_osdKanalart != null)
            {
                _alleOsds.Remove(_osdKanalart);
                _osdKanalart.Dispose();
            }

            _osdKanalart = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdKanalart.FillBrush = this._backgroundBrush;
            _osdKanalart.TextBrush = this._foregroundBrush;
            _alleOsds.Add(_osdKanalart);
        }

        public void AddWetter(VideoContract.OsdItem osdItem)
        {
            if (_osdWetter != null)
            {
                _alleOsds.Remove(_osdWetter);
                _osdWetter.Dispose();
            }

            _osdWetter = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdWetter.FillBrush = this._backgroundBrush;
            _osdWetter.TextBrush = this._foregroundBrush;
            _alleOsds.Add(_osdWetter);
        }

        public void AddVideoInfoText(VideoContract.OsdItem osdItem)
        {
            if (_osdVideoInfoText != null)
            {
                _alleOsds.Remove(_osdVideoInfoText);
                _osdVideoInfoText.Dispose();
            }

            _osdVideoInfoText = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdVideoInfoText.FillBrush = this._backgroundBrush;
            _osdVideoInfoText.TextBrush = this._foregroundBrush;
            _alleOsds.Add(_osdVideoInfoText);
        }

        public void AddUntersuchungsNummer(VideoContract.OsdItem osdItem)
        {
            if (_osdUntersuchungsnummer != null)
            {
                _alleOsds.Remove(_osdUntersuchungsnummer);
                _osdUntersuchungsnummer.Dispose();
            }

            _osdUntersuchungsnummer = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdUntersuchungsnummer.FillBrush = this._backgroundBrush;
            _osdUntersuchungsnummer.TextBrush = this._foregroundBrush;
            _alleOsds.Add(_osdUntersuchungsnummer);
        }


        public void AddAuftragnehmer(VideoContract.OsdItem osdItem)
        {
            if (_osdAuftragnehmer != null)
            {
                AlleOsdsRemove(_osdAuftragnehmer);
                _osdAuftragnehmer.Dispose();
            }

            _osdAuftragnehmer = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdAuftragnehmer.FillBrush = this._backgroundBrush;
            _osdAuftragnehmer.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdAuftragnehmer);
        }
        public void AddOrtStadt(VideoContract.OsdItem osdItem)
        {
            if (_osdOrtStadt != null)
            {
                AlleOsdsRemove(_osdOrtStadt);
                _osdOrtStadt.Dispose();
            }

            _osdOrtStadt = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdOrtStadt.FillBrush = this._backgroundBrush;
            _osdOrtStadt.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdOrtStadt);
        }

        public void AddStrasse(VideoContract.OsdItem osdItem)
        {
            if (_osdStrasse != null)
            {
                AlleOsdsRemove(_osdStrasse);
                _osdStrasse.Dispose();
            }

            _osdStrasse = new OsdText(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdStrasse.FillBrush = this._backgroundBrush;
            _osdStrasse.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdStrasse);
        }

        /// <summary>
        /// The old element is disposed only after the new one has replaced it in the field and in
        /// the list. No fill or text brush is assigned here, and showSchwenkwinkel goes straight to
        /// the constructor.
        /// </summary>
        public void AddPosKamera(VideoContract.OsdItem osdItem, bool showSchwenkwinkel = true)
        {
            OsdSchwenkkopfUhr dummy = _osdSchwenkkopfUhr;
            if (_osdSchwenkkopfUhr != null)
            {
                AlleOsdsRemove(_osdSchwenkkopfUhr);
            }
            _osdSchwenkkopfUhr = new OsdSchwenkkopfUhr(osdItem, this._scaleX_OSD, this._scaleY_OSD, showSchwenkwinkel);
            AlleOsdsAdd(_osdSchwenkkopfUhr);

            if (dummy != null)
            {
                dummy.Dispose();
            }
        }

        public void AddInnendruck(VideoContract.OsdItem osdItem)
        {
            if (_osdInnendruck != null)
            {
                AlleOsdsRemove(_osdInnendruck);
                _osdInnendruck.Dispose();
            }

            _osdInnendruck = new OsdInnendruck(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdInnendruck.FillBrush = this._backgroundBrush;
            _osdInnendruck.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdInnendruck);
        }

        public void AddDurchmesser(VideoContract.OsdItem osdItem)
        {
            if (_osdDurchmesser != null)
            {
                AlleOsdsRemove(_osdDurchmesser);
                _osdDurchmesser.Dispose();
            }

            _osdDurchmesser = new OsdDurchmesser(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdDurchmesser.FillBrush = this._backgroundBrush;
            _osdDurchmesser.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdDurchmesser);
        }

        public void AddMaterial(VideoContract.OsdItem osdItem)
        {
            if (_osdMaterial != null)
            {
                AlleOsdsRemove(_osdMaterial);
                _osdMaterial.Dispose();
            }

            _osdMaterial = new OsdMaterial(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            _osdMaterial.FillBrush = this._backgroundBrush;
            _osdMaterial.TextBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdMaterial);
        }

        /// <summary>
        /// Colours are applied only when both brushes are SolidBrush instances, because the
        /// element's SetColors takes SolidBrush arguments together with the colour id. As in
        /// AddPosKamera, the old element is disposed only after its replacement is in place.
        /// </summary>
        public void AddFließrichtung(VideoContract.OsdItem osdItem)
        {
            OsdFließrichtung dummy = _osdFließrichtung;
            if (_osdFließrichtung != null)
            {
                AlleOsdsRemove(_osdFließrichtung);
            }
            SolidBrush foregroundBrush = _foregroundBrush as SolidBrush;
            SolidBrush backgroundBrush = _backgroundBrush as SolidBrush;
            _osdFließrichtung = new OsdFließrichtung(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            if (foregroundBrush != null && backgroundBrush != null)
            {
                _osdFließrichtung.SetColors(foregroundBrush, backgroundBrush, this._osdFarbenId);
            }
            AlleOsdsAdd(_osdFließrichtung);

            if (dummy != null)
            {
                dummy.Dispose();
            }
        }

        /// <summary>
        /// Keeps the existing element and moves it to the new position instead of replacing it. It
        /// is put back into the list if something such as ClearAllOsds had removed it. PositionX
        /// and PositionY are truncated to int, and the colours are reapplied on both paths.
        /// </summary>
        public void UpdateFließrichtung(VideoContract.OsdItem osdItem)
        {
            if (_osdFließrichtung == null)
            {
                _osdFließrichtung = new OsdFließrichtung(osdItem, this._scaleX_OSD, this._scaleY_OSD);
                AlleOsdsAdd(_osdFließrichtung);
            }
            else
            {
                _osdFließrichtung.PosLeft = (int)osdItem.PositionX;
                _osdFließrichtung.PosTop = (int)osdItem.PositionY;
                _osdFließrichtung.OsdItem = osdItem;

                if (!_alleOsds.Contains(_osdFließrichtung))
                {
                    AlleOsdsAdd(_osdFließrichtung);
                }
            }
            SolidBrush foregroundBrush = _foregroundBrush as SolidBrush;
            SolidBrush backgroundBrush = _backgroundBrush as SolidBrush;
            if (foregroundBrush != null && backgroundBrush != null)
            {
                _osdFließrichtung.SetColors(foregroundBrush, backgroundBrush, this._osdFarbenId);
            }
        }

        /// <summary>
        /// Logo elements receive neither brush, only the scale.
        /// </summary>
        public void AddFirmenLogo(VideoContract.OsdItem osdItem)
        {
            if (_osdFirmenLogo != null)
            {
                AlleOsdsRemove(_osdFirmenLogo);
                _osdFirmenLogo.Dispose();
            }

            _osdFirmenLogo = new OsdFirmenLogo(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            AlleOsdsAdd(_osdFirmenLogo);
        }

        public void AddKameraLogo(VideoContract.OsdItem osdItem)
        {
            if (_osdKameraLogo != null)
            {
                AlleOsdsRemove(_osdKameraLogo);
                _osdKameraLogo.Dispose();
            }

            _osdKameraLogo = new OsdKameraLogo(osdItem, this._scaleX_OSD, this._scaleY_OSD);
            AlleOsdsAdd(_osdKameraLogo);
        }

        /// <summary>
        /// gesamtHöhe, startX and startYWertText go to the overview's constructor. Unlike the other
        /// elements, the overview receives the foreground brush through ForegroundBrush rather than
        /// TextBrush.
        /// </summary>
        public void AddÜbersicht(VideoContract.OsdItem osdItem, float gesamtHöhe, float startX, float startYWertText)
        {

            if (_osdÜbersicht != null)
            {
                AlleOsdsRemove(_osdÜbersicht);
                _osdÜbersicht.Dispose();
            }

            _osdÜbersicht = new OsdÜbersicht(osdItem, this._scaleX_OSD, this._scaleY_OSD, gesamtHöhe, startX, startYWertText);
            _osdÜbersicht.FillBrush = this._backgroundBrush;
            _osdÜbersicht.ForegroundBrush = this._foregroundBrush;
            AlleOsdsAdd(_osdÜbersicht);
        }

        public void SetTvBesatzung(string text)
        {
            if (_osdTvBesatzung != null)
            {
                _osdTvBesatzung.Text = text;
            }
        }

        public void SetAuftragnehmer(string text)
        {
            if (_osdAuftragnehmer != null)
            {
                _osdAuftragnehmer.Text = text;
            }
        }

        public void SetOrtStadt(string text)
        {
            if (_osdOrtStadt != null)
            {
                _osdOrtStadt.Text = text;
            }
        }

        public void SetStrasse(string text)
        {
            if (_osdStrasse != null)
            {
                _osdStrasse.Text = text;
            }
        }

        public void SetFließrichtung(bool? value)
        {
            if (_osdFließrichtung != null)
            {
                _osdFließrichtung.Fließrichtung = value;
            }
        }

        public void SetLeitungsbezeichnung(string text)
        {
            if (_osdLeitungBezeichnung != null)
            {
                _osdLeitungBezeichnung.LeitungBezeichnung = text;
            }
        }

        /// <summary>
        /// Also overwrites the visibility on the element's OsdItem, which decides the mode in which
        /// DrawOsdObjects draws it: ImmerSichtbar for playback and Transform, NurBeiAufnahme for
        /// Record.
        /// </summary>
        public void SetLeitungsbezeichnung(string text, OsdSichtbarkeit osdSichtbarkeit)
        {
            if (_osdLeitungBezeichnung != null)
            {
                if (_osdLeitungBezeichnung.OsdItem != null)
                {
                    _osdLeitungBezeichnung.OsdItem.OsdSichtbarkeit = osdSichtbarkeit;
                }
                _osdLeitungBezeichnung.LeitungBezeichnung = text;
            }
        }

        /// <summary>
        /// Shows the text with a countdown of sec seconds. DrawOSD_Feststellungen uses this in
        /// Record and Transform.
        /// </summary>
        public void SetFeststellungText(string text, int sec)
        {
            if (_osdFeststellungText == null) return;
            _osdFeststellungText.FeststellungText = text;
            _osdFeststellungText.SetDownCounterInSeconds(sec);
        }

        /// <summary>
        /// Keeps the text visible with no countdown until HideFeststellungText runs. Preview
        /// playback uses this because it re-checks on every frame.
        /// </summary>
        public void SetFeststellungText(string text)
        {
            if (_osdFeststellungText == null) return;
            _osdFeststellungText.ShowTextAllways = true;
            _osdFeststellungText.FeststellungText = text;
        }

        public void HideFeststellungText()
        {
            if (_osdFeststellungText != null)
            {
                _osdFeststellungText.ShowTextAllways = false;
                _osdFeststellungText.FeststellungText = "";
            }
        }

        public void SetStationierung(decimal stationierung)
        {
            if (_osdStationierung != null)
            {
                _osdStationierung.Stationierung = stationierung;
            }
        }

        public void SetNeigung(decimal neigung)
        {
            if (_osdNeigung != null)
            {
                _osdNeigung.Neigung = neigung;
            }
        }

        /// <summary>
        /// CamFlexHD is assigned only when the camera object is a KameraRenvenoCamFlexHD. For any
        /// other camera type, the CamFlexHD value assigned earlier stays on the element.
        /// </summary>
        public void SetKameraSchwenkDrehPos(IKameraSchwenkPos kameraSchwenkPos, KameraRenveno kameraRenveno)
        {
            if (_osdSchwenkkopfUhr != null)
            {
                _osdSchwenkkopfUhr.KameraSchwenkPos = kameraSchwenkPos;
                _osdSchwenkkopfUhr.KameraRenveno = kameraRenveno;
                var kameraFlexHD = kameraRenveno as KameraRenvenoCamFlexHD;
                if (kameraFlexHD != null)
                {
                    _osdSchwenkkopfUhr.CamFlexHD = kameraFlexHD;
                }
            }
        }

        public void SetInnendruck(IInnendruck innendruck)
        {
            if (_osdInnendruck != null)
            {
                _osdInnendruck.Innendruck = innendruck;
            }
        }

        public void SetFirmenLogo(Image image)
        {
            if (_osdFirmenLogo != null)
            {
                _osdFirmenLogo.FirmenLogo = image;
            }
        }

        public void SetKameraLogo(Image image)
        {
            if (_osdKameraLogo != null)
            {
                _osdKameraLogo.KameraLogo = image;
            }
        }

        /// <summary>
        /// pbNummer defaults to an empty string, so omitting it overwrites any PushBuddyNummer set
        /// earlier.
        /// </summary>
        public void SetÜbersicht(List<System.Collections.DictionaryEntry> liste, string pbNummer = "")
        {
            if (_osdÜbersicht != null)
            {
                _osdÜbersicht.Liste = liste;
                _osdÜbersicht.PushBuddyNummer = pbNummer;
            }
        }

        public void SetMaterial(string material)
        {
            if (_osdMaterial != null)
            {
                _osdMaterial.Material = material;
            }
        }

        /// <summary>
        /// Omitted optional arguments reset Durchmesser2 and OhneDN to null instead of keeping
        /// earlier values.
        /// </summary>
        public void SetDurchmesser(double durchmesser, double? durchmesser2 = null, bool?ohneDN=null)
        {
            if (_osdDurchmesser != null)
            {
                _osdDurchmesser.Durchmesser = durchmesser;
                _osdDurchmesser.Durchmesser2 = durchmesser2;
                _osdDurchmesser.OhneDN = ohneDN;
            }
        }

        /// <summary>
        /// Affects only elements created afterwards. Existing elements keep their brushes, except
        /// the flow direction element, which UpdateFließrichtung can recolour.
        /// </summary>
        public void SetColors(Brush backgroundBrush, Brush foregroundBrush, int osdFarbenId = 0)
        {
            this._foregroundBrush = foregroundBrush;
            this._backgroundBrush = backgroundBrush;
            this._osdFarbenId = osdFarbenId;
        }


        #endregion

        #region Konstruktoren

        /// <summary>
        /// Leaves both brushes null and both scales at 0. Elements created before SetColors and
        /// UpdateScale_OSD are called are built with those values.
        /// </summary>
        public OSD()
        {
        }

        public OSD(System.Drawing.Brush backgroundBrush, System.Drawing.Brush foregroundBrush, double scaleX_OSD, double scaleY_OSD)
        {
            _backgroundBrush = backgroundBrush;
            _foregroundBrush = foregroundBrush;
            _scaleX_OSD = scaleX_OSD;
            _scaleY_OSD = scaleY_OSD;
        }

        #endregion


        /// <summary>
        /// Converts five seconds to frames at the current rate and truncates the result: 25 fps
        /// gives 125 and 29.97 fps gives 149. Call SetFramesPerSecond first, because a later rate
        /// change does not recompute EmptyFrame.
        /// </summary>
        public void SetLiveEmpty5Seconds(bool value)
        {
            if (value)
            {
                this.EmptyFrame = (int)(_framesPerSecond * 5);
            }
            else
            {
                this.EmptyFrame = 0;
            }
        }



        public void CancelFreezeStationierung()
        {
            if (_osdStationierung != null)
                _osdStationierung.CancelFreezeStationierung();
        }


        public void SetOsdSchwenkkopfUhrVisibility(bool visibility)
        {
            if (_osdSchwenkkopfUhr != null)
            {
                _osdSchwenkkopfUhr.Visibility = visibility;
            }
        }

        /// <summary>
        /// Returns false when no camera position element exists.
        /// </summary>
        public bool GetOsdSchwenkkopfUhrVisibility()
        {
            bool visibility = false;
            if (_osdSchwenkkopfUhr != null)
            {
                visibility = _osdSchwenkkopfUhr.Visibility;
            }
            return visibility;
        }

        public void SetOsdInnendruckVisibility(bool isVisible)
        {
            if (_osdInnendruck != null)
            {
                _osdInnendruck.Visibility = isVisible;
            }
        }

        public void SetOsdNeigungVisibility(bool isVisible)
        {
            if (_osdNeigung != null)
            {
                _osdNeigung.Visibility = isVisible;
            }
        }



        /// <summary>
        /// The flag is read by Record-mode drawing on every frame until it is changed again.
        /// </summary>
        public void ForceUpdateOSD(bool force)
        {
            _forceUpdateOsd = force;
        }

        /// <summary>
        /// Stores the new factors for elements created later and pushes them to every existing
        /// element, iterating over a ToArray snapshot of the list. The overview also recomputes its
        /// left start positions after rescaling.
        /// </summary>
        public void UpdateScale_OSD(double scaleX_OSD, double scaleY_OSD)
        {
            _scaleX_OSD = scaleX_OSD;
            _scaleY_OSD = scaleY_OSD;

            foreach (OsdBase item in _alleOsds.ToArray())
            {
                if (item != null)
                {
                    item.ScaleX_OSD = _scaleX_OSD;
                    item.ScaleY_OSD = _scaleY_OSD;
                    item.UpdateScale_OSD();
                    if (item is OsdÜbersicht)
                    {
                        ((OsdÜbersicht)item).UpdateLeftStarts();
                    }
                }
            }
        }

        /// <summary>
        /// Takes effect from the next frame for the preview and Transform overview phases and for
        /// the findings windows; EmptyFrame is not recomputed.
        /// </summary>
        public void SetFramesPerSecond(double framesPerSecond)
        {
            _framesPerSecond = framesPerSecond;
        }

        /// <summary>
        /// Stores the list object itself. DrawOSD_Feststellungen removes entries from it as they
        /// come due, while preview playback only reads it.
        /// </summary>
        public void SetFeststellungen(List<System.Collections.DictionaryEntry> feststellungen)
        {
            _feststellungen = feststellungen;
        }

        public void SetSondereigenschaftFeststellungen(List<System.Collections.DictionaryEntry> feststellungen)
        {
            _feststellungenSondereigenschaft = feststellungen;
        }

        public void SetUntersuchungsnummer(string text)
        {
            if (_osdUntersuchungsnummer != null)
            {
                _osdUntersuchungsnummer.Text = text;
            }
        }

        public void SetVideoInfoText(string text)
        {
            if (_osdVideoInfoText != null)
            {
                _osdVideoInfoText.Text = text;
            }
        }

        public void SetKanalart(string value)
        {
            if (_osdKanalart != null)
            {
                _osdKanalart.Text = value;
            }
        }

        public void SetWetter(string value)
        {
            if (_osdWetter != null)
            {
                _osdWetter.Text = value;
            }
        }

        /// <summary>
        /// Replaces the text of an existing finding at frameNr. When sonderEigenschaftNr is 17 and
        /// sonderEigenschaftText is not empty, it also replaces the material entry at that frame.
        /// Nothing is added when no entry matches.
        /// </summary>
        public void UpdateFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText)
        {
            if (_feststellungen != null)
            {
                UpdateEintrag(text, frameNr, -1, null, _feststellungen);
            }

            if (_feststellungenSondereigenschaft != null && !string.IsNullOrEmpty(sonderEigenschaftText) && sonderEigenschaftNr == 17)
            {
                UpdateEintrag(text, frameNr, sonderEigenschaftNr, sonderEigenschaftText, _feststellungenSondereigenschaft);
            }
        }

        /// <summary>
        /// Only entries whose key is a boxed long are compared, so entries keyed by int or by
        /// string are never matched. The first match is replaced at the same index, which keeps the
        /// list order unchanged.
        /// </summary>
        private void UpdateEintrag(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText, List<System.Collections.DictionaryEntry> listeFeststellungen)
        {
            for (int i = 0; i < listeFeststellungen.Count; i++)
            {
                System.Collections.DictionaryEntry entry = listeFeststellungen[i];

                if (entry.Key is long)
                {
                    long feststellungsFrameNr = (long)entry.Key;
                    if (feststellungsFrameNr == frameNr)
                    {
                        listeFeststellungen.RemoveAt(i);
                        if (sonderEigenschaftNr == 17)
                        {
                            // In the material list the new value is a FeststellungInfo, which the
                            // material lookup reads through its as cast; the findings list keeps
                            // plain text.
                            listeFeststellungen.Insert(i, new System.Collections.DictionaryEntry(frameNr, new VideoContract.FeststellungInfo(sonderEigenschaftText, sonderEigenschaftNr)));
                        }
                        else
                        {
                            listeFeststellungen.Insert(i, new System.Collections.DictionaryEntry(frameNr, text));
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// With remove set to true, an entry at exactly frameNr is deleted; otherwise a new entry
        /// is inserted in frame order. Both lists are handled the same way, and the material list
        /// is handled only when sonderEigenschaftNr is 17.
        /// </summary>
        public void AddOrRemoveFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText, bool remove = false)
        {
            if (_feststellungen != null)
            {
                RemoveOrAddEintrag(text, frameNr, -1, null, _feststellungen, remove);
            }

            if (sonderEigenschaftNr == 17 && _feststellungenSondereigenschaft != null)
            {
                RemoveOrAddEintrag(text, frameNr, sonderEigenschaftNr, sonderEigenschaftText, _feststellungenSondereigenschaft, remove);
            }
        }

        /// <summary>
        /// indexValue ends at the last position that holds either a non-long key or a long key
        /// below frameNr, and the new entry goes directly after it. With keys 100 and 300 and a
        /// frameNr of 200, indexValue is 0 and the entry lands at index 1; with no smaller key it
        /// goes to index 0. existingIndex records the last exact match.
        /// </summary>
        private void RemoveOrAddEintrag(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText, List<System.Collections.DictionaryEntry> listeFeststellungen, bool remove)
        {
            int indexValue = -1;
            int existingIndex = -1;

            if (listeFeststellungen != null)
            {
                for (int i = 0; i < listeFeststellungen.Count; i++)
                {
                    System.Collections.DictionaryEntry entry = listeFeststellungen[i];

                    if (!(entry.Key is long))
                    {
                        indexValue = i;
                    }
                    else
                    {
                        long feststellungsFrameNr = (long)entry.Key;
                        if (feststellungsFrameNr == frameNr)
                        {
                            existingIndex = i;
                        }
                        else if (feststellungsFrameNr < frameNr)
                        {
                            indexValue = i;
                        }
                    }
                }
            }

            if (remove && existingIndex != -1)
            {
                listeFeststellungen.RemoveAt(existingIndex);
            }
            else if (!remove)
            {
                if (sonderEigenschaftNr == 17)
                {
                    listeFeststellungen.Insert(indexValue + 1, new System.Collections.DictionaryEntry(frameNr, new VideoContract.FeststellungInfo(sonderEigenschaftText, sonderEigenschaftNr)));
                }
                else
                {
                    listeFeststellungen.Insert(indexValue + 1, new System.Collections.DictionaryEntry(frameNr, text));
                }
            }
        }

        /// <summary>
        /// Calls _osdSchwenkkopfUhr without a null check, so AddPosKamera has to run first.
        /// </summary>
        public void SetCurrentPipeDirection(Vector3D? vector3D)
        {
            _osdSchwenkkopfUhr.SetCurrentPipeDirection(vector3D);
        }
    }
}
