/*
 * Describes a device by its IP device value and serial number; only Seriennummer raises
 * PropertyChanged.
 */
using System.ComponentModel;

namespace PeripherieBus.Contract
{
    public class Stoss : IStoss, IDigitalKey, INotifyPropertyChanged
    {
        private IP_Devices _ipAdresse;
        private int _seriennummer;

        /// <summary>
        /// Setting this raises no PropertyChanged, so bound views do not refresh.
        /// </summary>
        public IP_Devices IPAdresse { get=>_ipAdresse; set=>_ipAdresse=value; }
        /// <summary>
        /// This is the underlying integer of the IP_Devices value, recomputed on each read.
        /// </summary>
        public int IpAdressNumber => (int)IPAdresse;
        public event PropertyChangedEventHandler? PropertyChanged;

        public int Seriennummer { 
            get=>_seriennummer; 
            set {
                _seriennummer = value;
                OnPropertyChanged(nameof(Seriennummer));
            }
        }

        public Stoss(IP_Devices ipAdresse)
        {
            this._ipAdresse = ipAdresse;
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
