/*
 * View model for a dialog that lists network adapters and offers commands to refresh the list,
 * rename recognised adapters, give the code-1 adapters a fixed static address, unbind their
 * protocols and close. It reads adapters from a FindNetworkInterfaces instance and sends every
 * change through NetworkInterfacFunctions. The list is loaded in the constructor and reloaded
 * after each rename. The address and protocol commands look adapters up by their cached names, so
 * running them after Rename relies on that reload.
 */
using NetworkSettings.Functions;
using System.Windows;
using Utilities.Command;

namespace NetworkSettings.ViewModels
{
    public class ShowNetworkSettingsVM
    {
        #region variablen
        /// <summary>
        /// The hosting dialog, kept only so that DcZurück can set its DialogResult.
        /// </summary>
        private Window _window;
        #endregion

        #region commands
        private DelegateCommand _dcAktualisieren;
        private DelegateCommand _dcZurück;
        private DelegateCommand _dcUmbennen;
        private DelegateCommand _dcSetDigitalHdIp;
        private DelegateCommand _dcDeactivateProtocolls;
        #endregion

        #region properties
        public string Title
        {
            get { return "Netzwerk Einstellungen"; }
        }
        public bool IgnoreTitle
        {
            get { return true; }
        }

        private FindNetworkInterfaces _findNetworkInterfaces = new FindNetworkInterfaces();
        public FindNetworkInterfaces FindNetworkInterfaces
        {
            get { return _findNetworkInterfaces; }            
        }
        private NetworkInterfacFunctions _networkInterfaceFunctions = new NetworkInterfacFunctions();
        /// <summary>
        /// Each command is built on first access and then cached, so bindings always receive the
        /// same instance. Every CanExecute handler returns true, so the commands are never
        /// disabled.
        /// </summary>
        public DelegateCommand DcAktualisieren
        {
            get
            {
                if(_dcAktualisieren == null)
                {
                    _dcAktualisieren = new DelegateCommand(DcAktualisierenExecute, DcAktualisierenCanExecute);
                }

                return _dcAktualisieren;
            }
        }

        private bool DcAktualisierenCanExecute(object o)
        {
            return true;
        }

        private void DcAktualisierenExecute(object o)
        { 
            Find();
        }

        public DelegateCommand DcZurück
        {
            get
            {
                if (_dcZurück == null)
                {
                    _dcZurück = new DelegateCommand(DcZurückExecute, DcZurückCanExecute);
                }

                return _dcZurück;
            }
        }

        private bool DcZurückCanExecute(object o)
        {
            return true;
        }

        private void DcZurückExecute(object o)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // code that opened it.
            _window.DialogResult = true;
        }

        public DelegateCommand DcUmbennen
        {
            get
            {
                if (_dcUmbennen == null)
                {
                    _dcUmbennen = new DelegateCommand(DcUmbennenExecute, DcUmbennenCanExecute);
                }

                return _dcUmbennen;
            }
        }

        private bool DcUmbennenCanExecute(object o)
        {
            return true;
        }

        private void DcUmbennenExecute(object o)
        {
            Rename();
        }

        public DelegateCommand DcSetDigitalHdIp
        {
            get
            {
                if (_dcSetDigitalHdIp == null)
                {
                    _dcSetDigitalHdIp = new DelegateCommand(DcSetDigitalHdIpExecute, DcSetDigitalHdIpCanExecute);
                }

                return _dcSetDigitalHdIp;
            }
        }

        private bool DcSetDigitalHdIpCanExecute(object o)
        {
            return true;
        }

        private void DcSetDigitalHdIpExecute(object o)
        {
            SetDigitalHdIpAdress();
        }

        public DelegateCommand DcDeactivateProtocolls
        {
            get
            {
                if (_dcDeactivateProtocolls == null)
                {
                    _dcDeactivateProtocolls = new DelegateCommand(DcDeactivateProtocollsExecute, DcDeactivateProtocollsCanExecute);
                }

                return _dcDeactivateProtocolls;
            }
        }

        private bool DcDeactivateProtocollsCanExecute(object o)
        {
            return true;
        }

        private void DcDeactivateProtocollsExecute(object o)
        {
            DeactivateDigitalHdProtocolls();
        }

        #endregion
        #region constructor
        public ShowNetworkSettingsVM(Window window)
        {
            _window = window;
            // Loading here fills the list before the view first reads it.
            Find();
        }

        #endregion
        #region methods

        /// <summary>
        /// deactivate some protocols
        /// (ipV6, Client for Microsoft Networks, )
        /// </summary>
        private void DeactivateDigitalHdProtocolls()
        {
            // Only adapters classified as code 1 are unbound. The call passes fni.Name, so that
            // name must match the adapter's current name in Windows.
            if(_findNetworkInterfaces != null)
            {
                foreach(var fni in _findNetworkInterfaces.FoundNetworkInterfaces)
                {
                    if(fni.InternUsage == 1)
                    {
                        _networkInterfaceFunctions.DisableDigitalHdProtocols(fni.Name);
                    }
                }
            }
        }
        private void SetDigitalHdIpAdress()
        {
            if (_findNetworkInterfaces != null)
            {
                foreach (var fni in _findNetworkInterfaces.FoundNetworkInterfaces)
                {
                    if (fni.InternUsage == 1)
                    {
                        _networkInterfaceFunctions.SetIpAdressAndSubnetAndGateway(fni.Name, "10.10.0.10", "255.255.0.0", "");
                    }
                }
            }
        }
        private void Rename()
        {
            GetInternNetworkName getInternNetworkName = new GetInternNetworkName();
            if (_findNetworkInterfaces != null)
            {
                foreach (var fni in _findNetworkInterfaces.FoundNetworkInterfaces)
                {
                    // For example, an adapter with code 2 is renamed to LTE, while code 0 gives an
                    // empty name and the adapter keeps its name.
                    string newName = getInternNetworkName.GetName(fni.InternUsage);

                    if (!string.IsNullOrEmpty(newName))
                    {
                        _networkInterfaceFunctions.RenameNetworkInterface(fni.Name, newName);
                    }

                }
            }
            // The reload is needed because the cached names are now out of date, and the other
            // commands look adapters up by name.
            Find();
        }

        private void Find()
        {

            // The same instance is refreshed each time and the field is never reassigned, so the
            // FindNetworkInterfaces property keeps returning one object.
            _findNetworkInterfaces.Find();
        }

        #endregion
    }
}
