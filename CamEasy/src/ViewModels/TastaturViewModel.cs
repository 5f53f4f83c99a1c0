/*
 * Drives an on-screen keyboard: it builds four rows of key models for one language layout, tracks
 * which of Shift, Caps Lock and AltGr is active, and turns key presses into events that a listener
 * uses to edit text. The constructor reads the language code from the application settings once
 * and fills the rows, and views bind to LettersFirstRow through LettersFourthRow. BuchstabePressed
 * picks one of a key's three strings from the current modifier state and raises TextHinzufuegen
 * with it. It then clears Shift and AltGr unless the typed character is listed in IllegaleZeichen.
 * Enter, Leertaste and LoeschenPressed raise TextEingabeFertig, TextHinzufuegen with a space, and
 * TextLoeschen, and the three modifier setters keep at most one modifier switched on at a time.
 */
using System;
using System.Collections.Generic;
using CamEasy.UserControls;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using CamEasy.Helpers;
using CamEasy.TextBoxCustom;

namespace CamEasy.ViewModels
{
    /// <summary>
    /// View model behind the keyboard, derived from ScreenWithOverlay, whose NotifyOfPropertyChange
    /// the row and modifier setters call so that bound views pick up new values.
    /// </summary>
    public class TastaturViewModel : ScreenWithOverlay
    {
        #region EVENTS
        /// <summary>
        /// Raised with the text to insert. BuchstabePressed passes false as the second argument and
        /// Leertaste passes true, so a listener can tell the space bar apart from a key press.
        /// </summary>
        public event Action<string, bool> TextHinzufuegen;
        /// <summary>
        /// Raised only by LoeschenPressed, with no arguments; the listener decides what to remove.
        /// </summary>
        public event Action TextLoeschen;
        /// <summary>
        /// Raised only by Enter, with no arguments, to signal that entry is done.
        /// </summary>
        public event Action TextEingabeFertig;
        #endregion

        #region VARIABLES

        /// <summary>
        /// Readonly, so it cannot change after construction and the rows built from it stay as
        /// built. Every layout passes its negation to the named isVisibleGross argument for the
        /// third and eighth key of the top row, instead of isVisibleClein as on all other keys.
        /// </summary>
        private readonly bool _isPfadOderDateiName;
        /// <summary>
        /// Starts true, so every layout except Hebrew opens with Shift on and the first key press
        /// takes the BuchstabeGroß branch of BuchstabePressed; after that press Shift is normally
        /// cleared. SetzeTastaturLayout writes false here for the Hebrew layout.
        /// </summary>
        private bool _shiftPressed = true;

        /// <summary>
        /// Written directly by SetzeTastaturLayout for the Hebrew layout, bypassing the setter and
        /// its notification; everywhere else it changes only through IsCapsLock.
        /// </summary>
        private bool _isCapsLock;
        /// <summary>
        /// Changes only through the AltGrPressed setter, which is also reached when Shift or Caps
        /// Lock is switched on.
        /// </summary>
        private bool _altGrPressed;
        /// <summary>
        /// Backing fields for the four key rows. Each layout method replaces all four with new
        /// collections instead of clearing and refilling them, so a view bound to a row sees a new
        /// instance through the property change notification rather than item events.
        /// </summary>
        private ObservableCollection<LetterVM> _lettersFirstRow;
        private ObservableCollection<LetterVM> _lettersSecondRow;
        private ObservableCollection<LetterVM> _lettersThirdRow;
        private ObservableCollection<LetterVM> _lettersFourthRow;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Top row of the keyboard. The setter is private, so only the layout methods can replace
        /// it, and the string passed to NotifyOfPropertyChange has to match the property name
        /// exactly or a bound view keeps showing the old collection.
        /// </summary>
        public ObservableCollection<LetterVM> LettersFirstRow
        {
            get { return _lettersFirstRow; }
            private set
            {
                _lettersFirstRow = value;
                NotifyOfPropertyChange("LettersFirstRow");
            }
        }

