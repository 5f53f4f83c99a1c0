/*
 * Service screen for the boards on the peripheral bus. It lists the software numbers the boards
 * report, lets the operator pick one and program a revision and ID into it, and opens the serial
 * number, operating hours and network screens. Programming asks for the values in an overlay and
 * sends one bus message addressed to the selected board. For some software IDs it also writes the
 * values to a joystick, then empties the list and asks all boards to report again. The list
 * reloads whenever the bus raises its items-changed event, and a 200 ms dispatcher timer rebuilds
 * the live joystick text.
 */
using Caliburn.Micro;
using Joystick.Contract;
using Joystick.Manager;
using Joystick.USB;
using PeripherieBus.Contract;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CamEasy.ViewModels
{
   public class PlatinenRevisionIDProgrammierenViewModel : Screen
    {
        #region props
        JoystickManager _joystickManager;
        private PlatinenSoftwareNummer _selectedItem;
        private List<PlatinenSoftwareNummer> _items;
        private IPeripherie _peripherie;
        public bool _isEnabled;
        private MainViewModel _mainViewModel;
        private int i;

        #endregion

        #region commands

        public void DcOkExecute()
        {
            TryClose();
        }

        /// <summary>
        /// Awaiting the overlay means Rev and ID are read only after the input screen has closed;
        /// the zero check in SetzeRevisionUndID turns untouched values into no action.
        /// </summary>
        public async void DcProgrammiereAktuellesElementExecute()
        {
            RevisionUndIDSetzenViewModel revisionUndIDSetzen = new RevisionUndIDSetzenViewModel();
            await Global.Overlay.ShowGlobalOverlay(revisionUndIDSetzen);
            SetzeRevisionUndID(revisionUndIDSetzen.Rev, revisionUndIDSetzen.ID);
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }

        public string Title { get => "Platinen-Revision und -ID programmieren"; }

        /// <summary>
        /// Changing the selection also sets IsEnabled, so programming is available only while a
        /// board is selected.
        /// </summary>
        public PlatinenSoftwareNummer SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));

                if (SelectedItem != null)
                {
                    IsEnabled = true;
                }
                else
                    IsEnabled = false;
            }
        }

        public List<PlatinenSoftwareNummer> Items
        {
            get { return _items; }
            set { _items = value; NotifyOfPropertyChange(nameof(Items)); }
        }

        public PlatinenRevisionIDProgrammierenViewModel(IPeripherie peripherie, MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _peripherie = peripherie;
            // Items holds the bus's own list instance, not a copy.
            Items = peripherie.PlatinenSoftwareNummern;
           
            if (_peripherie != null)
            {
                // Removing the handler before adding it keeps it attached only once.
                _peripherie.PlatinenSoftwareNummernItemsChanged -= _peripherie_PlatinenSoftwareNummernChanged;
                _peripherie.PlatinenSoftwareNummernItemsChanged += _peripherie_PlatinenSoftwareNummernChanged;
            }
            _joystickManager = Global.JoystickManagement.GetManagerInstance();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                if (_peripherie != null)
                    _peripherie.PlatinenSoftwareNummernItemsChanged -= _peripherie_PlatinenSoftwareNummernChanged;
                if (_timerJoystickWerte != null)
                {
                    _timerJoystickWerte.Stop();
                    _timerJoystickWerte.Tick -= _timerJoystickWerte_Tick;
                    _timerJoystickWerte = null;
                }
            }
        }

        public void Betriebsstunden()
        {
            Global.Overlay.ShowGlobalOverlay(new PlatinenBetriebsstundenViewModel(_peripherie));
        }

        public bool ShowJoystickValues
        {
            get => _showJoystickValues;
            private set { _showJoystickValues = value; NotifyOfPropertyChange(() => ShowJoystickValues); }
        }
        public string JoystickText
        {
            get => _joystickText;
            private set { _joystickText = value; NotifyOfPropertyChange(() => JoystickText); }
        }

        private DispatcherTimer _timerJoystickWerte;
        private bool _showJoystickValues;
        private string _joystickText;

        public void Joysticks()
        {
            string joystickText = "";

            var joysticks = _joystickManager?.Joysticks;
            if (joysticks != null)
            {
                foreach (var joystick in joysticks)
                {
                    joystickText += joystick + System.Environment.NewLine;
                }
            }

            ShowJoystickValues = true;

            // The timer is created and started on the first call only; later calls find it and do
            // not start a second one.
            if (_timerJoystickWerte == null)
            {
                _timerJoystickWerte = new DispatcherTimer();
                _timerJoystickWerte.Interval = new TimeSpan(0, 0, 0, 0, 200);
                _timerJoystickWerte.Tick += _timerJoystickWerte_Tick;
                _timerJoystickWerte.Start();
            }
        }

        private void _timerJoystickWerte_Tick(object sender, EventArgs e)
        {

            // Stopping at the start and restarting at the end makes the next 200 ms interval count
            // from the end of this update.
            _timerJoystickWerte.Stop();
            string joystickText = "";

            // Each joystick that is present adds a header line and one "index = value" line per
            // axis; two axes with values 10 and 20 give "0 = 10" and "1 = 20".
            IJoystickProTab joyProfi = _joystickManager?.GetJoystickProfi4();
            if (joyProfi != null)
            {
                var values = joyProfi.AxisValues;
                int i = 0;

                joystickText += "JoystickProfi4" + System.Environment.NewLine;
                foreach (var value in values)
                {
                    joystickText += i + " = " + value + System.Environment.NewLine;
                    i++;
                }
            }

            // A joystick that is not present, or that reports no axis values, adds no lines.
            if (_joystickManager?.JoystickEasyTab?.AxisValues != null)
            {
                var values = _joystickManager.JoystickEasyTab.AxisValues;
                int i = 0;

                joystickText += "JoystickEasyTab" + System.Environment.NewLine;
                foreach (var value in values)
                {
                    joystickText += i + " = " + value + System.Environment.NewLine;
                    i++;
                }
            }

            if (_joystickManager?.JoystickEasyHD_2023?.AxisValues != null)
            {
                var values = _joystickManager.JoystickEasyHD_2023.AxisValues;
                int i = 0;

                joystickText += "JoystickEasyHD_2023" + System.Environment.NewLine;
                foreach (var value in values)
                {
                    joystickText += i + " = " + value + System.Environment.NewLine;
                    i++;
                }
            }

            //JoyStickInfo
            JoystickText = joystickText;
            _timerJoystickWerte.Start();
        }

        public void Seriennummer()
        {
            Global.Overlay.ShowGlobalOverlay(new KameraSeriennummerViewModel(_peripherie));
        }

        public void ExitEasy()
        {
            // The running inspection is finished and the global state is closed before the
            // application shuts down.
            _mainViewModel?.UntersuchungLiveViewModel?.UntersuchungAbschließen();
            Global.State.Close();
            System.Windows.Application.Current.Shutdown();
        }

        public void Netzwerkeinstellungen()
        {
            Global.Overlay.ShowGlobalOverlay(new NetzwerkeinstellungenViewModel(null));
        }

        /// <summary>
        /// SelectedItem must be set when this runs, because its address and software ID are read
        /// below.
        /// </summary>
        private void SetzeRevisionUndID(int rev, int id)
        {
            // Zero is the start value of both inputs, so an untouched or partly filled dialog
            // sends nothing.
            if (rev == 0 || id == 0)
            {
                return;
            }

            bool useOldRevisions = IsGerätHaspel();
            CANMsg canMsg = new CANMsg(8);
            // The message is addressed to the board's IP address. P0 carries the ID and P1 the
            // revision, both cast to short, so only values in the short range arrive unchanged.
            canMsg.IP_ADDRESS = (uint)SelectedItem.IpAdresse;
            canMsg.P0 = (short)id;
            canMsg.P1 = (short)rev;
            // The message ID depends on the address check in IsGerätHaspel.
            if (useOldRevisions)
            {
                canMsg.ID = 0x604;  // alte Revisionen
            }
            else
            {
                canMsg.ID = 0x602;   // neue id´s
            }

            _peripherie?.SendToCan(canMsg);

            // For software IDs 34 and 77 the values also go to a joystick: the HD_2023 device when
            // it is found, otherwise the Profi4 joystick if one is present.
            if (SelectedItem.SoftwareID == 34 || SelectedItem.SoftwareID == 77)   // is easy tab
            {
                if (_joystickManager?.JoystickEasyHD_2023?.DeviceFound == true)
                    _joystickManager.JoystickEasyHD_2023.WriteIds((short)id, (short)rev);
                else
                {
                    var profi4 = _joystickManager?.GetJoystickProfi4();
                    if (profi4 != null)
                        profi4.WriteIds((short)id, (short)rev);
                }
            }

            // The list is rebuilt from fresh replies, so it shows the new revision and ID.
            ClearAndResetPlatinenSoftwareNummern();
        }

        private void ClearAndResetPlatinenSoftwareNummern()
        {
            // Items is cleared first so the view drops the old entries before the bus list is
            // emptied and the type and version query is sent.
            Items = null;
            _peripherie.PlatinenSoftwareNummern.Clear();
            i = 0;

            _peripherie.SendToCan(_peripherie.CanMessageProvider.GetAbfrageGruppeTypVersion());
        }

        private void _peripherie_PlatinenSoftwareNummernChanged()
        {
            // The list is reloaded on the UI thread, with a 200 ms wait between the two
            // assignments during which the UI thread is blocked.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(()=> 
            {
                // Items is set to null and then back to the same list, so the binding sees a
                // changed value and reads the contents again.
                Items = null;
                Thread.Sleep(200);
                Items = _peripherie.PlatinenSoftwareNummern;
            }));
        }

        /// <summary>
        /// Compares the selected board's address shifted right by 8 bits, which drops its lowest
        /// byte, with two values. For example, 0x0A0A0105 &gt;&gt; 8 = 0x0A0A01 matches the first
        /// value, so SetzeRevisionUndID uses message ID 0x604.
        /// </summary>
        private bool IsGerätHaspel()
        {
            bool result = false;
            if ((uint)((int)SelectedItem.IpAdresse >> 8) == 0xa0a01)
            {
                result = true;
            }
            else if ((uint)((int)SelectedItem.IpAdresse >> 8) == 0xa0a0b)
            {
                result = true;
            }
            return result;
        }
        #endregion
    }
}
