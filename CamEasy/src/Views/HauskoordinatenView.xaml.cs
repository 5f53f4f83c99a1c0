/*
 * Lets the user rearrange the texts of the PLZ, Strasse and Hausnummer text blocks by dragging one
 * block onto another. Pressing the mouse on a block starts a drag whose payload is that block's
 * text, and entering a block accepts only text payloads, as a copy. A drop writes the payload into
 * the target block. If one of the other two blocks currently shows the same text, that block
 * receives the target's old text, so the two values swap. The source block is recognised only by
 * comparing strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for HauskoordinatenView.xaml
    /// </summary>
    public partial class HauskoordinatenView : CamEasy.UserControls.UserControlWithOverlay
    {
        public HauskoordinatenView()
        {
            InitializeComponent();
        }

        private void PLZ_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
            DataObject dataObj = new DataObject();
            dataObj.SetData(sender);
            // DoDragDrop does not return until the drag ends. The payload is only the PLZ string,
            // so the drop handlers cannot tell which element started the drag.
            DragDrop.DoDragDrop(textBlock, PLZTextblock.Text, DragDropEffects.Move | DragDropEffects.Copy);
        }

        private void PLZ_DragEnter(object sender, DragEventArgs e)
        {
            // Text payloads, such as the strings the three drag handlers start, are accepted as
            // Copy; anything else shows a no-drop cursor.
            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void PLZ_Drop(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(DataFormats.Text);
            // GetData yields null when no text format is present, and the target then stays
            // unchanged.
            if (data == null)
            {
                return;
            }
            string tempText = data.ToString();
            // The old PLZ text is kept so it can be handed back to whichever block the dropped
            // value came from.
            string replaceText = PLZTextblock.Text;
            PLZTextblock.Text = tempText;
            // Only the first matching block is swapped, with Strasse checked before Hausnummer.
            // Example: with PLZ "12345", dropping Strasse "Hauptweg" on PLZ gives PLZ "Hauptweg"
            // and Strasse "12345". Text that matches no block simply overwrites PLZ.
            if (StrasseTextblock.Text.Equals(tempText))
            {
                StrasseTextblock.Text = replaceText;
            }
            else
            {
                if (HausnummerTextblock.Text.Equals(tempText))
                {
                    HausnummerTextblock.Text = replaceText;
                }
            }
        }

        private void Strasse_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
            DragDrop.DoDragDrop(textBlock, StrasseTextblock.Text, DragDropEffects.Move | DragDropEffects.Copy);
        }

        private void Strasse_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void Strasse_Drop(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(DataFormats.Text);
            if (data == null)
            {
                return;
            }
            string tempText = data.ToString();
            string replaceText = StrasseTextblock.Text;
            StrasseTextblock.Text = tempText;
            // This is the same swap as in PLZ_Drop, with Strasse as the target. PLZ is checked
            // before Hausnummer, so if both hold the dropped text, only PLZ receives the old
            // street text.
            if (PLZTextblock.Text.Equals(tempText))
            {
                PLZTextblock.Text = replaceText;
            }
            else
            {
                if (HausnummerTextblock.Text.Equals(tempText))
                {
                    HausnummerTextblock.Text = replaceText;
                }
            }
        }

        private void Hausnummer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
            DataObject dataObj = new DataObject();
            dataObj.SetData(sender);
            DragDrop.DoDragDrop(textBlock, HausnummerTextblock.Text, DragDropEffects.Move | DragDropEffects.Copy);
        }

        private void Hausnummer_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void Hausnummer_Drop(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(DataFormats.Text);
            if (data == null)
            {
                return;
            }
            string tempText = data.ToString();
            string replaceText = HausnummerTextblock.Text;
            // Mirrors the other drop handlers. Dropping Hausnummer onto itself leaves all three
            // texts as they were, because any block that matches gets back the identical string.
            HausnummerTextblock.Text = tempText;
            if (PLZTextblock.Text.Equals(tempText))
            {
                PLZTextblock.Text = replaceText;
            }
            else
            {
                if (StrasseTextblock.Text.Equals(tempText))
                {
                    StrasseTextblock.Text = replaceText;
                }
            }
        }
    }
}
