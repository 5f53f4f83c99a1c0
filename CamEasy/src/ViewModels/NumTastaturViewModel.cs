/*
 * Backs an on-screen number pad for entering a double. Key presses go through TextEinfügen, which
 * replaces the selection with the pressed text at SelectionStart. The result is accepted only if
 * it parses in the current culture, lies between Minimum and Maximum and keeps to the allowed
 * decimal places. Ok and Abbruch close with DialogResult true or false; Abbruch first restores the
 * value given to the constructor. By Caliburn.Micro's naming convention, CanOk, CanMinus and
 * CanLöschen guard the Ok, Minus and Löschen actions.
 */
using Caliburn.Micro;
using pelriRel;
using CamEasy.UserControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CamEasy.ViewModels
{
    public class NumTastaturViewModel : ScreenWithOverlay
    {
        /// <summary>
        /// Allowed decimal places; 0 forbids the separator entirely.
        /// </summary>
        private readonly int _maxKommastellen;
        private int _selectionStart;
        private int _selectionLength;
        private int _caretIndex;
        private string _title;
        private string _numberDecimalSeparator;
        private bool _isValueValid;
        private string _validationErrorMessage;

        public bool DialogResult { get; set; } = false;

        /// <summary>
        /// Minimum defaults to double.MinValue, so the minus key stays enabled unless a caller
        /// raises Minimum to 0 or more.
        /// </summary>
        public bool CanMinus => Minimum < 0;

        public bool CanLöschen
        {
            get
            {
                if (CaretIndex > 0 || SelectionLength > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public double? Result
        {
            get
            {
                // Parses with the current culture; the result is null when Text is empty, null or
                // not a number.
                if (double.TryParse(Text, out double d))
                {
                    return d;
                }
                return null;
            }
        }

        public string NumberDecimalSeparator
        {
            get => _numberDecimalSeparator;
            set
            {
                if (value == _numberDecimalSeparator) return;
                _numberDecimalSeparator = value;
                NotifyOfPropertyChange(nameof(NumberDecimalSeparator));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title) return;
                _title = value;
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        private string _text = "";

        public string Text
        {
            get => _text;
            set
            {
                // There is no equality check: every assignment raises TextChanged and refreshes
                // CanOk, even when the text is the same.
                _text = value;
                TextChanged?.Invoke(value);
                NotifyOfPropertyChange(nameof(Text));
                NotifyOfPropertyChange(nameof(CanOk));
            }
        }

        public int CaretIndex
        {
            get => _caretIndex;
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
            get => _selectionStart;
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
            get => _selectionLength;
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

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public bool IsValueValid
        {
            get { return _isValueValid; }
            private set
            {
                if (value.Equals(_isValueValid)) return;
                _isValueValid = value;
                NotifyOfPropertyChange(nameof(IsValueValid));
            }
        }
        public string ValidationErrorMessage
        {
            get { return _validationErrorMessage; }
            private set
            {
                if (value == _validationErrorMessage) return;
                _validationErrorMessage = value;
                NotifyOfPropertyChange(nameof(ValidationErrorMessage));
            }
        }

        /// <summary>
        /// Re-evaluated whenever Text changes, because the Text setter notifies it.
        /// </summary>
        public bool CanOk => StringResultValid(Text);

        public event Action<string> TextChanged;
        /// <summary>
        /// Text as first shown; it stays null with the constructor that takes no value, and Abbruch
        /// then sets Text to null.
        /// </summary>
        private string _lastZahl;

        public NumTastaturViewModel(string title, int maxKommastellen)
        {
            Title = title;
            _maxKommastellen = maxKommastellen;

            // Taken from the current culture, the same culture double.TryParse uses in
            // StringResultValid and Result.
            NumberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            Minimum = double.MinValue;
            Maximum = double.MaxValue;
        }

        public NumTastaturViewModel(string title, int maxKommastellen, decimal value) : this(title, maxKommastellen)
        {
            // Rounded to the allowed places before display: 3.14159 with 2 places shows as "3,14"
            // under a comma culture.
            Text = Math.Round(value, maxKommastellen).ToString();
            _lastZahl = Text;
        }

        private bool TextEinfügenCheckValid(string value)
        {
            var selectionStart = SelectionStart;
            var selectionLength = SelectionLength;

            // Get the string minus the selection.
            var sResult = (Text ?? string.Empty).Remove(selectionStart, selectionLength);

            // If the text is empty and the user types in a separator, we'll
            // automatically convert it to  "0(decimal separator)"
            if (string.IsNullOrEmpty(sResult) && value == ",")
            {
                sResult = "0";
                selectionStart++;
            }

            sResult = value;

            // Check whether the result is valid.
            return StringResultValid(sResult);
        }

        /// <summary>
        /// Toggles a leading minus sign, so "5" becomes "-5" and back, then moves the caret to the
        /// end.
        /// </summary>
        public void Minus()
        {
            if (Text is null) return;

            if (Text.StartsWith("-"))
            {
                Text = Text.Substring(1);
            }
            else
            {
                Text = "-" + Text;
            }

            CaretIndex = Text.Length;
        }

        /// <summary>
        /// With a selection it removes the selection and puts the caret at its start. Otherwise it
        /// acts as backspace on the character before SelectionStart: "125" with SelectionStart 3
        /// becomes "12" with caret 2. Nothing happens at position 0.
        /// </summary>
        public void Löschen()
        {
            var pos = SelectionStart;
            if (SelectionLength > 0)
            {
                Text = Text.Remove(SelectionStart, SelectionLength);
                CaretIndex = pos;
            }
            else
            {
                if (Text.Length > 0 && SelectionStart > 0)
                {
                    Text = Text.Remove(SelectionStart - 1, 1);
                    CaretIndex = pos - 1;
                }
            }
        }

        /// <summary>
        /// Inserts the culture's separator; on empty text TextEinfügen turns it into "0" followed
        /// by the separator.
        /// </summary>
        public void Komma()
        {
            TextEinfügen(NumberDecimalSeparator);

        }

        public void Ok()
        {
            // DialogResult is set before TryClose, so it is already final when the dialog closes.
            DialogResult = true;
            TryClose();
        }

        public void Abbruch()
        {
            Text = _lastZahl;
            DialogResult = false;
            TryClose();
        }

        /// <summary>
        /// Parses with the current culture, then counts the first character of the separator. With
        /// 0 allowed places no separator may appear; otherwise at most one. Digits are counted from
        /// the separator's first occurrence: with 2 places, "3,141" leaves ",141", whose length 4
        /// minus 1 gives 3 &gt; 2, so it is rejected. Finally the value must lie within Minimum and
        /// Maximum, inclusive.
        /// </summary>
        private bool StringResultValid(string s)
        {
            if (double.TryParse(s, out double d))
            {
                var komma = s.Count(c => c == NumberDecimalSeparator[0]);
                bool passtKommaAnzahl = (_maxKommastellen == 0 && komma == 0) || (_maxKommastellen > 0 && komma <= 1);
                bool passtKommaStellen = true;
                if (komma > 0)
                {
                    if ((s.Substring(s.IndexOf(NumberDecimalSeparator)).Length - 1) > _maxKommastellen)
                    {
                        passtKommaStellen = false;
                    }
                }

                return d >= Minimum && d <= Maximum && passtKommaAnzahl && passtKommaStellen;
            }
            else return false;
        }

        public void ZahlPressed(string zahl)
        {
            TextEinfügen(zahl);
        }

        /// <summary>
        /// Selects the whole text, so the first key press replaces the initial value instead of
        /// appending to it.
        /// </summary>
        public void TastaturLoaded()
        {
            var pos = 0;

            if (!string.IsNullOrEmpty(Text))
            {
                pos = Text.Length;
            }

            SelectionStart = 0;
            SelectionLength = pos;
        }

        private void TextEinfügen(string value)
        {
            var selectionStart = SelectionStart;
            var selectionLength = SelectionLength;

            // Get the string minus the selection.
            var sResult = (Text ?? string.Empty).Remove(selectionStart, selectionLength);

            // If the text is empty and the user types in a separator, we'll
            // automatically convert it to  "0(decimal separator)"
            if (string.IsNullOrEmpty(sResult) && value == NumberDecimalSeparator)
            {
                // The "0" shifts the insertion point by one, so the separator lands after it:
                // empty text plus "," becomes "0," with the caret at 2.
                sResult = "0";
                selectionStart++;
            }

            // Insert the requested text.
            sResult = sResult.Insert(selectionStart, value);

            // Check whether the result is valid.
            if (TextEinfügenCheckValid(sResult))
            {
                Text = sResult;
                CaretIndex = selectionStart + value.Length;
            }
        }
    }
}
