using System;
using Caliburn.Micro;

namespace CamEasy.ViewModels
{
    public class HomeViewModel : Conductor<Screen>, IDisposable
    {
        private bool _isEnabled;
        private bool _isDisposing;

        public int IconNr
        {
            // Constant: the getter returns 0 whatever the object's state.
            get { return 0; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Notifying only on an actual change keeps bound views from reacting when the same
                // value is set again.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyOfPropertyChange(nameof(IsEnabled));
                }
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }

        public void Dispose()
        {
            // The flag is true only while the AddOSD call runs and is reset to false right after
            // it.
            _isDisposing = true;
            Global.OSD.AddOSD(false, null, null);
            _isDisposing = false;
        }
    }
}
