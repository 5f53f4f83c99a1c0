/*
 * Screen model for a loading animation with a bindable flag that switches to an alternative text,
 * and a Close method for the caller.
 */
using Caliburn.Micro;

namespace CamEasy.ViewModels
{
    public class LoadingAnimationViewModel : Screen
    {
        bool _showAlternativenText;
        public bool ShowAlternativenText
        {
            get
            {
                return _showAlternativenText;
            }
            set
            {
                // Notifies only on an actual change.
                if (_showAlternativenText != value)
                {
                    _showAlternativenText = value;
                    NotifyOfPropertyChange("ShowAlternativenText");
                }
            }
        }

        public void Close()
        {
            this.TryClose();
        }
    }
}
