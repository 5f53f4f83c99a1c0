/*
 * Lets the user pick a PushBuddy from the injected manager, connect to it, and react to the
 * manager's three connection events. The outcome of a connect request from Ok comes back through
 * ConnectionResult, and ConnectionConfirmed sets the DigitalVorschubManager's Aktiv flag and
 * closes the dialog. Handlers are attached in the constructor and again on each activation, and
 * they are detached only when the screen closes.
 */
using pelriRel;
using CamEasy.UserControls;
using IPushBodyManager;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using Caliburn.Micro;

namespace CamEasy.ViewModels
{
    public class PushBuddyViewModel : ScreenWithOverlay
    {
        private DigitalVorschubManager _digitalVorschubManager;
        private IPushBuddyManager _pushBuddyManager;

        public ComboBoxItem AktSpracheItem { get; set; }
        public List<ComboBoxItem> ComboBoxItemsList { get; set; } = new List<ComboBoxItem>();

        private bool _showPushButtonOnPushBuddy;
        public bool ShowPushButtonOnPushBuddy
        {
            get => _showPushButtonOnPushBuddy;
            set
            {
                _showPushButtonOnPushBuddy = value;
                NotifyOfPropertyChange("ShowPushButtonOnPushBuddy");
            }
        }

        private PushBuddy _selectedPushBuddy;
        public PushBuddy SelectedPushBuddy
        {
            get => _selectedPushBuddy;
            set
            {
                _selectedPushBuddy = value;
                NotifyOfPropertyChange("SelectedPushBuddy");
            }
        }

        public IPushBuddyManager PushBuddyManager
        {
            get => _pushBuddyManager;
        }

        public PushBuddyViewModel(IPushBuddyManager pushBuddyManager, DigitalVorschubManager digitalVorschubManager)
        {
            this._pushBuddyManager = pushBuddyManager;
            this._digitalVorschubManager = digitalVorschubManager;

            _pushBuddyManager.ConnectionResult += _pushBuddyManager_ConnectionResult;
            _pushBuddyManager.ConnectionConfirmed += _pushBuddyManager_ConnectionConfirmed;
            _pushBuddyManager.ConnectionLost += _pushBuddyManager_ConnectionLost;

            // Exactly one known PushBuddy is preselected; with none or several the user has to
            // choose.
            if (_pushBuddyManager != null && _pushBuddyManager.PushBuddies.Count == 1)
            {
                SelectedPushBuddy = _pushBuddyManager.PushBuddies.FirstOrDefault();
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Removing each handler before adding it keeps it attached once, even though the
            // constructor already subscribed and the screen may be activated repeatedly.
            _pushBuddyManager.ConnectionResult -= _pushBuddyManager_ConnectionResult;
            _pushBuddyManager.ConnectionConfirmed -= _pushBuddyManager_ConnectionConfirmed;
            _pushBuddyManager.ConnectionLost -= _pushBuddyManager_ConnectionLost;
            _pushBuddyManager.ConnectionResult += _pushBuddyManager_ConnectionResult;
            _pushBuddyManager.ConnectionConfirmed += _pushBuddyManager_ConnectionConfirmed;
            _pushBuddyManager.ConnectionLost += _pushBuddyManager_ConnectionLost;
        }

        protected override void OnDeactivate(bool close)
        {
            // A deactivation without closing keeps the handlers attached, so events still arrive
            // while the screen is inactive.
            if (close)
            {
                _pushBuddyManager.ConnectionResult -= _pushBuddyManager_ConnectionResult;
                _pushBuddyManager.ConnectionConfirmed -= _pushBuddyManager_ConnectionConfirmed;
                _pushBuddyManager.ConnectionLost -= _pushBuddyManager_ConnectionLost;
            }

            base.OnDeactivate(close);
        }

        void _pushBuddyManager_ConnectionLost()
        {
            ShowPushButtonOnPushBuddy = false;
        }

        private void _pushBuddyManager_ConnectionConfirmed()
        {
            // Confirmation hides the push button and sets Aktiv on the DigitalVorschubManager
            // before the dialog closes.
            ShowPushButtonOnPushBuddy = false;
            _digitalVorschubManager.Aktiv = true;

            TryClose();
        }

        private void _pushBuddyManager_ConnectionResult(bool result)
        {
            // A successful connect shows the push button; a failed one shows resource text s365
            // followed by " PushBuddy".
            if (result == true)
            {
                ShowPushButtonOnPushBuddy = true;
            }
            else
            {
                RenvenoMessageBox.Show(App.GetResourceString("s365") + " PushBuddy");
            }
        }

        public void Abbruch()
        {
            TryClose();
        }

        public void Ok()
        {
            // Without a selection Ok does nothing; when a connection is requested, its outcome
            // arrives later through the events.
            if (SelectedPushBuddy != null)
            {
                PushBuddyManager.ConnectPushBuddy(SelectedPushBuddy);
            }
        }
    }
}
