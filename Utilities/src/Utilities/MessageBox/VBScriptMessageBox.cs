/*
 * Shows a message box without blocking by writing a one-line VBScript MSGBOX call to a uniquely
 * named temporary file and launching it through a hidden cmd process. The flag value is built from
 * the same enum bit groups as the Windows message box, and the text is escaped for a VBScript
 * string literal. The method returns as soon as the process starts, so the user's choice is never
 * reported back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Utilities.MessageBox
{
    public static class VBScriptMessageBox
    {
        public enum Buttons : uint
        {
            OK_ONLY = 0,
            OK_CANCEL = 1,
            ABORT_RETRY_IGNORE = 2,
            YES_NO_CANCEL = 3,
            YES_NO = 4,
            RETRY_CANCEL = 5
        }

        public enum DefaultButtons : uint
        {
            DEFAULT_BUTTON1 = 0,
            DEFAULT_BUTTON2 = 0x100,
            DEFAULT_BUTTON3 = 0x200,
            DEFAULT_BUTTON4 = 0x300
        }

        public enum Icons : uint
        {
            NONE = 0,
            CRITICAL = 0x10,
            QUESTION = 0x20,
            EXCLAMATION = 0x30,
            INFORMATION = 0x40
        }

        public enum Modalities : uint
        {
            APPLICATION_MODAL = 0,
            SYSTEM_MODAL = 0x1000
        }

        public enum Results : uint
        {
            //
            // Zusammenfassung:
            //     The OK button was selected.
            OK = 1,

            //
            // Zusammenfassung:
            //     The Cancel button was selected.
            CANCEL = 2,

            //
            // Zusammenfassung:
            //     The Abort button was selected.
            ABORT = 3,

            //
            // Zusammenfassung:
            //     The Retry button was selected.
            RETRY = 4,

            //
            // Zusammenfassung:
            //     The Ignore button was selected.
            IGNORE = 5,

            //
            // Zusammenfassung:
            //     The Yes button was selected.
            YES = 6,

            //
            // Zusammenfassung:
            //     The No button was selected.
            NO = 7
        }

        public static void ShowAsync(string message, string title = "", Buttons button = Buttons.OK_ONLY, Icons icon = Icons.NONE, DefaultButtons defaultButtons = DefaultButtons.DEFAULT_BUTTON1, Modalities modality = Modalities.APPLICATION_MODAL)
        {
            // The enums occupy separate bit ranges, so adding them equals OR-ing them. For
            // example, YES_NO (4) + QUESTION (0x20) + DEFAULT_BUTTON2 (0x100) gives 0x124, written
            // into the script as 292.
            uint type = 0U;
            type += (uint)button;
            type += (uint)icon;
            type += (uint)defaultButtons;
            type += (uint)modality;

            Guid guid = Guid.NewGuid();
            FileInfo vbs = new FileInfo(Path.Combine(Path.GetTempPath(), guid + ".vbs"));

            // Doubling quotes and turning each line break into a vbCrLf concatenation keeps the
            // text one valid VBScript string literal. The message must not be null, while a null
            // title is treated as empty.
            string msgbox_message = message.Replace("\"", "\"\"").Replace(Environment.NewLine, "\" & vbCrLf & \"");
            string msgbox_title = (title ?? string.Empty).Replace("\"", "\"\"");

            // For message Hi, type 64 and title Info, the script's first line reads MSGBOX "Hi",64,"Info".
            // The second line removes the script file once the box is closed.
            string vbs_script = "MSGBOX \"{0}\",{1},\"{2}\"" + "\r\n" + "CreateObject(\"Scripting.FileSystemObject\").DeleteFile WScript.ScriptFullName";
            vbs_script = string.Format(vbs_script, msgbox_message, type, msgbox_title);

            File.WriteAllText(vbs.FullName, vbs_script);

            Process p = new Process
            {
                StartInfo =
                {
                    FileName = "cmd",
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            string params_script = "/Q /C \"call \"" + vbs.FullName + "\"\"";
            string p_args = string.Format(params_script, guid);
            p.StartInfo.Arguments = p_args;

            try
            {
                p.Start();
            }
            finally
            {
                p.Dispose();
            }
        }
    }
}
