/*
 * Shows a blocking Windows message box through the user32 MessageBox function and returns which
 * button closed it. The enums mirror that function's flag groups and return codes. Show adds one
 * value from each group into the type argument, which works because the groups use separate bits.
 */
using System;
using System.Runtime.InteropServices;

namespace Utilities.MessageBox
{
    public static class WinAPIMessageBox
    {
        public enum Buttons : uint
        {
            OK_ONLY = 0U,
            OK_CANCEL = 1U,
            ABORT_RETRY_IGNORE = 2U,
            YES_NO_CANCEL = 3U,
            YES_NO = 4U,
            RETRY_CANCEL = 5U,
            /// <summary>
            /// This choice returns TRY_AGAIN (10) or CONTINUE (11), values that the VBScript
            /// variant's Results lacks.
            /// </summary>
            CANCEL_TRY_CONTINUE = 6U
        }

        public enum DefaultButtons : uint
        {
            DEFAULT_BUTTON1 = 0U,
            DEFAULT_BUTTON2 = 0x100U,
            DEFAULT_BUTTON3 = 0x200U,
            DEFAULT_BUTTON4 = 0x300U
        }

        public enum Icons : uint
        {
            NONE = 0U,
            STOP = 0x10U,
            QUESTION = 0x20U,
            EXCLAMATION = 0x30U,
            INFORMATION = 0x40U
        }

        public enum Modalities : uint
        {
            APPLICATION_MODAL = 0U,
            SYSTEM_MODAL = 0x1000U,
            TASK_MODAL = 0x2000U
        }

        public enum Results : uint
        {
            //
            // Zusammenfassung:
            //     The OK button was selected.
            OK = 1U,

            //
            // Zusammenfassung:
            //     The Cancel button was selected.
            CANCEL = 2U,

            //
            // Zusammenfassung:
            //     The Abort button was selected.
            ABORT = 3U,

            //
            // Zusammenfassung:
            //     The Retry button was selected.
            RETRY = 4U,

            //
            // Zusammenfassung:
            //     The Ignore button was selected.
            IGNORE = 5U,

            //
            // Zusammenfassung:
            //     The Yes button was selected.
            YES = 6U,

            //
            // Zusammenfassung:
            //     The No button was selected.
            NO = 7U,

            //
            // Zusammenfassung:
            //     The Try Again button was selected.
            TRY_AGAIN = 10U,

            //
            // Zusammenfassung:
            //     The Continue button was selected.
            CONTINUE = 11U
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

        public static Results Show(string message, string title = "", Buttons button = Buttons.OK_ONLY, Icons icon = Icons.NONE, DefaultButtons defaultButtons = DefaultButtons.DEFAULT_BUTTON1, Modalities modality = Modalities.APPLICATION_MODAL)
        {
            // Example: OK_CANCEL (1) + EXCLAMATION (0x30) + SYSTEM_MODAL (0x1000) gives 0x1031.
            uint type = 0U;
            type += (uint)button;
            type += (uint)icon;
            type += (uint)defaultButtons;
            type += (uint)modality;
            // No owner window is passed, so the box is not tied to any application window, and the
            // call returns only after the user closes it. The int return is cast straight to
            // Results, giving 6 for Yes. A zero return on failure gives a value with no named
            // member.
            return (Results)(uint)MessageBox(IntPtr.Zero, message, title, type);
        }
    }
}
