/*
 * Builds the startup view-model tree: the shell keeps a MainWithOverlayViewModel active as one of
 * its items, and that screen conducts a MainViewModel. The shell also hands the overlay screen to
 * Global.Overlay.
 */
using Caliburn.Micro;

using CamEasy;


namespace CamEasy
{
    public class MainWithOverlayViewModel : UserControls.ScreenWithOverlay
    {
        public Screen MainViewModel { get; }

        public MainWithOverlayViewModel()
        {
            var main = new MainViewModel();
            main.ConductWith(this);
            this.MainViewModel = main;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
        }
    }

    public class ShellViewModel : Conductor<Screen>.Collection.AllActive
    {
        public Screen MainViewModel { get; }
        public ShellViewModel()
        {
            var main = new MainWithOverlayViewModel();
            Items.Add(main);
            MainViewModel = main;

            Global.Overlay.ViewModel = main;
        }
    }

}
