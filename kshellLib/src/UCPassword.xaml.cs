/*
 * Code-behind for a password pad. On-screen key buttons append their text to the password box,
 * reset clears it, and OK checks the entry with PasswordHelper.UnlockAttempt. The result is
 * published through UnlockedStateChanged, which fires only when the result differs from the last
 * one published.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using kshellLib.Helpers;

namespace kshellLib
{
    public partial class UCPassword : UserControl
    {
        /// <summary>
        /// Starts at the enum's default value, so an attempt whose result equals that value raises
        /// no event.
        /// </summary>
        private UnlockState _lastUnlocked;

        public UCPassword()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Repeated results are swallowed, which means subscribers only see actual transitions
        /// between unlock states.
        /// </summary>
        private void UnlockedStateChangedInvocator(UnlockState unlockState)
        {
            if (unlockState == _lastUnlocked)
            {
                return;
            }
            _lastUnlocked = unlockState;

            var handler = UnlockedStateChanged;
            if(handler != null)
            {
                handler(unlockState);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            pbEingabe.Clear();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var unlockState = PasswordHelper.UnlockAttempt(pbEingabe.Password);
            UnlockedStateChangedInvocator(unlockState);
        }

        public event Action<UnlockState> UnlockedStateChanged;

        /// <summary>
        /// Shared handler for the keypad buttons; only string content is appended, so buttons with
        /// other content do nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null || btn.Content == null || !(btn.Content is String))
            {
                return;
            }
            pbEingabe.Password += (string)btn.Content;
        }
    }
}
