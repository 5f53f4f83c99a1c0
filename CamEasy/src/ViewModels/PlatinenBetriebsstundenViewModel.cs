/*
 * Lists the operating hours of the boards. The constructor sends a request over the bus and then
 * collects each BetriebsstundenInfo reply that the bus raises, keeping one entry per article
 * number. Ok detaches the reply handler before closing, so later replies no longer reach this
 * screen.
 */
using Caliburn.Micro;
using PeripherieBus.Contract;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CamEasy.ViewModels
{
    public class PlatinenBetriebsstundenViewModel : Screen
    {
        private IPeripherie _canBus;
        private ObservableCollection<BetriebsstundenInfo> betriebsstundenInfos;

        public ObservableCollection<BetriebsstundenInfo> BetriebsstundenInfos { get; internal set; }

        public PlatinenBetriebsstundenViewModel() { }

        public PlatinenBetriebsstundenViewModel(IPeripherie canBus)
        {
            this._canBus = canBus;
            betriebsstundenInfos = new ObservableCollection<BetriebsstundenInfo>();
            canBus.SendToCan(new CANMsg(0xA0AFFFF, 4, 0, 0, 0, 0, 0, 0, 0, 0, 0));
            canBus.BetriebsstundenInfoReceived += _canBus_BetriebsstundenInfoReceived;
        }

        private void _canBus_BetriebsstundenInfoReceived(BetriebsstundenInfo obj)
        {
            // The bound collection is changed on the UI thread, because bus replies may arrive on
            // another thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Replies whose article number is already listed are ignored, so a board that
                // answers twice is shown once.
                if (!betriebsstundenInfos.Any(bs => bs.Artikelnummer == obj.Artikelnummer))
                {
                    betriebsstundenInfos.Add(obj);
                    // The public property starts null, so the first reply assigns the shared
                    // collection to it and raises the notification by name for the view to bind.
                    BetriebsstundenInfos = betriebsstundenInfos;
                    NotifyOfPropertyChange("BetriebsstundenInfos");
                }
                });
         }

        /// <summary>
        /// Screen wird geschlossen.
        /// </summary>
        public void Ok()
        {
            _canBus.BetriebsstundenInfoReceived -= _canBus_BetriebsstundenInfoReceived; 
            TryClose();
        }
    }
}
