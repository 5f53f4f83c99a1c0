/*
 * Drives a modal message box shown as a global overlay. Show stores the text and the message type
 * and then opens the overlay. Setting the type also decides which buttons are enabled and which
 * resource string forms the header. Ok and Cancel both end in CollapseMeldung. CollapseMeldung
 * hides the box, stores the answer, raises ResultChanged and closes the screen, so callers can
 * read the result either from the event or from DialogResult.
 */
using pelriRel;
using CamEasy.Helpers;
using System;

namespace CamEasy.ViewModels
{
    public class MeldungViewModel : UserControls.ScreenWithOverlay
    {
        /// <summary>
        /// Never read or written in this class; the header comes from MessageText instead.
        /// </summary>
        private string _messageText = string.Empty;
        private MELDUNG_TYP _meldungTyp;
        private bool _showWindow;
        private string _message;
        private bool _isAbbruchErlaubt;
        private bool _isOkErlaubt;
        private bool _showCheckbox;
        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    NotifyOfPropertyChange(nameof(IsChecked));
                }
            }
        }

        public bool ShowCheckbox
        {
            get { return _showCheckbox; }
            set
            {
                if (_showCheckbox != value)
                {
                    _showCheckbox = value;
                    NotifyOfPropertyChange(nameof(ShowCheckbox));
                }
            }
        }

        public bool IsAbbruchErlaubt
        {
            get { return _isAbbruchErlaubt; }
            set
            {
                if (_isAbbruchErlaubt != value)
                {
                    _isAbbruchErlaubt = value;
                    NotifyOfPropertyChange(nameof(IsAbbruchErlaubt));
                }
            }
        }
        public bool IsOkErlaubt
        {
            get { return _isOkErlaubt; }
            set
            {
                if (_isOkErlaubt != value)
                {
                    _isOkErlaubt = value;
                    NotifyOfPropertyChange(nameof(IsOkErlaubt));
                }
            }
        }

        /// <summary>
        /// Null until the box is closed, then true for Ok and false for Cancel.
        /// </summary>
        public bool? DialogResult { get; private set; }
        public bool ShowWindow
        {
            get { return _showWindow; }
            set
            {
                if (_showWindow != value)
                {
                    _showWindow = value;
                    NotifyOfPropertyChange(nameof(ShowWindow));
                }
            }
        }
        /// <summary>
        /// The setter has no equality check, so setting the same type again still recalculates the
        /// buttons and notifies the view. MessageText is notified here too because its value comes
        /// only from this property.
        /// </summary>
        public MELDUNG_TYP MeldungTyp
        {
            get { return _meldungTyp; }
            set
            {
                _meldungTyp = value;
                SetzeButtonVisibility();
                NotifyOfPropertyChange(nameof(MeldungTyp));
                NotifyOfPropertyChange(nameof(MessageText));
            }
        }

        /// <summary>
        /// FRAGE enables both buttons; INFO, ERROR, EXCEPTION and WARNUNG enable only Ok. Any other
        /// value leaves both flags as they were.
        /// </summary>
        private void SetzeButtonVisibility()
        {
            switch (MeldungTyp)
            {
                case MELDUNG_TYP.FRAGE:
                    IsAbbruchErlaubt = true;
                    IsOkErlaubt = true;
                    break;
                case MELDUNG_TYP.INFO:
                case MELDUNG_TYP.ERROR:
                case MELDUNG_TYP.EXCEPTION:
                case MELDUNG_TYP.WARNUNG:
                    IsAbbruchErlaubt = false;
                    IsOkErlaubt = true;
                    break;

                default:
                    break;
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    NotifyOfPropertyChange(nameof(Message));
                }
            }
        }

        /// <summary>
        /// Hier wird der MessageHeader erstellt anhand des MeldungsTyps bestimmt.
        /// </summary>
        public string MessageText
        {
            // ERROR and EXCEPTION share one header; a type outside the listed cases yields an
            // empty header.
            get
            {
                switch (MeldungTyp)
                {
                    case MELDUNG_TYP.FRAGE:
                        return App.GetResourceString("s2485");
                    case MELDUNG_TYP.ERROR:
                    case MELDUNG_TYP.EXCEPTION:
                        return App.GetResourceString("s314");
                    case MELDUNG_TYP.INFO:
                        return App.GetResourceString("s259");
                    case MELDUNG_TYP.WARNUNG:
                        return App.GetResourceString("s337");
                    default:
                        return string.Empty;
                }
            }
        }
        public event Action<bool> ResultChanged;

        #region Contructor
        public MeldungViewModel() { }
        #endregion Contructor

        #region Methods

        /// <summary>
        /// DialogResult is set before ResultChanged fires, so handlers that read the property see
        /// the new answer; TryClose then passes the same value to the screen framework.
        /// </summary>
        private void CollapseMeldung(bool dialogResult)
        {
            ShowWindow = false;

            DialogResult = dialogResult;

            ResultChanged?.Invoke(dialogResult);
            TryClose(dialogResult);
        }

        #endregion Methods

        #region Public Methoden
        /// <summary>
        /// The message is set before the type so that the view has both by the time the type
        /// notifications arrive. The overlay call is not awaited, so Show returns before the user
        /// answers.
        /// </summary>
        public void Show(MELDUNG_TYP meldungTyp, string text)
        {
            if (!ShowWindow)
            {
                ShowWindow = true;
            }

            Message = text;
            MeldungTyp = meldungTyp;

            Global.Overlay.ShowGlobalOverlay<MeldungViewModel>(this, false, true);
        }
        #endregion Public Methoden

        #region Ereignisse
        /// <summary>
        /// Both buttons end in CollapseMeldung and differ only in the result they pass.
        /// </summary>
        public void Ok()
        {
            CollapseMeldung(true);
        }

        public void Cancel()
        {
            CollapseMeldung(false);
        }
        #endregion Ereignisse
    }
}
