/*
 * Starts the application through Caliburn.Micro. The bootstrapper initialises itself on
 * construction and shows ShellViewModel as the root window at startup, after global state is
 * prepared. It also widens view lookup, so a view model without its own view uses the view of its
 * nearest base class that has one.
 */
namespace CamEasy
{
    using System;
    using System.Linq;
    using System.Windows;
    using Caliburn.Micro;
    using ViewModels;
    using CamEasy.UserControls;
    using System.Timers;
    using System.Windows.Controls;

    public class CamEasyBootstrapper : BootstrapperBase
    {
        // constructor: called when App class motherStation in InitializeComponent()
        public CamEasyBootstrapper()
        {
            this.Initialize();
        }

        // Called in OnStartup Method, Sets the Content of CamEasyBootstrapper: the ShellViewModel, during startup. Logic of the program starting
        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            //Hack to Fix Problem with Settings.Videosize leads to problem due to a caching error of the WinForm Hoster
            //https://connect.microsoft.com/VisualStudio/feedback/details/358029/permissions-for-activex-window-not-correct-on-1st-creation
            Global.State.EnsureInitialized();
            // Runs only after global state is initialised, so the shell and its views start with
            // that state prepared.
            DisplayRootViewFor<ShellViewModel>();
        }

        // Through the use of Caliburn Micro the ViewModel gets connected with the correct View.
        // Caliburn autmatically detects the correct View by searching for the Viewname specified in the ViewModel  .
        // In this case it searches for the Viewname ConfigurationView represented by ConfigurationViewModel.
        protected override void Configure()
        {
            base.Configure();
            // The default lookup is captured before being replaced, so the patched lambda
            // delegates to it instead of calling itself.
            var defaultLocator = ViewLocator.LocateTypeForModelType;
            Func<Type, System.Windows.DependencyObject, object, Type> patchedLocator = (modelType, displayLocation, context) =>
            {
                var result = defaultLocator(modelType, displayLocation, context);

                // search for view from base classes
                while (result == null && modelType != typeof (object))
                {
                    // Climbs the type hierarchy one base type at a time until a view is found. It
                    // gives up, returning null, once object or a null base type is reached.
                    if (modelType == null) break;
                    modelType = modelType.BaseType;
                    result = defaultLocator(modelType, displayLocation, context);
                }

                return result;
            };
            // Installed globally, so every later view resolution, including the root shell, goes
            // through the base-class fallback.
            ViewLocator.LocateTypeForModelType = patchedLocator;
        }
    }
}
