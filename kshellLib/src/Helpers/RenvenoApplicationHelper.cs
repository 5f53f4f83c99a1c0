/*
 * Probes fixed install folders for three vendor programs once, at construction. Each hit
 * overwrites ApplicationName, the watched process name and the default executable path, so the
 * last one found (zalvoDor, then Easy, then CompactPlus) becomes the default. The Start methods
 * launch a known path, but only while none of the found programs is running. A never-ending
 * BackgroundWorker loop polls the process list each second. It raises IsEnabledStateChanged and
 * IsNeustartStateChanged only when the computed state differs from the last state it sent, and
 * IsEnabledStateChanged also on its first pass.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using kshellLib.Helpers;

#endregion

namespace kshellLib.Helpers
{
    public class RenvenoApplicationHelper : INotifyPropertyChanged
    {
        #region member

        private readonly string _zalvoDorSoftwarePath = String.Empty;
        private readonly string _recordingSoftwarePath = String.Empty;
        private readonly string _compactPlusSoftwarePath = String.Empty;
        private readonly string _renvenoApplicationExePath = String.Empty;
        private readonly string _arguments = String.Empty;

        private readonly BackgroundWorker _bgwCheckRunning;
        private bool _lastIsEnabled;
        private bool _isEnabledSent;
        private bool _lastIsEnabledNeustart;
        private readonly string _processName;
        private int _foundApplictions;

        private List<string> _processNames = new List<string>();

        #endregion

        #region ctor

        public RenvenoApplicationHelper(bool startIfOnlyOneFound)
        {
            //32bit/64bit
            bool is64Bit = EnvironmentVariableHelper.IsWindows64Bit;
            
            // On a 32-bit system there is no separate x86 folder, so both base paths resolve to
            // EnvironmentVariableHelper.ProgramFiles.
            string programFilesX86Path = is64Bit ? EnvironmentVariableHelper.ProgramFilesX86 : EnvironmentVariableHelper.ProgramFiles;
            string programFilesPath = EnvironmentVariableHelper.ProgramFiles;

            string compactPlusPathX86 = programFilesX86Path + @"\Renveno GmbH\CompactPlus\CompactPlus.exe";
            string compactPlusPath64bit = programFilesPath + @"\Easy\Easy.exe";

            var pathsZalvoDor = new List<string>();

            pathsZalvoDor.Add(programFilesX86Path + string.Format(@"\Renveno GmbH\zalvoDor{0}\zalvoDor.exe", ""));
            // Years are added newest first, so FirstOrDefault prefers the latest edition. For
            // example, with "zalvoDor 2019" and "zalvoDor 2015" both present, the 2019 path wins. An
            // unversioned "zalvoDor" folder outranks every year because it was added first.
            for (int year = 2040; year >= 2012; year--)
            {
                pathsZalvoDor.Add(programFilesX86Path + string.Format(@"\Renveno GmbH\zalvoDor{0}\zalvoDor.exe", " " + year));
            }
            pathsZalvoDor.Add(programFilesX86Path + string.Format(@"\Renveno GmbH\zalvoDor{0}\zalvoDor.exe", string.Empty));

            // FirstOrDefault returns null when no candidate exists, which is why the check below
            // tests for null rather than an empty string.
            string zalvoDorPath = pathsZalvoDor.FirstOrDefault(x=>File.Exists(x));

            if (zalvoDorPath != null)
            {
                ApplicationName = "zalvoDor";
                _processName = "zalvoDor";
                _processNames.Add("zalvoDor");

                _renvenoApplicationExePath = zalvoDorPath;
                _zalvoDorSoftwarePath = zalvoDorPath;

                FoundApplictions++;
            }

            if (File.Exists(compactPlusPath64bit))
            {
                ApplicationName = "Easy";
                _processName = "Easy";
                _processNames.Add("Easy");

                _renvenoApplicationExePath = compactPlusPath64bit;
                _recordingSoftwarePath = compactPlusPath64bit;

                FoundApplictions++;
            }

            // Checked last, so when for example zalvoDor and CompactPlus are both installed,
            // ApplicationName becomes "CompactPlus", FoundApplictions is 2 and
            // RenvenoApplicationExePath points at CompactPlus.
            if (File.Exists(compactPlusPathX86))
            {
                ApplicationName = "CompactPlus";
                _processName = "CompactPlus";
                _processNames.Add("CompactPlus");

                _renvenoApplicationExePath = compactPlusPathX86;
                _compactPlusSoftwarePath = compactPlusPathX86;

                FoundApplictions++;
            }

            // Starting without user input happens only when exactly one program was found. With
            // zero or several, the caller must pick one through the Start methods.
            if (FoundApplictions == 1 & startIfOnlyOneFound)
            {
                StartRenvenoApplication(RenvenoApplicationExePath);
            }

            // Started last, after all paths are fixed, because the worker reads _processNames from
            // another thread.
            _bgwCheckRunning = new BackgroundWorker();
            _bgwCheckRunning.DoWork += _bgwCheckRunning_DoWork;
            _bgwCheckRunning.RunWorkerAsync();
        }

        #endregion

        #region properties

        public string ApplicationName { get; private set; }
        public string RecordingSoftwarePath
        {
            get { return _recordingSoftwarePath; }
        }

        public string CompactPlusSoftwarePath
        {
            get { return _compactPlusSoftwarePath; }
        }

        public string RenvenoApplicationExePath
        {
            get { return _renvenoApplicationExePath; }
        }

        public string ZalvoDorSoftwarePath
        {
            get { return _zalvoDorSoftwarePath; }
        }

        /// <summary>
        /// Ranges from 0 to 3, one per program found.
        /// </summary>
        public int FoundApplictions
        {
            get { return _foundApplictions; }
            private set { _foundApplictions = value; }
        }

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<bool> IsEnabledStateChanged;
        public event Action<bool> IsNeustartStateChanged;

        #endregion

        #region methods

        private void OnIsEnabledChanged(bool isEnabled)
        {
            if (IsEnabledStateChanged != null)
                IsEnabledStateChanged(isEnabled);
        }

        private void OnIsNeustartStateChanged(bool isEnabled)
        {
            if (IsNeustartStateChanged != null)
                IsNeustartStateChanged(isEnabled);
        }



        /// <summary>
        /// Process.ProcessName is the executable name without ".exe", so it compares directly with
        /// the stored names. Any process with a matching name counts, whoever started it.
        /// </summary>
        private bool IsRenvenoApplicationRunning()
        {
            if (!_processNames.Any())
                return false;

            Process[] processes = Process.GetProcesses();
            try
            {
                foreach (Process process in processes)
                {
                    if (_processNames.Contains(process.ProcessName))
                        return true;
                }
            }
            finally
            {
                foreach (Process process in processes)
                    process.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Scans every process's main window title for the exact configuring text. This does not
        /// depend on which programs were found.
        /// </summary>
        private bool IsRenvenoApplicationConfiguring()
        {
            Process[] processes = Process.GetProcesses();
            try
            {
                foreach (Process process in processes)
                {
                    if (process.MainWindowTitle == "configuring zalvoDor...")
                        return true;
                }
            }
            finally
            {
                foreach (Process process in processes)
                    process.Dispose();
            }

            return false;
        }

        public void StartRecordingSoftware()
        {
            StartRenvenoApplication(RecordingSoftwarePath);
        }

        public void StartZalvoDorSoftware()
        {
            StartRenvenoApplication(ZalvoDorSoftwarePath);
        }

        public void StartCompactPlusSoftware()
        {
            StartRenvenoApplication(CompactPlusSoftwarePath);
        }

        public void StartRenvenoApplication(string applicationPath)
        {
            // Path properties stay String.Empty for programs that were not found, so starting a
            // missing program returns here and does nothing.
            if (applicationPath == String.Empty)
                return;

            // One running instance of any found program blocks starting all of them, not just the
            // requested one.
            if (IsRenvenoApplicationRunning())
                return;

            // The path always contains a backslash because every stored path is built as a base
            // folder plus "\...". This yields the executable's folder, which becomes the working
            // directory.
            int pos = applicationPath.LastIndexOf('\\');
            string pathAppFolder = applicationPath.Substring(0, pos);


            if (File.Exists(applicationPath))
            {
                var startInfo = new ProcessStartInfo(applicationPath, _arguments);
                startInfo.WorkingDirectory = pathAppFolder;
                try
                {
                    // Any exception from Process.Start is swallowed, so the caller gets no signal
                    // that the launch failed.
                    Process.Start(startInfo)?.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region eventHandler

        /// <summary>
        /// DoWork runs on a thread-pool thread, so both events fire off the UI thread. WPF handlers
        /// must dispatch before touching controls.
        /// </summary>
        private void _bgwCheckRunning_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // Start stays enabled only while nothing is running and no configuring window
                // exists. Restart is disabled only during configuring.
                bool isEnabled = false;
                bool isEnabledNeustart = true;
                if (!IsRenvenoApplicationRunning() && !IsRenvenoApplicationConfiguring())
                    isEnabled = true;

                if (IsRenvenoApplicationConfiguring())
                    isEnabledNeustart = false;

                // Both last-state fields start false. The first pass always raises
                // IsEnabledStateChanged, and IsNeustartStateChanged(true) too if nothing is
                // configuring.
                if (isEnabled != _lastIsEnabled || !_isEnabledSent)
                {
                    OnIsEnabledChanged(isEnabled);
                    _lastIsEnabled = isEnabled;
                    _isEnabledSent = true;
                }

                if (isEnabledNeustart != _lastIsEnabledNeustart)
                {
                    OnIsNeustartStateChanged(isEnabledNeustart);
                    _lastIsEnabledNeustart = isEnabledNeustart;
                }


                // State changes reach subscribers up to about a second late.
                Thread.Sleep(1000);
            }
        }

        #endregion
    }
}