        /// <summary>
        /// Second row; same private setter and notification rule as the top row.
        /// </summary>
        public ObservableCollection<LetterVM> LettersSecondRow
        {
            get { return _lettersSecondRow; }
            private set
            {
                _lettersSecondRow = value;
                NotifyOfPropertyChange("LettersSecondRow");
            }
        }

        /// <summary>
        /// Third row; same private setter and notification rule as the top row.
        /// </summary>
        public ObservableCollection<LetterVM> LettersThirdRow
        {
            get { return _lettersThirdRow; }
            private set
            {
                _lettersThirdRow = value;
                NotifyOfPropertyChange("LettersThirdRow");
            }
        }

        /// <summary>
        /// Fourth row; same private setter and notification rule as the top row.
        /// </summary>
        public ObservableCollection<LetterVM> LettersFourthRow
        {
            get { return _lettersFourthRow; }
            private set
            {
                _lettersFourthRow = value;
                NotifyOfPropertyChange("LettersFourthRow");
            }
        }

        /// <summary>
        /// AltGr switch. Setting it true turns Shift and Caps Lock off through their setters;
        /// setting it false leaves them alone. Example: with Shift on, AltGrPressed = true calls
        /// ShiftPressed = false, whose setter does nothing more than store and notify because the
        /// value is false, then IsCapsLock = false likewise, and only then stores and notifies
        /// AltGr. Because only a true value reaches the other setters, the three setters cannot
        /// call each other in a loop.
        /// </summary>
        public bool AltGrPressed
        {
            get { return _altGrPressed; }
            set
            {
                _altGrPressed = value;
                if (value)
                {
                    ShiftPressed = false;
                    IsCapsLock = false;
                }
                NotifyOfPropertyChange("AltGrPressed");
            }
        }

        /// <summary>
        /// Shift switch under the same rule: true clears AltGr and Caps Lock, false clears nothing.
        /// BuchstabePressed sets it false after most key presses, so it applies to one character,
        /// while Caps Lock stays on.
        /// </summary>
        public bool ShiftPressed
        {
            get { return _shiftPressed; }
            set
            {
                _shiftPressed = value;
                if (value)
                {
                    AltGrPressed = false;
                    IsCapsLock = false;
                }
                NotifyOfPropertyChange("ShiftPressed");
            }
        }

        /// <summary>
        /// Characters that, when typed, leave Shift and AltGr switched on in BuchstabePressed. The
        /// setter is internal, so it is filled from inside the assembly. It has to be assigned
        /// before a key with a one-character text is pressed, because BuchstabePressed calls
        /// Contains on it in that case.
        /// </summary>
        public List<char> IllegaleZeichen { get; internal set; }

        /// <summary>
        /// Caps Lock switch: true clears Shift and AltGr. BuchstabePressed treats it like Shift
        /// when choosing the text but never resets it, so it stays on until it is set false or
        /// Shift or AltGr is switched on.
        /// </summary>
        public bool IsCapsLock
        {
            get { return _isCapsLock; }
            set
            {
                _isCapsLock = value;
                if (value)
                {
                    ShiftPressed = false;
                    AltGrPressed = false;
                }
                NotifyOfPropertyChange("IsCapsLock");
            }
        }

        #endregion

        #region INIT DATA

        /// <summary>
        /// Builds the key rows once from the language setting. SetzeTastaturLayout is private and
        /// called only here, so a later change of the setting does not rebuild the rows of an
        /// existing instance.
        /// </summary>
        public TastaturViewModel()
        {
            SetzeTastaturLayout();
        }

