/*
 * Service menu that can host one HaspelProgrammierenViewModel as an active child and locks its
 * controls while that child works. HaspelProgrammieren creates the child and subscribes to its two
 * events: the busy event sets IsDisabled, and the finished event unsubscribes and clears the
 * child. The property setter keeps the conductor's Items in step, so assigning null removes the
 * child, and assigning a new one adds and activates it.
 */
namespace CamEasy.ViewModels
{
    using Caliburn.Micro;
    using CamEasy.Hardware;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Enthält die Logik des Service-Menüs.
    /// </summary>
    public class ServiceMenüViewModel : Conductor<Screen>.Collection.AllActive
    {
        #region -   Fields and Properties   -
        /// <summary>
        /// Referenz auf HardwareManager.
        /// </summary>
        private HardwareManager _hardwareManager;

        /// <summary>
        /// Referenz auf MainViewModel.
        /// </summary>
        private MainViewModel _mainViewModel;

        /// <summary>
        /// ViewModel zum Programmieren der Haspel.
        /// </summary>
        private HaspelProgrammierenViewModel _haspelProgrammierenViewModel;
        public HaspelProgrammierenViewModel HaspelProgrammierenViewModel
        {
            get
            {
                return _haspelProgrammierenViewModel;
            }
            set
            {
                // The old child is removed from Items before the new one is added, so at most one
                // of these children is conducted at a time.
                if (_haspelProgrammierenViewModel != value)
                {
                    if (_haspelProgrammierenViewModel != null)
                    {
                        Items.Remove(_haspelProgrammierenViewModel);
                    }
                    _haspelProgrammierenViewModel = value;
                    NotifyOfPropertyChange(() => HaspelProgrammierenViewModel);
                    if (_haspelProgrammierenViewModel != null)
                    {
                        Items.Add(_haspelProgrammierenViewModel);
                        ActivateItem(_haspelProgrammierenViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Ob Bedieneinheit gesperrt wird.
        /// </summary>
        private bool _isDisabled;
        public bool IsDisabled
        {
            get
            {
                return _isDisabled;
            }
            set
            {
                if (_isDisabled != value)
                {
                    _isDisabled = value;
                    NotifyOfPropertyChange(() => IsDisabled);
                }
            }
        }
        #endregion -   Fields and Properties   -

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="hardwareManager">Referenz auf HardwareManager.</param>
        /// <param name="mainViewModel">Referenz auf MainViewModel.</param>
        public ServiceMenüViewModel(HardwareManager hardwareManager, MainViewModel mainViewModel)
        {
            _hardwareManager = hardwareManager;
            _mainViewModel = mainViewModel;
        }

        #region -   Methods   -
        /// <summary>
        /// Öffnet die Ansicht zum Programmieren der Haspel.
        /// </summary>
        /// <param name="sp">StackPanel.</param>
        /// <param name="mbea">MouseButtonEventArgs.</param>
        public void HaspelProgrammieren(StackPanel sp, MouseButtonEventArgs mbea)
        {
            // Only one programming view at a time; further clicks while one is open do nothing.
            if (HaspelProgrammierenViewModel == null)
            {
                HaspelProgrammierenViewModel = new HaspelProgrammierenViewModel(_hardwareManager);
                HaspelProgrammierenViewModel.HaspelProgrammierenFertig += HaspelProgrammierenViewModel_HaspelProgrammierenFertig;
                HaspelProgrammierenViewModel.HaspelProgrammieren += HaspelProgrammierenViewModel_HaspelProgrammieren;
            }
        }

        /// <summary>
        /// Sperrt bzw. entsperrt die Bedieneinheit während des Programmierens.
        /// </summary>
        /// <param name="obj">Ob gesperrt wird.</param>
        private void HaspelProgrammierenViewModel_HaspelProgrammieren(bool obj)
        {
            // obj true locks the menu while programming runs, false unlocks it.
            IsDisabled = obj;
        }

        /// <summary>
        /// Programmieren der Haspel abgeschlossen.
        /// </summary>
        private void HaspelProgrammierenViewModel_HaspelProgrammierenFertig()
        {
            // The handlers are detached before the property is cleared, because clearing drops the
            // reference these lines need.
            HaspelProgrammierenViewModel.HaspelProgrammieren -= HaspelProgrammierenViewModel_HaspelProgrammieren;
            HaspelProgrammierenViewModel.HaspelProgrammierenFertig -= HaspelProgrammierenViewModel_HaspelProgrammierenFertig;
            HaspelProgrammierenViewModel = null;
        }

        /// <summary>
        /// Service-Menü schließen.
        /// </summary>
        public void Zurueck()
        {
            // Removes the child from Items before the menu closes.
            HaspelProgrammierenViewModel = null;
            this.TryClose();
        }

        public void OpenZalvoDor(object sender, MouseEventArgs e)
        {
            // The as casts pass null when sender or e is of another type.
            _mainViewModel.ÖffneZalvoDor(sender as StackPanel, e as MouseButtonEventArgs);
        }
        #endregion -   Methods   -
    }
}
