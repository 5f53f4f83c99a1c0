/*
 * Backs an on-screen keyboard text entry with suggestions taken from a stored word list. The
 * constructor wires the keyboard's add, delete and finish events and stores the starting text so
 * Abbruch can restore it. TastaturLoaded must run before typing: it selects the whole text and
 * loads the stored entries for the group chosen from the tag. Every edit replaces the current
 * selection or the character before it and then filters the suggestions again. Choosing a
 * suggestion replaces the whole text. Ok reports the text and saves it back into the word list.
 */
using pelriRel;
using CamEasy.Festwortspeicher;
using CamEasy.TextBoxCustom;
using Easy.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CamEasy.ViewModels
{
    public class TextTastaturViewModel : UserControls.ScreenWithOverlay
    {
        private bool _canOk = true;
        private TextTastaturVM _textTastaturVM;
        private string _text;
        private int _caretIndex;
        private int _selectionStart;
        private int _selectionLength;
        private string _lastText;
        private string _infoText;
        /// <summary>
        /// When set, typed characters other than spaces are passed through
        /// Global.Hilfsklasse.EntferneIllegaleZeichen before they are inserted.
        /// </summary>
        private bool _entferneIllegaleZeichen;
        /// <summary>
        /// Its string form chooses the word-list group in GetGruppeFromTag.
        /// </summary>
        private object _tag;

        /// <summary>
        /// Null until TastaturLoaded fills it; every suggestion filter reads this list.
        /// </summary>
        private List<FestwortSpeicherEintragViewModel> _festwortspeicherEinträge;

        private FestwortSpeicherEintragViewModel _festwortspeicherSelectedItem;
        public FestwortSpeicherEintragViewModel FestwortspeicherSelectedItem
        {
            get
            {
                return _festwortspeicherSelectedItem;
            }
            set
            {
                // A non-null item replaces the whole text with its Bezeichnung, moves the caret to
                // the end and filters again; selecting the same item again does nothing.
                if (_festwortspeicherSelectedItem != value && value != null)
                {
                    _festwortspeicherSelectedItem = value;
                    NotifyOfPropertyChange(() => FestwortspeicherSelectedItem);

                    Text = value.Bezeichnung;
                    CaretIndex = Text.Length;
                    // Suggestions are the entries whose Bezeichnung contains the text, ignoring
                    // case; for example "str" matches "Hauptstraße".
                    FestwortspeicherVorschläge = _festwortspeicherEinträge.Where(w => w.Bezeichnung.ToLower().Contains(Text.ToLower()));
                }
                else if (value == null)
                {
                    _festwortspeicherSelectedItem = value;
                    NotifyOfPropertyChange(() => FestwortspeicherSelectedItem);
                }
            }
        }

        /// <summary>
        /// Holds a deferred LINQ query, so the filter reads Text again each time the view
        /// enumerates it.
        /// </summary>
        private IEnumerable<FestwortSpeicherEintragViewModel> _festwortspeicherVorschläge;
        public IEnumerable<FestwortSpeicherEintragViewModel> FestwortspeicherVorschläge
        {
            get { return _festwortspeicherVorschläge; }
            set
            {
                // Compares references; each edit assigns a new query object, so the view is
                // notified after every edit.
                if (_festwortspeicherVorschläge == value)
                {
                    return;
                }

                _festwortspeicherVorschläge = value;
                NotifyOfPropertyChange(nameof(FestwortspeicherVorschläge));
            }
        }

        public TextTastaturVM TextTastaturVM
        {
            get { return _textTastaturVM; }
            set
            {
                if (_textTastaturVM != value)
                {
                    _textTastaturVM = value;
                    NotifyOfPropertyChange(nameof(TextTastaturVM));
                }
            }
        }

        public int CaretIndex
        {
            get { return _caretIndex; }
            set
            {
                if (_caretIndex == value)
                {
                    return;
                }

                _caretIndex = value;
                NotifyOfPropertyChange(nameof(CaretIndex));
            }
        }

        public int SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                if (_selectionStart == value)
                {
                    return;
                }

                _selectionStart = value;
                NotifyOfPropertyChange(nameof(SelectionStart));
            }
        }

        public int SelectionLength
        {
            get { return _selectionLength; }
            set
            {
                if (_selectionLength == value)
                {
                    return;
                }

                _selectionLength = value;
                NotifyOfPropertyChange(nameof(SelectionLength));
            }
        }

        /// <summary>
        /// InfoText depends on Text, so it is notified together with the Ok state.
        /// </summary>
        public bool CanOk
        {
            get { return _canOk; }
            set
            {
                _canOk = value;
                NotifyOfPropertyChange(() => CanOk);
                NotifyOfPropertyChange(() => InfoText);
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                // TextChanged fires before the property notification, and CanOk follows emptiness:
                // null or "" disables Ok and any other text enables it.
                if (_text != value)
                {
                    _text = value;
                    TextChanged?.Invoke(_text);

                    if (string.IsNullOrEmpty(_text))
                    {
                        CanOk = false;
                    }
                    else
                    {
                        CanOk = true;
                    }

                    NotifyOfPropertyChange(nameof(Text));
                }
            }
        }
        public string InfoText
        {
            get
            {
                // While the text is empty, the hint is hidden but still kept, so it returns as
                // soon as text is typed.
                if (string.IsNullOrEmpty(Text))
                {
                    return ("");
                }
                return _infoText;
            }
            set
            {
                if (_infoText != value)
                {
                    _infoText = value;
                    NotifyOfPropertyChange(nameof(InfoText));
                }
            }
        }


        /// <summary>
        /// Text goes through its setter so CanOk starts out correct; _lastText keeps the same
        /// starting value for Abbruch.
        /// </summary>
        public TextTastaturViewModel(string title, string text, string infoText, bool entferneIllegaleZeichen = false, object tag = null)
        {
            TextTastaturVM = new TextTastaturVM(title, text, false, true);
            TextTastaturVM.TastaturViewModel.TextEingabeFertig += TastaturViewModel_TextEingabeFertig;
            TextTastaturVM.TastaturViewModel.TextHinzufuegen += TastaturViewModel_TextHinzufuegen;
            TextTastaturVM.TastaturViewModel.TextLoeschen += TastaturViewModel_TextLoeschen;

            Text = text;
            _lastText = text;
            InfoText = infoText;
            _entferneIllegaleZeichen = entferneIllegaleZeichen;
            _tag = tag;
        }

        /// <summary>
        /// With a selection, the selected range is removed and the caret moves to its start.
        /// Without one, the character before SelectionStart is removed: "Haus" with start 4 becomes
        /// "Hau" with caret 3. At position 0 with no selection nothing is removed, but the
        /// suggestions are filtered again.
        /// </summary>
        private void TastaturViewModel_TextLoeschen()
        {
            var selectionStart = SelectionStart;
            if (SelectionLength > 0)
            {
                Text = Text.Remove(SelectionStart, SelectionLength);
                CaretIndex = selectionStart;
            }
            else if (selectionStart > 0)
            {
                Text = Text.Remove(SelectionStart - 1, 1);
                CaretIndex = selectionStart - 1;

            }
            FestwortspeicherSelectedItem = null;
            FestwortspeicherVorschläge = _festwortspeicherEinträge.Where(w => w.Bezeichnung.ToLower().Contains(Text.ToLower()));
        }

        public event Action<string> TextEingabeFertig;
        public void Ok()
        {
            // Listeners get the text before it is saved to the word list and before the screen
            // closes.
            TextEingabeFertig?.Invoke(Text);

            FestwortspeicherEintrag eintrag = new FestwortspeicherEintrag();
            eintrag.Bezeichnung = Text;

            // The text is saved to the group that TastaturLoaded used to load the suggestions.
            FestwortspeicherManager.Save(new FestwortspeicherGruppe() { Typ = GetGruppeFromTag(_tag) }.Typ, eintrag);

            TryClose();
        }

        /// <summary>
        /// The switch reads the field _tag, not the parameter; both callers pass _tag, so the
        /// result is the same. A null or unlisted tag falls back to GrAllgemein, for example "Ort"
        /// gives GrOrt.
        /// </summary>
        private GRUPPE GetGruppeFromTag(object tag)
        {
            if (_tag != null)
            {
                switch (_tag.ToString())
                {
                    case "Auftraggeber":
                        return GRUPPE.GrKanalnetzeigentuemer;
                    case "Strasse":
                        return GRUPPE.GrBaustrasse;
                    case "Projektname":
                        return GRUPPE.GrProjektname;
                    case "Ort":
                        return GRUPPE.GrOrt;
                    case "Inspekteur":
                        return GRUPPE.GrInspekteur;
                    case "Auftragnehmer":
                        return GRUPPE.GrAuftragnehmer;
                    case "Kantename":
                        return GRUPPE.GrKante;
                    case "Feststellung":
                        return GRUPPE.GrBewertung;
                    default:
                        break;
                }
            }
            return GRUPPE.GrAllgemein;
        }

        public event Action TextEingabeAbbruch;
        public void Abbruch()
        {
            // Assigning through the setter raises TextChanged with the original text when it was
            // edited, and that happens before TextEingabeAbbruch.
            Text = _lastText;

            TextEingabeAbbruch?.Invoke();
            TryClose();
        }

        /// <summary>
        /// The insert position and range come from SelectionStart and SelectionLength, not from
        /// CaretIndex. Example: "Haus" with start 1 and length 2 becomes "Hs", inserting "X" gives
        /// "HXs", and the caret moves to 1 + 1 = 2. With null text the value is inserted into an
        /// empty string, so start must then be 0.
        /// </summary>
        private void TextEinfügen(string value)
        {
            int start = SelectionStart;
            int length = SelectionLength;

            string newText = string.Empty;

            if (Text != null)
            {
                newText = Text.Remove(start, length);
            }

            newText = newText.Insert(start, value);

            int caretindex = start + value.Length;

            Text = newText;

            CaretIndex = caretindex;

            FestwortspeicherVorschläge = _festwortspeicherEinträge.Where(w => w.Bezeichnung.ToLower().Contains(Text.ToLower()));
        }

        /// <summary>
        /// Spaces skip the character filter. If filtering leaves nothing, an error message is shown
        /// and awaited. After that the empty result is still inserted, which removes any selected
        /// text.
        /// </summary>
        private async void TastaturViewModel_TextHinzufuegen(string text, bool isLeerzeichen)
        {
            string res = text;

            if (!isLeerzeichen && _entferneIllegaleZeichen)
            {
                res = Global.Hilfsklasse.EntferneIllegaleZeichen(text);
                if (string.IsNullOrEmpty(res))
                {
                    await this.ShowOverlayWithoutBorder(new MeldungViewModel() { ShowWindow = true, Message = App.GetResourceString("s2499"), MeldungTyp = MELDUNG_TYP.ERROR });
                }
            }

            TextEinfügen(res);
            FestwortspeicherSelectedItem = null;
        }

        public event Action<string> TextChanged;

        /// <summary>
        /// The keyboard's finish key only confirms when Ok is allowed, that is when the text is not
        /// empty.
        /// </summary>
        private void TastaturViewModel_TextEingabeFertig()
        {
            if (CanOk)
            {
                Ok();
            }
        }

        /// <summary>
        /// Clearing the suggestions first makes the later assignment notify the view. The selection
        /// start and length then select the whole starting text, so the first keystroke replaces
        /// it. The stored entries are loaded here, which is why the keyboard handlers need this
        /// method to run first.
        /// </summary>
        public void TastaturLoaded()
        {
            FestwortspeicherVorschläge = null;

            SelectionStart = 0;
            if (!string.IsNullOrEmpty(Text))
            {
                SelectionLength = Text.Length;
            }

            _festwortspeicherEinträge = FestwortspeicherManager.GetEinträgeFürGruppe(GetGruppeFromTag(_tag));
            FestwortspeicherVorschläge = _festwortspeicherEinträge.Where(w => w.Bezeichnung.ToLower().Contains(Text.ToLower()));
        }
    }
}
