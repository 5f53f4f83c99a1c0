/*
 * Bindbare Schreibmarke und Auswahl einer TextBox für die Bildschirmtastaturen: CaretIndex,
 * SelectionStart und SelectionLength der TextBox sind keine Abhängigkeitseigenschaften, die
 * Tastatur-View-Models (TextTastaturViewModel) fügen die Zeichen aber an ihrer Auswahl ein. Die
 * angehängten Eigenschaften hier geben die Werte des View-Models an die TextBox und die Werte der
 * TextBox bei jeder Änderung der Auswahl zurück.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.TextBoxCustom
{
    public static class TextBoxAuswahl
    {
        /// <summary>
        /// The default of -1 lies outside any text; BindsTwoWayByDefault lets a plain binding carry
        /// TextBox changes back to the view model without setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty CaretIndexProperty =
            DependencyProperty.RegisterAttached("CaretIndex", typeof(int), typeof(TextBoxAuswahl),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCaretIndexChanged));

        public static readonly DependencyProperty SelectionStartProperty =
            DependencyProperty.RegisterAttached("SelectionStart", typeof(int), typeof(TextBoxAuswahl),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionStartChanged));

        public static readonly DependencyProperty SelectionLengthProperty =
            DependencyProperty.RegisterAttached("SelectionLength", typeof(int), typeof(TextBoxAuswahl),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionLengthChanged));

        /// <summary>
        /// These are the Get/Set pairs XAML needs to attach the properties to any DependencyObject;
        /// only a TextBox actually gets the value applied.
        /// </summary>
        public static int GetCaretIndex(DependencyObject d) => (int)d.GetValue(CaretIndexProperty);
        public static void SetCaretIndex(DependencyObject d, int value) => d.SetValue(CaretIndexProperty, value);

        public static int GetSelectionStart(DependencyObject d) => (int)d.GetValue(SelectionStartProperty);
        public static void SetSelectionStart(DependencyObject d, int value) => d.SetValue(SelectionStartProperty, value);

        public static int GetSelectionLength(DependencyObject d) => (int)d.GetValue(SelectionLengthProperty);
        public static void SetSelectionLength(DependencyObject d, int value) => d.SetValue(SelectionLengthProperty, value);

        /// <summary>
        /// Each callback passes read and write accessors for its matching TextBox property.
        /// </summary>
        private static void OnCaretIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Übernehmen(d, e, t => t.CaretIndex, (t, wert) => t.CaretIndex = wert);
        }

        private static void OnSelectionStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Übernehmen(d, e, t => t.SelectionStart, (t, wert) => t.SelectionStart = wert);
        }

        private static void OnSelectionLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Übernehmen(d, e, t => t.SelectionLength, (t, wert) => t.SelectionLength = wert);
        }

        /// <summary>
        /// Shared by all three callbacks: it clamps the new value and writes it only if it differs,
        /// which ends the loop with TextBox_SelectionChanged, whose write-back triggers this
        /// callback again with an equal value.
        /// </summary>
        private static void Übernehmen(DependencyObject d, DependencyPropertyChangedEventArgs e, Func<TextBox, int> lesen, Action<TextBox, int> setzen)
        {
            // Subscribing happens here, so updates from the TextBox back to the view model start
            // only after one of these properties first changes on it; a non-TextBox yields null
            // and nothing is written.
            var textBox = Anmelden(d);
            var wert = Begrenzt(textBox, (int)e.NewValue);
            if (textBox != null && lesen(textBox) != wert)
            {
                setzen(textBox, wert);
            }
        }

        private static int Begrenzt(TextBox textBox, int wert)
        {
            var länge = textBox?.Text?.Length ?? 0;
            // Example: with Text "abc", 7 becomes min(7, 3) = 3 and -1 becomes max(0, -1) = 0, so
            // the -1 default never reaches the TextBox.
            return Math.Max(0, Math.Min(wert, länge));
        }

        private static TextBox Anmelden(DependencyObject d)
        {
            var textBox = d as TextBox;
            if (textBox != null)
            {
                // Removing before adding keeps exactly one handler, even though this runs on every
                // change.
                textBox.SelectionChanged -= TextBox_SelectionChanged;
                textBox.SelectionChanged += TextBox_SelectionChanged;
            }
            return textBox;
        }

        /// <summary>
        /// Copies all three TextBox values after each caret move or selection change.
        /// </summary>
        private static void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // SetCurrentValue changes the value without replacing the binding, so the two-way
            // binding still pushes it on to the view model.
            textBox.SetCurrentValue(CaretIndexProperty, textBox.CaretIndex);
            textBox.SetCurrentValue(SelectionStartProperty, textBox.SelectionStart);
            textBox.SetCurrentValue(SelectionLengthProperty, textBox.SelectionLength);
        }
    }
}
