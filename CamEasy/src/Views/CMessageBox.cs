/*
 * Das Meldungsfenster von CamEasyMessageBox: das Fenster KMessageBox aus Utilities mit den
 * gleichwertigen CMessageBox-Aufzählungen (gleiche Werte) und dem Ergebnis als CMessageBoxResult.
 */
using System;
using Utilities;

namespace CamEasy.Views
{
    public class CMessageBox : KMessageBox
    {
        public CMessageBox(string messageBoxText, string caption, CMessageBoxButton button, CMessageBoxImage icon, CMessageBoxResult defaultResult, CMessageBoxOptions options, Exception ex, bool showSendException, string sendExceptionText, string checkBoxText = "", string firstLineContent = "", bool modal = true)
            : base(messageBoxText, caption, (KMessageBoxButton)button, (KMessageBoxImage)icon, (KMessageBoxResult)defaultResult, (KMessageBoxOptions)options, ex, showSendException, sendExceptionText, checkBoxText, firstLineContent, modal)
        {
        }

        public new CMessageBoxResult Result
        {
            get { return (CMessageBoxResult)base.Result; }
        }
    }
}
