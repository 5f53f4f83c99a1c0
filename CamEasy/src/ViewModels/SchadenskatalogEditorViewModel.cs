/*
 * Opens an external editor when this view model is created. If the executable exists at the fixed
 * path, it is started unless a process with a matching name is already running, and its window is
 * then brought to the front; otherwise an error message is shown. When the editor was started from
 * here, its exit calls manager.LoadSchadenskatalog so that edits made in it are picked up.
 */
using Caliburn.Micro;
using CamEasy.Schadenskatalog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using pelriRel;

namespace CamEasy.ViewModels
{
    public class SchadenskatalogEditorViewModel : Screen
    {
        private readonly SchadenskatalogManager manager;

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Scans all processes for one whose lower-cased name contains the editor's name, and
        /// returns the main window handle of the first match, or IntPtr.Zero when none matches.
        /// </summary>
        public IntPtr SchadenskatalogEditorProcessHandle
        {
            get
            {
                var processHandle = IntPtr.Zero;
                Process[] allProcesses = Process.GetProcesses();
                foreach (var process in allProcesses)
                {
                    if (process.ProcessName.ToLower().Contains("compactplustextstorageeditor"))
                    {
                        processHandle = process.MainWindowHandle;
                        break;
                    }
                }
                return processHandle;
            }
        }

        public SchadenskatalogEditorViewModel(SchadenskatalogManager manager)
        {
            this.manager = manager;

            string path = @"C:\Program Files\Easy\SchadenskatalogEditor\CompactPlusTextstorageEditor.exe";

            if (File.Exists(path))
            {
                StartApp(path);
            }
            else
            {
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s2500"));
            }
        }

        public void StartApp(string applicationName)
        {
            try
            {
                if (SchadenskatalogEditorProcessHandle == IntPtr.Zero)
                {
                    Process configurator = new Process
                    {
                        StartInfo = { FileName = applicationName, CreateNoWindow = true },
                        EnableRaisingEvents = true
                    };

                    // Exited is raised only because EnableRaisingEvents is set. An editor that was
                    // already running gets no handler, so closing it does not reload the
                    // catalogue.
                    configurator.Exited += SchadenskatalogProcess_Exited;

                    configurator.Start();
                }

                SetForegroundWindow(SchadenskatalogEditorProcessHandle);
            }
            catch (ArgumentException argumentException)
            {
                Console.WriteLine(argumentException.Message);
            }
        }

        private void SchadenskatalogProcess_Exited(object sender, EventArgs e)
        {
            // Der Schadenskatalog muss neu geladen werden, wenn der Editor geschlossen wird
            manager.LoadSchadenskatalog();
        }
    }
}
