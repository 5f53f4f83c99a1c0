/*
 * Builds the catalog of shell functions, each tagged with the UnlockState it belongs to.
 * KShellFunction holds a display name, a visibility flag and that state, and declares
 * IsExecuteable and StartProcess. WindowsApplication starts an external executable through
 * ProcessHelper, while WindowOpener shows a WPF window of a given type modally.
 * WindowsApplicationHelper builds the list once on first access and keeps it, together with the
 * current unlock state AktUnlockState, in static members shared by the whole process.
 */
using kshellLib.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace kshellLib.Helpers
{
    public class WindowsApplicationHelper
    {
        #region private Felder
        /// <summary>
        /// Null until WindowsApplications is first read; afterwards it holds the one shared list.
        /// </summary>
        private static List<KShellFunction> _windowsApplications;
        #endregion
        #region öffentliche Eigenschaften
        /// <summary>
        /// Gibt den aktuellen Freischaltstatus an
        /// </summary>
        public static UnlockState AktUnlockState { get; set; }

        /// <summary>
        /// Liste von Programmen und Pfaden für Windows-Programme, die innerhalb der Kshell einfach gestartet werden
        /// Pfade werden mit Umgebungsvariablen bereits abgestimmt
        /// </summary>
        public static List<KShellFunction> WindowsApplications
        {
            // Only the first read builds the list; later reads return the same instance, so
            // changes callers make to it persist.
            get
            {
                if (_windowsApplications == null)
                {
                    _windowsApplications = new List<KShellFunction>();

                    // Base directory for the Internet Explorer entry, read once per build from the
                    // EnvironmentVariableHelper property.
                    var programFiles64ForRenveno = EnvironmentVariableHelper.StandardProgramFilesPathForRenvenoApplications;
                    //Windows Programm
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "CommandLine", EnvironmentVariableHelper.ComSpec, "") { ProcessName = "cmd" });
                    // Entries without an initializer leave ProcessName null.
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "Systemsteuerung", EnvironmentVariableHelper.WinDir + @"\System32\control.exe", ""));
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_USER, "Explorer", EnvironmentVariableHelper.WinDir + @"\explorer.exe", "") { ProcessName = "explorer" });
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "Internet Explorer", programFiles64ForRenveno + @"\Internet Explorer\iexplore.exe", "") { ProcessName = "iexplore" });
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "Taskmanager", EnvironmentVariableHelper.WinDir + @"\System32\taskmgr.exe", "") { ProcessName = "taskmgr" });
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "regedit", EnvironmentVariableHelper.WinDir + @"\regedit.exe", "") { ProcessName = "regedit" });
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "Ereignisanzeige", EnvironmentVariableHelper.WinDir + @"\System32\eventvwr.exe", ""));
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "msconfig", EnvironmentVariableHelper.WinDir + @"\System32\msconfig.exe", "") { ProcessName = "msconfig" });
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "Systemeinstellungen", EnvironmentVariableHelper.WinDir + @"\System32\SystemPropertiesComputerName.exe", "") { ProcessName = "SystemPropertiesComputerName" });
                    // The arguments shut the machine down (-s) immediately (-t 0) and force
                    // running programs closed (-f).
                    _windowsApplications.Add(new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "Herunterfahren", Path.Combine(EnvironmentVariableHelper.WinDir, @"System32\shutdown.exe"), "-s -f -t 0"));                 
                    //Intern geöffnet
                    _windowsApplications.Add(new WindowOpener(true, UnlockState.UNLOCKED_ADMIN, "Wlan Tool", typeof(WWlanTool)));
                }
                // Every call after the first returns the cached list without rebuilding it.
                return _windowsApplications;
            }
        }
        #endregion
    }

    /// <summary>
    /// Common base of catalog entries; the properties have protected setters, so only the
    /// constructor and subclasses assign them.
    /// </summary>
    public abstract class KShellFunction
    {
        #region öffentliche Eigenschaften
        public UnlockState UnlockState { get; protected set; }
        public string AnzeigeName { get; protected set; }
        public bool Show { get; protected set; }
        #endregion
        #region Konstruktoren
        public KShellFunction(bool show, UnlockState unlockState, string anzeigeName)
        {
            Show = show;
            UnlockState = unlockState;
            AnzeigeName = anzeigeName;
        }
        #endregion
        #region Methoden
        /// <summary>
        /// IsExecuteable reports whether StartProcess has something to run; each subclass decides
        /// how.
        /// </summary>
        public abstract bool IsExecuteable();
        public abstract void StartProcess();
        #endregion
    }

    public class WindowOpener : KShellFunction
    {
        #region private Felder
        /// <summary>
        /// Holds a type, not a window, so StartProcess creates a fresh instance on each call.
        /// </summary>
        private System.Type _window;
        #endregion
        #region Konstruktoren
        public WindowOpener(bool show, UnlockState unlockState, string anzeigeName, System.Type window) : base(show, unlockState, anzeigeName)
        {
            _window = window;
        }
        #endregion
        #region Methoden
        public override bool IsExecuteable()
        {
            // True whenever a type was given, without checking that it derives from Window.
            return (_window != null);
        }

        public override void StartProcess()
        {
            if (_window != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor; a type that
                // is not a Window yields null through the cast, and nothing is shown.
                Window wind = System.Activator.CreateInstance(_window) as Window;
                if(wind!=null)
                {
                    // ShowDialog blocks the caller until the window closes and has to run on the
                    // WPF UI thread.
                    wind.ShowDialog();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Entry that launches an executable file with fixed arguments.
    /// </summary>
    public class WindowsApplication : KShellFunction
    {
        #region öffentliche Eigenschaften
        /// <summary>
        /// Set through object initializers with the name minus ".exe", e.g. "cmd" for the command
        /// line entry.
        /// </summary>
        public string ProcessName { get; set; }
        public string FileName { get; private set; }
        public string Arguments { get; private set; }
        /// <summary>
        /// Starts as an empty list in the constructor.
        /// </summary>
        public List<Process> Processes { get; set; }
        #endregion
        #region Konstruktoren
        public WindowsApplication(bool show, UnlockState unlockState, string anzeigeName, string fileName, string arguments = "")
               : base(show, unlockState, anzeigeName)
        {
            Processes = new List<Process>();
            FileName = fileName;
            Arguments = arguments;
        }
        #endregion
        #region Methoden
        public override void StartProcess()
        {
            // Passes the stored path and arguments to ProcessHelper.StartProcess with false as the
            // third argument.
            ProcessHelper.StartProcess(FileName, Arguments, false);
        }

        public override bool IsExecuteable()
        {
            // False for a missing file and also for an empty or null path.
            return File.Exists(FileName);
        }
        #endregion
    }
}