        /// <summary>
        /// Erstellt das Tastaturlayout
        /// </summary>
        private void CreateGermanKeyLayout()
        {
            #region FIRST ROW

            // German layout, also the fallback for any language code the switch does not name.
            // Each LetterVM gets three strings; for letter keys they are the capital, its
            // lower-case form and a third character, as in Q, q and @. The rows hold 13, 12, 12
            // and 11 keys.
            LettersFirstRow = new ObservableCollection<LetterVM>();
            LettersFirstRow.Add(new LetterVM("°", "^", "^", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("!", "1", "1", isVisibleClein: true));
            // The quote key passes isVisibleGross tied to _isPfadOderDateiName instead of
            // isVisibleClein; the slash key five entries later does the same, and every other
            // layout repeats this pattern on the same two positions.
            LettersFirstRow.Add(new LetterVM("\"", "2", "2", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("§", "3", "3", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("$", "4", "4", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("%", "5", "5", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("&", "6", "6", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("/", "7", "{", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("(", "8", "[", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM(")", "9", "]", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("=", "0", "}", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("?", "ß", @"\", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("`", "´", "´", isVisibleClein: true));
            #endregion
            #region SECOND ROW
            // Second row: twelve keys from Q to Ü, then the plus and asterisk key, whose third
            // string is the tilde.
            LettersSecondRow = new ObservableCollection<LetterVM>();
            LettersSecondRow.Add(new LetterVM("Q", "q", "@", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("W", "w", "w", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("E", "e", "€", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("R", "r", "r", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("T", "t", "t", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Z", "z", "z", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("U", "u", "u", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("I", "i", "i", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("O", "o", "o", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("P", "p", "p", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Ü", "ü", "ü", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("*", "+", "~", isVisibleClein: true));
            #endregion
            #region THIRD ROW
            // Third row: twelve keys, ending with the hash and apostrophe key.
            LettersThirdRow = new ObservableCollection<LetterVM>();
            LettersThirdRow.Add(new LetterVM("A", "a", "a", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("S", "s", "s", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("D", "d", "d", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("F", "f", "f", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("G", "g", "g", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("H", "h", "h", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("J", "j", "j", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("K", "k", "k", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("L", "l", "l", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ö", "ö", "ö", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ä", "ä", "ä", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("'", "#", "#", isVisibleClein: true));
            #endregion
            #region FOURTH ROW
            // Fourth row: eleven keys, starting with the angle-bracket key to the left of Y, as on
            // a German keyboard.
            LettersFourthRow = new ObservableCollection<LetterVM>();
            LettersFourthRow.Add(new LetterVM(">", "<", "|", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("Y", "y", "y", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("X", "x", "x", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("C", "c", "c", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("V", "v", "v", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("B", "b", "b", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("N", "n", "n", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("M", "m", "µ", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(";", ",", ",", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(":", ".", ".", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("_", "-", "-", isVisibleClein: true));
            #endregion
        }

        /// <summary>
        /// Norwegian layout, chosen for code NO. Its fourth row has ten keys and starts with Z, and
        /// its third row ends in an empty key instead of the hash key.
        /// </summary>
        private void CreateNorwegianKeyLayout()
        {
            #region FIRST ROW

            LettersFirstRow = new ObservableCollection<LetterVM>();
            LettersFirstRow.Add(new LetterVM("§", "|", "|", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("!", "1", "1", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("\"", "2", "@", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("#", "3", "£", isVisibleClein: true));    //Pfund
            LettersFirstRow.Add(new LetterVM("$", "4", "$", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("%", "5", "€", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("&", "6", "6", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("/", "7", "{", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("(", "8", "[", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM(")", "9", "]", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("=", "0", "}", isVisibleClein: true));
            // Backslash is the second string of this key, whereas the German layout puts it third
            // on the ß key.
            LettersFirstRow.Add(new LetterVM("`", @"\", "´", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("*", "'", "'", isVisibleClein: true));   
            #endregion
            #region SECOND ROW
            // Second row: twelve keys with Å and the diaeresis key at the end.
            LettersSecondRow = new ObservableCollection<LetterVM>();
            LettersSecondRow.Add(new LetterVM("Q", "q", "q", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("W", "w", "w", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("E", "e", "€", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("R", "r", "r", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("T", "t", "t", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Y", "y", "y", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("U", "u", "u", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("I", "i", "i", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("O", "o", "o", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("P", "p", "p", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Å", "å", "å", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("^", "¨", "~", isVisibleClein: true));
            #endregion
            #region THIRD ROW
            // Third row: Ø and Æ after L, then one key with no text.
            LettersThirdRow = new ObservableCollection<LetterVM>();
            LettersThirdRow.Add(new LetterVM("A", "a", "a", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("S", "s", "s", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("D", "d", "d", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("F", "f", "f", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("G", "g", "g", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("H", "h", "h", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("J", "j", "j", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("K", "k", "k", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("L", "l", "l", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ø", "ø", "ø", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Æ", "æ", "æ", isVisibleClein: true));
            // All three strings are empty, so pressing this key raises TextHinzufuegen with an
            // empty string, and BuchstabePressed then resets Shift and AltGr because no single
            // character was typed.
            LettersThirdRow.Add(new LetterVM("", "", "", isVisibleClein: true));
            #endregion
            #region FOURTH ROW
            // Fourth row: ten keys from Z to the hyphen key.
            LettersFourthRow = new ObservableCollection<LetterVM>();
            LettersFourthRow.Add(new LetterVM("Z", "z", "z", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("X", "x", "x", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("C", "c", "c", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("V", "v", "v", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("B", "b", "b", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("N", "n", "n", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("M", "m", "µ", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(";", ",", ",", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(":", ".", ".", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("_", "-", "-", isVisibleClein: true));
            #endregion
        }

        /// <summary>
        /// Swedish layout, chosen for code SE. Its rows have the same sizes as the Norwegian ones,
        /// with Ö and Ä in the third row and the hash key where Norwegian has the empty key.
        /// </summary>
        private void CreateSwedishKeyLayout()
        {
            #region FIRST ROW

            LettersFirstRow = new ObservableCollection<LetterVM>();
            // The top-left key carries ½ and § here, and the 4 key below carries ¤ as its first
            // string.
            LettersFirstRow.Add(new LetterVM("½", "§", "$", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("!", "1", "1", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("\"", "2", "@", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("#", "3", "£", isVisibleClein: true));    //Pfund
            LettersFirstRow.Add(new LetterVM("¤", "4", "$", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("%", "5", "€", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("&", "6", "6", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("/", "7", "{", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("(", "8", "[", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM(")", "9", "]", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("=", "0", "}", isVisibleClein: true));
            // The plus key holds the question mark first and the backslash third, on the position
            // where the German layout has ß.
            LettersFirstRow.Add(new LetterVM("?", "+", @"\", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("`", "´", "´", isVisibleClein: true));
            #endregion
            #region SECOND ROW
            // Second row: same twelve keys as the Norwegian one, except that Q has @ as its third
            // string as in the German layout.
            LettersSecondRow = new ObservableCollection<LetterVM>();
            LettersSecondRow.Add(new LetterVM("Q", "q", "@", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("W", "w", "w", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("E", "e", "€", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("R", "r", "r", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("T", "t", "t", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Y", "y", "y", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("U", "u", "u", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("I", "i", "i", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("O", "o", "o", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("P", "p", "p", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Å", "å", "å", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("^", "¨", "~", isVisibleClein: true));
            #endregion
            #region THIRD ROW
            // Third row: twelve keys ending in Ö, Ä and the hash key.
            LettersThirdRow = new ObservableCollection<LetterVM>();
            LettersThirdRow.Add(new LetterVM("A", "a", "a", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("S", "s", "s", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("D", "d", "d", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("F", "f", "f", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("G", "g", "g", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("H", "h", "h", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("J", "j", "j", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("K", "k", "k", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("L", "l", "l", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ö", "ö", "ö", isVisibleClein: true));  
            LettersThirdRow.Add(new LetterVM("Ä", "ä", "ä", isVisibleClein: true));  
            LettersThirdRow.Add(new LetterVM("'", "#", "#", isVisibleClein: true));
            #endregion
            #region FOURTH ROW
            // Fourth row: ten keys from Z to the hyphen key, with µ as the third string of M.
            LettersFourthRow = new ObservableCollection<LetterVM>();
            LettersFourthRow.Add(new LetterVM("Z", "z", "z", isVisibleClein: true));  
            LettersFourthRow.Add(new LetterVM("X", "x", "x", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("C", "c", "c", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("V", "v", "v", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("B", "b", "b", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("N", "n", "n", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("M", "m", "µ", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(";", ",", ",", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(":", ".", ".", isVisibleClein: true));   
            LettersFourthRow.Add(new LetterVM("_", "-", "-", isVisibleClein: true));
            #endregion
        }

        /// <summary>
        /// Spanish Keyboard Layout
        /// </summary>
        private void CreateEspanyolKeyLayout()
        {
            #region FIRST ROW
            // Spanish layout, chosen for code ES. The top row starts with the ª and º key and ends
            // with the ¿ and ¡ key, and the third strings of 7 to 0 repeat the digits.
            LettersFirstRow = new ObservableCollection<LetterVM>();
            LettersFirstRow.Add(new LetterVM("ª", "º", @"\", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("!", "1", "|", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("\"", "2", "@", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("·", "3", "#", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("$", "4", "~", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("%", "5", "€", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("&", "6", "¬", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("/", "7", "7", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("(", "8", "8", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM(")", "9", "9", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("=", "0", "0", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("?", "'", "'", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("¿", "¡", "¡", isVisibleClein: true));
            #endregion
            #region SECOND ROW
            LettersSecondRow = new ObservableCollection<LetterVM>();
            LettersSecondRow.Add(new LetterVM("Q", "q", "q", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("W", "w", "w", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("E", "e", "e", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("R", "r", "r", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("T", "t", "t", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Y", "y", "y", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("U", "u", "u", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("I", "i", "i", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("O", "o", "o", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("P", "p", "p", isVisibleClein: true));
            // The last two keys of this row carry the square brackets as third strings, where the
            // German layout keeps them on 8 and 9.
            LettersSecondRow.Add(new LetterVM("^", "`", "[", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("*", "+", "]", isVisibleClein: true));
            #endregion
            #region THIRD ROW
            // Third row: Ñ after L, then the accent key with an opening brace and the Ç key with a
            // closing brace.
            LettersThirdRow = new ObservableCollection<LetterVM>();
            LettersThirdRow.Add(new LetterVM("A", "a", "a", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("S", "s", "s", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("D", "d", "d", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("F", "f", "f", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("G", "g", "g", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("H", "h", "h", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("J", "j", "j", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("K", "k", "k", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("L", "l", "l", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ñ", "ñ", "ñ", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("¨", "´", "{", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ç", "ç", "}", isVisibleClein: true));
            #endregion
            #region FOURTH ROW
            // Fourth row: ten keys from Z to the hyphen key; unlike the German layout, M repeats m
            // as its third string.
            LettersFourthRow = new ObservableCollection<LetterVM>();
            LettersFourthRow.Add(new LetterVM("Z", "z", "z", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("X", "x", "x", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("C", "c", "c", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("V", "v", "v", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("B", "b", "b", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("N", "n", "n", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("M", "m", "m", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(";", ",", ",", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(":", ".", ".", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("_", "-", "-", isVisibleClein: true));
            #endregion
        }

        /// <summary>
        /// Croatian layout, chosen for code HR. The top row matches the German one except that 7,
        /// 8, 9, 0 and ß repeat themselves as third strings, and the letter rows add Š, Đ, Č, Ć, Ž
        /// and an eleventh fourth-row key for Ł.
        /// </summary>
        private void CreateCroatiaKeyLayout()
        {
            #region FIRST ROW

            LettersFirstRow = new ObservableCollection<LetterVM>();
            LettersFirstRow.Add(new LetterVM("°", "^", "^", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("!", "1", "1", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("\"", "2", "2", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("§", "3", "3", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("$", "4", "4", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("%", "5", "5", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("&", "6", "6", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("/", "7", "7", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("(", "8", "8", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM(")", "9", "9", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("=", "0", "0", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("?", "ß", "ß", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("`", "´", "´", isVisibleClein: true));
            #endregion
            #region SECOND ROW
            // Second row: twelve keys, with Š and Đ after P.
            LettersSecondRow = new ObservableCollection<LetterVM>();
            LettersSecondRow.Add(new LetterVM("Q", "q", "q", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("W", "w", "w", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("E", "e", "e", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("R", "r", "r", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("T", "t", "t", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Z", "z", "z", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("U", "u", "u", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("I", "i", "i", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("O", "o", "o", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("P", "p", "p", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Š", "š", "š", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Đ", "đ", "đ", isVisibleClein: true));
            #endregion
            #region THIRD ROW
            // Third row: twelve keys, with Č, Ć and Ž after L.
            LettersThirdRow = new ObservableCollection<LetterVM>();
            LettersThirdRow.Add(new LetterVM("A", "a", "a", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("S", "s", "s", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("D", "d", "d", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("F", "f", "f", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("G", "g", "g", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("H", "h", "h", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("J", "j", "j", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("K", "k", "k", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("L", "l", "l", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Č", "č", "č", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ć", "ć", "ć", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ž", "ž", "ž", isVisibleClein: true));
            #endregion
            #region FOURTH ROW
            // Fourth row: starts with Y and ends with Ł, eleven keys in all.
            LettersFourthRow = new ObservableCollection<LetterVM>();
            LettersFourthRow.Add(new LetterVM("Y", "y", "y", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("X", "x", "x", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("C", "c", "c", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("V", "v", "v", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("B", "b", "b", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("N", "n", "n", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("M", "m", "m", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(";", ",", ",", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(":", ".", ".", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("_", "-", "-", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("Ł", "ł", "ł", isVisibleClein: true));
            #endregion
        }

        /// <summary>
        /// Polish layout, chosen for code PL. Several keys hold two different letters in first and
        /// second place, such as ń and ż, so those first two strings are not a case pair.
        /// </summary>
        private void CreatePolishKeyLayout()
        {
            #region FIRST ROW
            LettersFirstRow = new ObservableCollection<LetterVM>();
            // Most third strings of the top row are diacritic marks rather than brackets.
            LettersFirstRow.Add(new LetterVM("·", "˛", "˛", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("!", "1", "~", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("\"", "2", "ˇ", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("#", "3", "^", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("¤", "4", "˘", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("%", "5", "°", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("&", "6", "˛", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("/", "7", "`", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("(", "8", "·", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM(")", "9", "´", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("=", "0", "˝", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("?", "+", "¨", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("*", "'", "¸", isVisibleClein: true));
            #endregion
            #region SECOND ROW
            // Second row: backslash and broken bar as third strings of Q and W, and € on U.
            LettersSecondRow = new ObservableCollection<LetterVM>();
            LettersSecondRow.Add(new LetterVM("Q", "q", @"\", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("W", "w", "¦", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("E", "e", "e", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("R", "r", "r", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("T", "t", "t", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Z", "z", "z", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("U", "u", "€", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("I", "i", "i", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("O", "o", "o", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("P", "p", "p", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("ń", "ż", "÷", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("ć", "ś", "×", isVisibleClein: true));
            #endregion
            #region THIRD ROW
            // Third row: Ł after L, then the ę/ą and ź/ó keys.
            LettersThirdRow = new ObservableCollection<LetterVM>();
            LettersThirdRow.Add(new LetterVM("A", "a", "a", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("S", "s", "đ", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("D", "d", "Đ", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("F", "f", "f", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("G", "g", "g", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("H", "h", "h", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("J", "j", "j", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("K", "k", "k", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("L", "l", "l", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("Ł", "ł", "$", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("ę", "ą", "ß", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("ź", "ó", "ó", isVisibleClein: true));
            #endregion
            #region FOURTH ROW
            // Fourth row: ten keys whose third strings shift letters and symbols one place, for
            // example X carries y and V carries @.
            LettersFourthRow = new ObservableCollection<LetterVM>();
            LettersFourthRow.Add(new LetterVM("Y", "y", "|", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("X", "x", "y", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("C", "c", "x", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("V", "v", "@", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("B", "b", "{", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("N", "n", "}", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("M", "m", "§", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(";", ",", "<", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(":", ".", ">", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("_", "-", ".", isVisibleClein: true));
            #endregion
        }

        /// <summary>
        /// Hebrew layout, chosen for code HE. Latin capitals stay in the first string and the
        /// Hebrew letters are the second, and SetzeTastaturLayout starts this layout with Shift off
        /// so a first press takes the unshifted branch of BuchstabePressed.
        /// </summary>
        private void CreateHebrewKeyLayout()
        {
            #region FIRST ROW
            LettersFirstRow = new ObservableCollection<LetterVM>();
            // Top row: digit keys with symbols first, and currency signs or dashes as some third
            // strings.
            LettersFirstRow.Add(new LetterVM("~", ";", "׳", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("!", "1", "1", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("@", "2", "2", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("#", "3", "€", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("$", "4", "₪", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("%", "5", "°", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("^", "6", "6", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("&", "7", "7", isVisibleGross: !_isPfadOderDateiName));
            LettersFirstRow.Add(new LetterVM("*", "8", "8", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM(")", "9", "9", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("(", "0", "0", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("_", "-", "־", isVisibleClein: true));
            LettersFirstRow.Add(new LetterVM("+", "=", "–", isVisibleClein: true));
            #endregion
            #region SECOND ROW
            // In rows two and three the third string of every key is empty.
            LettersSecondRow = new ObservableCollection<LetterVM>();
            LettersSecondRow.Add(new LetterVM("Q", "/", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("W", "'", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("E", "ק", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("R", "ר", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("T", "א", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("Y", "ט", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("U", "ו", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("I", "ן", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("O", "ם", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("P", "פ", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("}", "]", "", isVisibleClein: true));
            LettersSecondRow.Add(new LetterVM("{", "[", "", isVisibleClein: true));
            #endregion
            #region THIRD ROW
            // Third row: twelve keys ending with the quote and the pipe and backslash keys.
            LettersThirdRow = new ObservableCollection<LetterVM>();
            LettersThirdRow.Add(new LetterVM("A", "ש", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("S", "ד", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("D", "ג", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("F", "כ", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("G", "ע", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("H", "י", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("J", "ח", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("K", "ל", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("L", "ך", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM(":", "ף", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("\"", ",", "", isVisibleClein: true));
            LettersThirdRow.Add(new LetterVM("|", @"\", "", isVisibleClein: true));
            #endregion
            #region FOURTH ROW
            // The first key repeats the pipe and backslash pair that ends the third row, and the
            // third strings of this row are Latin letters and punctuation.
            LettersFourthRow = new ObservableCollection<LetterVM>();
            LettersFourthRow.Add(new LetterVM("|", @"\", "|", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("Z", "ז", "y", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("X", "ס", "x", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("C", "ב", "c", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("V", "ה", "v", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("B", "נ", "b", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("N", "מ", "n", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("M", "צ", "µ", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM(">", "ת", ",", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("<", "ץ", ".", isVisibleClein: true));
            LettersFourthRow.Add(new LetterVM("?", ".", "-", isVisibleClein: true));
            #endregion
        }

        /// <summary>
        /// Tastaturlayout der Sprache entsprechend setzen
        /// </summary>
        private void SetzeTastaturLayout()
        {
            // Both operands test the same value; when the settings object is null the else branch
            // builds the German layout.
            if (Properties.Settings.Default != null && Properties.Settings.Default != null)
            {
                // A null language code matches no case label in a C# string switch, so it falls to
                // the German default just like an unknown code.
                switch (Properties.Settings.Default.Sprache)
                {
                    case "SE":
                        CreateSwedishKeyLayout();
                        break;
                    case "NO":
                        CreateNorwegianKeyLayout();
                        break;
                    case "PL":
                        CreatePolishKeyLayout();
                        break;
                    case "HR":
                        CreateCroatiaKeyLayout();
                        break;
                    case "ES":
                        CreateEspanyolKeyLayout();
                        break;
                    case "HE":
                        // Writes the fields directly, bypassing the setters, so no notifications
                        // fire and the exclusion logic is not run. Inside the constructor no
                        // listener can be attached yet, and the result is that no modifier is
                        // active.
                        _shiftPressed = false;
                        _isCapsLock = false;
                        CreateHebrewKeyLayout();
                        break;
                    default:
                        CreateGermanKeyLayout();
                        break;
                }
            }
            else
            {
                // Same German layout as the default case.
                CreateGermanKeyLayout();
            }
        }
        #endregion


        #region ACTIONS
        /// <summary>
        /// Raises TextEingabeFertig only when a handler is attached; the modifier state is left as
        /// it is.
        /// </summary>
        public void Enter()
        {
            TextEingabeFertig?.Invoke();
        }

        /// <summary>
        /// The space goes out through TextHinzufuegen with the flag true and does not pass through
        /// BuchstabePressed, so Shift and AltGr stay as they are. A handler must be attached, since
        /// the event is invoked without the null-conditional operator.
        /// </summary>
        public void Leertaste()
        {
            TextHinzufuegen.Invoke(" ", true);
        }

        /// <summary>
        /// Takes the key as object; anything that is not a LetterVM, including null, sends nothing,
        /// leaves letter empty and still resets Shift and AltGr below.
        /// </summary>
        public void BuchstabePressed(object obj)
        {
            var buchstabeModel = obj as LetterVM;
            var letter = "";
            if (buchstabeModel != null)
            {
                // Shift and Caps Lock share one branch; the non-short-circuit | evaluates both
                // getters, which have no side effects. Because the setters keep at most one
                // modifier on, the order of the branches does not change which string is chosen.
                if (ShiftPressed | IsCapsLock)
                {
                    // With no listener nothing is sent and letter stays empty, which the check
                    // below treats as no character typed.
                    if (TextHinzufuegen != null)
                    {
                        TextHinzufuegen.Invoke(buchstabeModel.BuchstabeGroß, false);
                        letter = buchstabeModel.BuchstabeGroß;
                    }
                }
                else if (AltGrPressed)
                {
                    if (TextHinzufuegen != null)
                    {
                        // Reached only when Shift and Caps Lock are both off and AltGr is on.
                        TextHinzufuegen.Invoke(buchstabeModel.BuchstabeAltGr, false);
                        letter = buchstabeModel.BuchstabeAltGr;
                    }
                }
                else
                {
                    if (TextHinzufuegen != null)
                    {
                        // No modifier active: the BuchstabeKlein text is sent.
                        TextHinzufuegen.Invoke(buchstabeModel.BuchstabeKlein, false);
                        letter = buchstabeModel.BuchstabeKlein;
                    }
                }
            }

            // new char() equals default(char), the null character, and marks that no single
            // character was typed; only one-character texts get a real value here.
            char singleChar = new char();
            if (letter.Length == 1)
            {
                // Takes the first and only character, the same as letter[0].
                singleChar = letter.ToCharArray(0, 1)[0];
            }
            // The || short-circuits, so IllegaleZeichen is read only for one-character texts.
            // Example: with Shift on, pressing Q sends its BuchstabeGroß text; if that character
            // is not in IllegaleZeichen, Shift goes off and the next key uses BuchstabeKlein, but
            // if it is listed, Shift stays on. Caps Lock is never reset here.
            if (singleChar == default(char) || !IllegaleZeichen.Contains(singleChar))
            {
                // Setting false only stores and notifies, so this pair of calls leaves Caps Lock
                // untouched.
                ShiftPressed = false;
                AltGrPressed = false;
            }
        }

        /// <summary>
        /// Raises TextLoeschen only when a handler is attached; the modifier state is left as it
        /// is.
        /// </summary>
        public void LoeschenPressed()
        {
            TextLoeschen?.Invoke();
        }

        #endregion
    }
}
