/*
 * Shows the camera serial number, read once in the constructor from the bus's camera object, but
 * only when that object is the HD type; otherwise Seriennummer stays 0. Ok closes the screen.
 */
using Caliburn.Micro;
using PeripherieBus.Contract;

namespace CamEasy.ViewModels
{
    public class KameraSeriennummerViewModel : Screen
    {
        private IPeripherie _canBus;

        public int Seriennummer { get; internal set; }

        /// <summary>
        /// No bus is set here, so Seriennummer stays 0.
        /// </summary>
        public KameraSeriennummerViewModel() { }

        public KameraSeriennummerViewModel(IPeripherie canBus)
        {
            this._canBus = canBus;
            if(canBus.KameraRenveno is KameraRenvenoHD)
            {
                var kameraRenvenoHD = canBus.KameraRenveno as KameraRenvenoHD;
                Seriennummer = kameraRenvenoHD.Seriennummer;
                NotifyOfPropertyChange(() => Seriennummer);
            }

        
        }

        /// <summary>
        /// Screen wird geschlossen.
        /// </summary>
        public void Ok()
        {
            TryClose();
        }
    }
}
