/*
 * Start screen that offers up to three application launchers, each shown only when
 * RenvenoApplicationHelper reports a path for it. It also offers shutdown, remote support and a
 * hidden service menu. A registry value under HKCU selects one launcher to autostart. Load reads
 * that value and checks the matching radio button, and every radio change writes it back through
 * Save. Setting Autostart runs a one-second DispatcherTimer that counts down from 10 and then
 * launches the chosen software. _ignoreCheckChanged suppresses the radio handlers while the code
 * itself changes check states.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using kshellLib.Helpers;
using Microsoft.Win32;

namespace kshellLib
{
    public partial class UCStart
    {
        private RenvenoApplicationHelper _renvenoApplicationHelper;
        /// <summary>
        /// Counts clicks on the service menu button; the menu appears on the fifth and stays
        /// visible, while the counter keeps growing.
        /// </summary>
        private int serviceMenuClicked;
        /// <summary>
        /// Guard raised while code changes radio states, so the Checked and Unchecked handlers
        /// neither recurse nor save intermediate states.
        /// </summary>
        private bool _ignoreCheckChanged;
        /// <summary>
        /// Seconds left in the countdown; reset to 10 on each timer start and decremented once per
        /// tick.
        /// </summary>
        private int _autoStartIn = 10;
        /// <summary>
        /// 0 means no autostart; 1 selects the recording launcher, 2 the rbcan3D radio and
        /// StartZalvoDorSoftware, 3 the CompactPlus launcher.
        /// </summary>
        private int _autostart;
        private DispatcherTimer _timerAutoStart;
        
        public UCStart()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _renvenoApplicationHelper = new RenvenoApplicationHelper(false);
            if (_renvenoApplicationHelper != null)
            {
                _renvenoApplicationHelper.IsEnabledStateChanged += RenvenoApplicationHelperIsEnabledStateChanged;
            }

            // With at most one application found, the start buttons are disabled and the autostart
            // choices are hidden.
            if (_renvenoApplicationHelper.FoundApplictions <= 1)
            {
                EnableDisableButtons(false);
                rbcan3DAutoStart.Visibility = Visibility.Hidden;
                rbcRecordSoftwareAutoStart.Visibility = Visibility.Hidden;
                rbcCompactPlusSoftwareAutoStart.Visibility = Visibility.Hidden;
            }
            // The main window is sized to the primary screen minus 100 pixels and placed at 50,50,
            // so it is centred with a 50-pixel margin; for 1920x1080 it becomes 1820x980.
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.Width = SystemParameters.PrimaryScreenWidth - 100.0;
            Application.Current.MainWindow.Height = SystemParameters.PrimaryScreenHeight - 100.0;
            Application.Current.MainWindow.Top = 50.0;
            Application.Current.MainWindow.Left = 50.0;
            if (!String.IsNullOrEmpty(_renvenoApplicationHelper.CompactPlusSoftwarePath))
            {
                grdCompactPlusSoftware.Visibility = Visibility.Visible;
            }
            else
            {
                grdCompactPlusSoftware.Visibility = Visibility.Hidden;
            }
            if (!String.IsNullOrEmpty(_renvenoApplicationHelper.ZalvoDorSoftwarePath))
            {
                grdZalvoDorSoftware.Visibility = Visibility.Visible;
            }
            else
            {
                grdZalvoDorSoftware.Visibility = Visibility.Hidden;
            }
            if (!String.IsNullOrEmpty(_renvenoApplicationHelper.RecordingSoftwarePath))
            {
                grdRecordSoftware.Visibility = Visibility.Visible;
            }
            else
            {
                grdRecordSoftware.Visibility = Visibility.Hidden;
            }
            // Load runs after the panels are set up; a stored nonzero value starts the countdown
            // immediately.
            Load();
        }

        private void RenvenoApplicationHelperIsEnabledStateChanged(bool value)
        {
            EnableDisableButtonsWithDispatcher(value);
        }
        /// <summary>
        /// Queued through Dispatcher.BeginInvoke so the button changes run on the UI thread,
        /// whichever thread raises the helper's event.
        /// </summary>
        private void EnableDisableButtonsWithDispatcher(bool value)
        {
            Dispatcher.BeginInvoke(new Action(() => 
            {
                btnStartZalvoDorSoftware.IsEnabled = value;
                btnStartCompactPlusSoftware.IsEnabled = value;
                btnStartRecordSoftware.IsEnabled = value;
            }));
        }

        private void EnableDisableButtons(bool value)
        {
            btnStartZalvoDorSoftware.IsEnabled = value;
            btnStartCompactPlusSoftware.IsEnabled = value;
            btnStartRecordSoftware.IsEnabled = value;
        }

        /// <summary>
        /// Buttons are disabled before launching; they are re-enabled only when the helper raises
        /// IsEnabledStateChanged with true.
        /// </summary>
        private void BtnStartRecordSoftware_Click(object sender, RoutedEventArgs e)
        {
            EnableDisableButtons(false);
            _renvenoApplicationHelper.StartRecordingSoftware();
        }

        private void BtnStartZalvoDorSoftware_Click(object sender, RoutedEventArgs e)
        {
            EnableDisableButtons(false);
            _renvenoApplicationHelper.StartZalvoDorSoftware();
        }

        private void BtnShowServiceMenu_Click(object sender, RoutedEventArgs e)
        {
            serviceMenuClicked++;
            if (serviceMenuClicked >= 5)
            {
                ucServiceMenu.Visibility = Visibility.Visible;
            }
        }

        private void BtnStartCompactPlusSoftware_Click(object sender, RoutedEventArgs e)
        {
            EnableDisableButtons(false);
            _renvenoApplicationHelper.StartCompactPlusSoftware();
        }

        /// <summary>
        /// Runs the peripheral power-off program first if present and waits for it, blocking the UI
        /// thread. A failure is shown in a message box, and the forced immediate shutdown (-s -f -t
        /// 0) starts regardless.
        /// </summary>
        private void BtnHerunterfahren_Click(object sender, RoutedEventArgs e)
        {
            var programData = Path.Combine(EnvironmentVariableHelper.ProgramData, @"Renveno GmbH");
            if (Directory.Exists(programData))
            {
                var path = Path.Combine(programData, @"PeripheriePowerOff");
                if (Directory.Exists(path))
                {
                    var pathExe = Path.Combine(path, @"PeripheriePowerOff.exe");
                    if(File.Exists(pathExe))
                    {
                        try
                        {
                            using(var proc = Process.Start(new ProcessStartInfo(pathExe) { UseShellExecute = true, WorkingDirectory = path}))
                            {
                                proc.WaitForExit();
                            }
                        }
                        catch(Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }

            var app = new WindowsApplication(true, UnlockState.UNLOCKED_ADMIN, "Herunterfahren", Path.Combine(EnvironmentVariableHelper.WinDir, @"System32\shutdown.exe"), "-s -f -t 0");
            app.StartProcess();
        }

        /// <summary>
        /// The button is disabled on launch and re-enabled after five seconds, which blocks
        /// repeated launches in that window; a missing executable produces an error box instead.
        /// </summary>
        private void BtnTeamViewer_Click(object sender, RoutedEventArgs e)
        {
            var pathTeamViewer = Path.Combine(EnvironmentVariableHelper.SystemDrive, @"TeamViewer\TeamViewerQS_de.exe");
            if (File.Exists(pathTeamViewer))
            {
                btnTeamViewer.IsEnabled = false;
                ProcessHelper.StartProcess(pathTeamViewer, "", false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(EnableTeamViewerButton));
            }
            else
            {
                MessageBox.Show(pathTeamViewer + " nicht gefunden", pathTeamViewer + " nicht gefunden", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the sleep does not block the UI. The re-enable is sent
        /// back through the dispatcher because the button belongs to the UI thread.
        /// </summary>
        private void EnableTeamViewerButton(object state)
        {
            Thread.Sleep(5000);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnTeamViewer.IsEnabled = true;
            }));
        }

        public int Autostart
        {
            get { return _autostart; }
            // Acts only on a real change: 0 stops the countdown and any other value restarts it
            // from 10. The first change from the initial 0 is always to a nonzero value, so the
            // timer exists before StopAutoStartTimer can run.
            private set
            {
                if (_autostart != value)
                {
                    _autostart = value;
                    if (_autostart == 0)
                    {
                        StopAutoStartTimer();
                    }
                    else
                    {
                        StartAutoStartTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the timer after the first call and stops it first, so a new selection restarts
        /// the countdown rather than adding a second tick handler.
        /// </summary>
        private void StartAutoStartTimer()
        {
            if (_timerAutoStart == null)
            {
                _timerAutoStart = new DispatcherTimer();
                _timerAutoStart.Interval = TimeSpan.FromSeconds(1d);
                _timerAutoStart.Tick += _timerAutoStart_Tick;
            }
            else
            {
                _timerAutoStart.Stop();
            }
            _autoStartIn = 10;
            _timerAutoStart.Start();
        }

        /// <summary>
        /// Counts down from 10. The label shows "Autostart 9" after the first second and the launch
        /// happens on the tenth tick, after about ten seconds. A value outside 1 to 3 launches
        /// nothing.
        /// </summary>
        private void _timerAutoStart_Tick(object sender, EventArgs e)
        {
            _autoStartIn--;
            if (_autoStartIn == 0)
            {
                StopAutoStartTimer();
                if (Autostart == 1)
                {
                    _renvenoApplicationHelper.StartRecordingSoftware();
                }
                else if (Autostart == 2)
                {
                    _renvenoApplicationHelper.StartZalvoDorSoftware();
                }
                else if (Autostart == 3)
                {
                    _renvenoApplicationHelper.StartCompactPlusSoftware();
                }

                txtAutoStartIn.Text = "";
            }
            else
            {
                txtAutoStartIn.Text = "Autostart " + _autoStartIn.ToString();
            }
        }

        private void StopAutoStartTimer()
        {
            txtAutoStartIn.Text = "";
            _timerAutoStart.Stop();
        }

        /// <summary>
        /// Radio buttons are handled as exclusive by hand. The others are cleared under the guard
        /// so their Unchecked handlers return early, and then Save writes the single new choice.
        /// </summary>
        private void Rbcan3DAutoStart_Checked(object sender, RoutedEventArgs e)
        {
            if (_ignoreCheckChanged)
            {
                return;
            }
            _ignoreCheckChanged = true;
            rbcRecordSoftwareAutoStart.IsChecked = false;
            rbcCompactPlusSoftwareAutoStart.IsChecked = false;
            _ignoreCheckChanged = false;
            Save();
        }

        /// <summary>
        /// Only an integer registry value is used; a missing key or a value of another type leaves
        /// Autostart at 0. Autostart is set before the radio buttons, so the countdown starts even
        /// while the checks are suppressed.
        /// </summary>
        private void Load()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Renveno GmbH"))
                if (key != null)
                {
                    var autostart = key.GetValue("KShellAutostart");
                    if (autostart != null && autostart is int)
                    {
                        Autostart = (int)autostart;
                        _ignoreCheckChanged = true;
                        if (Autostart == 1)
                        {
                            rbcRecordSoftwareAutoStart.IsChecked = true;
                        }
                        else if (Autostart == 2)
                        {
                            rbcan3DAutoStart.IsChecked = true;
                        }
                        else if (Autostart == 3)
                        {
                            rbcCompactPlusSoftwareAutoStart.IsChecked = true;
                        }
                        _ignoreCheckChanged = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Derives the value from the check states; if several were checked, the last test wins (3
        /// over 2 over 1), and none checked gives 0. Setting Autostart first means the countdown
        /// reacts even if the registry write then fails.
        /// </summary>
        private void Save()
        {
            try
            {
                var key = Registry.CurrentUser.CreateSubKey(@"Software\Renveno GmbH");
                var value = 0;
                if (rbcRecordSoftwareAutoStart.IsChecked == true)
                {
                    value = 1;
                }
                if (rbcan3DAutoStart.IsChecked == true)
                {
                    value = 2;
                }
                if (rbcCompactPlusSoftwareAutoStart.IsChecked == true)
                {
                    value = 3;
                }
                Autostart = value;
                key.SetValue("KShellAutostart", value);
                key.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void RbcRecordSoftwareAutoStart_Checked(object sender, RoutedEventArgs e)
        {
            if (_ignoreCheckChanged)
            {
                return;
            }
            _ignoreCheckChanged = true;
            rbcan3DAutoStart.IsChecked = false;
            rbcCompactPlusSoftwareAutoStart.IsChecked = false;
            _ignoreCheckChanged = false;
            Save();
        }

        private void RbcCompactPlusSoftwareAutoStart_Checked(object sender, RoutedEventArgs e)
        {
            if (_ignoreCheckChanged)
            {
                return;
            }
            _ignoreCheckChanged = true;
            rbcRecordSoftwareAutoStart.IsChecked = false;
            rbcan3DAutoStart.IsChecked = false;
            _ignoreCheckChanged = false;
            Save();
        }

        /// <summary>
        /// A user uncheck with no other radio being checked saves 0, which stops any running
        /// countdown.
        /// </summary>
        private void Rbcan3DAutoStart_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_ignoreCheckChanged)
            {
                return;
            }
            Save();
        }

        private void RbcCompactPlusSoftwareAutoStart_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_ignoreCheckChanged)
            {
                return;
            }
            Save();
        }

        private void RbcRecordSoftwareAutoStart_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_ignoreCheckChanged)
            {
                return;
            }
            Save();
        }
    }
}
