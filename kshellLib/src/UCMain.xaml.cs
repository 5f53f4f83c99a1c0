/*
 * Hosts the main shell screen. It shows a panel of launch buttons built from
 * WindowsApplicationHelper.WindowsApplications and filtered by the current unlock state, next to
 * fixed restart, remote-support and application buttons. The embedded password control reports
 * unlock changes. Each change stores the state globally, rebuilds the buttons and swaps which
 * panel is visible. On load the control ensures the remote-support download, sets the wallpaper
 * and recreates the RenvenoApplicationHelper, whose events drive the two bindable enabled flags.
 * It then runs a pending update if a marker file exists and checks cleanup.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using kshellLib.Helpers;

namespace kshellLib
{
    public partial class UCMain : UserControl, INotifyPropertyChanged
    {
        private readonly WindowsCleanupHelper _windowsCleanupHelper = new WindowsCleanupHelper();
        private readonly TeamViewerDownloadHelper _teamViewerDownloadHelper = new TeamViewerDownloadHelper();
        /// <summary>
        /// Recreated on every Loaded, so its event handlers are detached from the previous instance
        /// before the new one is wired.
        /// </summary>
        private RenvenoApplicationHelper _renvenoApplicationHelper;
        private bool _btnRenvenoApplicationIsEnabled;

        /// <summary>
        /// Read-only for bindings; changes arrive only through
        /// RenvenoApplicationHelperIsEnabledStateChanged, which raises PropertyChanged for this
        /// name.
        /// </summary>
        public bool BtnRenvenoApplicationIsEnabled
        {
            get { return _btnRenvenoApplicationIsEnabled; }
        }


        private bool _btnNeustartIsEnabled;

        /// <summary>
        /// Set by the helper's restart event or an unlock, never by a setter, so PropertyChanged
        /// must be raised by hand after each write.
        /// </summary>
        public bool BtnNeustartIsEnabled
        {
            get { return _btnNeustartIsEnabled; }
        }

        private const string TEMP_PATH = @"C:\Temp";

        public UCMain()
        {
            InitializeComponent();
            this.Background = this.Resources["CMSelectedBackgroundBrush"] as Brush;

            // The version is read from the executing assembly's metadata, so it follows the
            // assembly version of this library.
            _tbVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Wired once in the constructor because the helper is created with the control; a
            // finished download rebuilds the buttons so a newly available executable can appear.
            _teamViewerDownloadHelper.TeamViewerDownloadSuccessful += _teamViewerDownloadHelper_TeamViewerDownloadSuccessful;
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Old buttons are removed from the end backwards so the indices still to visit stay valid.
        /// Clearing Tag and Click keeps removed buttons from holding the application or the
        /// handler.
        /// </summary>
        private void RebuildApplicationButtons()
        {
            for (var i = wpButtons.Children.Count - 1; i >= 0; i--)
            {
                var element = wpButtons.Children[i];
                wpButtons.Children.RemoveAt(i);
                var button = element as Button;
                if (button != null)
                {
                    button.Tag = null;
                    button.Click -= button_Click;
                }
            }

            foreach (var application in WindowsApplicationHelper.WindowsApplications)
            {
                // Relies on the enum ordering: an application shows only when its required
                // UnlockState is not above the current one.
                if (WindowsApplicationHelper.AktUnlockState < application.UnlockState)
                {
                    continue;
                }

                // Entries that report they cannot be executed are skipped, so no dead button is
                // shown.
                if (!application.IsExecuteable())
                {
                    continue;
                }

                var button = new Button
                {
                    Margin = new Thickness(3),
                    Padding = new Thickness(10),
                    Content = application.AnzeigeName,
                    Style = Resources["CMButton"] as Style,
                    Tag = application,
                };
                button.Click += button_Click;
                wpButtons.Children.Add(button);
            }
        }

        private void RenvenoApplicationHelperIsEnabledStateChanged(bool isEnabled)
        {
            _btnRenvenoApplicationIsEnabled = isEnabled;
            OnPropertyChanged("BtnRenvenoApplicationIsEnabled");
        }


        private void btnRenvenoApplication_Click(object sender, RoutedEventArgs e)
        {
            _renvenoApplicationHelper.StartRenvenoApplication(_renvenoApplicationHelper.RenvenoApplicationExePath);
        }

        /// <summary>
        /// Launch handler shared by every generated button; the application comes from the button's
        /// Tag, and a sender or Tag of another type is ignored.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            var application = button.Tag as KShellFunction;
            if (application == null)
            {
                return;
            }

            // For the entry with this display name, the peripheral power-off program runs first,
            // if present, before the entry's own process. WaitForExit holds the UI thread until it
            // ends; a failure is only shown and the shutdown entry still starts.
            if (application.AnzeigeName == "Herunterfahren")
            {
                var programData = Path.Combine(EnvironmentVariableHelper.ProgramData, @"Renveno GmbH");
                if (Directory.Exists(programData))
                {
                    var path = Path.Combine(programData, @"PeripheriePowerOff");
                    if (Directory.Exists(path))
                    {
                        var pathExe = Path.Combine(path, @"PeripheriePowerOff.exe");
                        if (File.Exists(pathExe))
                        {
                            try
                            {
                                using (var proc = Process.Start(new ProcessStartInfo(pathExe) { UseShellExecute = true, WorkingDirectory = path }))
                                {
                                    proc.WaitForExit();
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString());
                            }
                        }
                    }
                }
            }

            application.StartProcess();
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, hence the -= before +=
        /// pairs and the unsubscription of the previous helper.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _teamViewerDownloadHelper.EnsureTeamViewerDownloaded();

            ucPassword.UnlockedStateChanged -= ucPassword_UnlockedStateChanged;
            ucPassword.UnlockedStateChanged += ucPassword_UnlockedStateChanged;

            DesktopWallpaperHelper.SetRenvenoWallpaperAsync();

            RebuildApplicationButtons();

            if (_renvenoApplicationHelper != null)
            {
                _renvenoApplicationHelper.IsEnabledStateChanged -= RenvenoApplicationHelperIsEnabledStateChanged;
                _renvenoApplicationHelper.IsNeustartStateChanged -= _renvenoApplicationHelper_IsNeustartStateChanged;
            }

            _renvenoApplicationHelper = new RenvenoApplicationHelper(true);
            _renvenoApplicationHelper.IsEnabledStateChanged += RenvenoApplicationHelperIsEnabledStateChanged;
            _renvenoApplicationHelper.IsNeustartStateChanged += _renvenoApplicationHelper_IsNeustartStateChanged;

            btnRenvenoApplication.Content = _renvenoApplicationHelper.ApplicationName;

            // The marker file means an update is pending. It is deleted before the installer
            // starts, so the update runs once per marker; the process object is disposed right
            // after Start without waiting for it.
            var tempFile = Path.Combine(TEMP_PATH, "CompactPlusInstallHelperData.txt");
            if (File.Exists(tempFile))
            {
               File.Delete(tempFile);
               var exePath = Path.Combine(TEMP_PATH, "CompactPlusUpdate.exe");
               if (File.Exists(exePath))
               {
                   using (var updateProcess = new Process { EnableRaisingEvents = false, StartInfo = { FileName = exePath, Arguments = "/v\" /qb!\"" } })
                   {
                       updateProcess.Start();
                   }
               }
            }
            
            _windowsCleanupHelper.CheckCleanup();
        }

        /// <summary>
        /// Once unlocked, restart stays enabled whatever the helper reports; only in the LOCKED
        /// state does the event value decide.
        /// </summary>
        private void _renvenoApplicationHelper_IsNeustartStateChanged(bool isEnabled)
        {
            if (WindowsApplicationHelper.AktUnlockState != UnlockState.LOCKED)
            {
                _btnNeustartIsEnabled = true;
            }
            else
            {
                _btnNeustartIsEnabled = isEnabled;
            }
            OnPropertyChanged("BtnNeustartIsEnabled");
        }

        private void _teamViewerDownloadHelper_TeamViewerDownloadSuccessful()
        {
            RebuildApplicationButtons();
        }

        /// <summary>
        /// Stores the state globally before rebuilding, because RebuildApplicationButtons filters
        /// on WindowsApplicationHelper.AktUnlockState.
        /// </summary>
        private void ucPassword_UnlockedStateChanged(UnlockState unlockState)
        {
            WindowsApplicationHelper.AktUnlockState = unlockState;
            RebuildApplicationButtons();

            if (unlockState == UnlockState.LOCKED)
            {
                ucPassword.Visibility = Visibility.Visible;
                wpButtons.Visibility = Visibility.Hidden;
            }
            else
            {
                _btnNeustartIsEnabled = true;
                OnPropertyChanged("BtnNeustartIsEnabled");
                ucPassword.Visibility = Visibility.Hidden;
                wpButtons.Visibility = Visibility.Visible;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Forced immediate restart: -r restarts, -f closes applications without prompting, -t 0
        /// removes the delay.
        /// </summary>
        private void btnNeustart_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.StartProcess("shutdown", @"-r -f -t 0", false);
        }

        private void btnTeamViewer_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.StartProcess(Path.Combine(EnvironmentVariableHelper.SystemDrive, @"TeamViewer\TeamViewerQS_de.exe"), "", false);
        }
    }
}
