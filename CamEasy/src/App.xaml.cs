/*
 * Starts the application. Handlers write unhandled exceptions to text files under C:\Temp and show
 * them in a message box. On startup it caps the animation frame rate, carries user settings over
 * once, and fills the application resources: the language dictionary goes to the front of the
 * merged dictionaries and the two hand cursors are appended after it. Once the main window starts
 * closing, a flag stops UI-thread exceptions from showing message boxes, but their files are still
 * written. DoEvents lets callers wait until the dispatcher queue has been worked off.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO;

namespace CamEasy
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
	public partial class App : Application
    {

        /// <summary>
        /// Set once the main window begins closing and never reset. From then on, UI-thread
        /// exceptions are written to file but no longer shown.
        /// </summary>
        private bool _ignoreException;

        private const double EPSILON = 1e-08;

        public App()
        {
            // UI-thread exceptions arrive at the dispatcher handler, which can mark them handled.
            // Exceptions from other threads only reach the AppDomain event, which cannot keep the
            // process alive.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            WriteExceptionToTemp("CurrentDomain_UnhandledException", "CurrentDomain_UnhandledException.txt", ex);

            MessageBox.Show(ex.InnerException?.ToString() + Environment.NewLine + ex.Message + Environment.NewLine + "CurrentDomain_UnhandledException");
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after the handler
            // returns instead of ending it.
            e.Handled = true;
            WriteExceptionToTemp("App_DispatcherUnhandledException", "App_DispatcherUnhandledException.txt", e?.Exception);

            if (!_ignoreException)
            {
                MessageBox.Show(e.Exception.InnerException?.ToString() + Environment.NewLine + e.Exception.Message + Environment.NewLine + "App_DispatcherUnhandledException");
            }

        }

        private void WriteExceptionToTemp(string text, string filename, Exception ex)
        {
            string dir = @"C:\Temp";

            if(!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Each handler always uses its own fixed file name and WriteAllText overwrites it, so
            // only the latest exception of each kind is kept.
            File.WriteAllText(Path.Combine(dir, filename), text + " " + ex?.ToString());
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _ignoreException = true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Thread.CurrentThread.Name = "UIThread";

            // Animation auf 20 fps begrenzen
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });

			//Versuchen, die Settings upzugraden
			if (CamEasy.Properties.Settings.Default.UpgradeRequired)
			{
				// Upgrade copies user settings from the previous version's config. Clearing the
				// flag and saving it keeps later starts from repeating the upgrade.
				CamEasy.Properties.Settings.Default.Upgrade();
				CamEasy.Properties.Settings.Default.UpgradeRequired = false;
				CamEasy.Properties.Settings.Default.Save();
			}

            // Languages load before cursors because LoadSprachen clears the first merged
            // dictionary, which would be the cursor dictionary if that were added first.
            LoadSprachen();

            LoadCursors();

            base.OnStartup(e);

			#region EventHandler setzen
			// MainWindow can still be null here. In that case no closing hook is attached, and
			// exception message boxes stay enabled for the whole run.
			if (MainWindow != null)
            {
                MainWindow.Closing += MainWindow_Closing;
            }
			#endregion

        }

		private void LoadSprachen()
		{
			string sprache = CamEasy.Properties.Settings.Default.Sprache;
			string exePath = Assembly.GetExecutingAssembly().Location;
			string installationFolder = Path.Combine(new FileInfo(exePath).Directory.FullName);
            // The setting CH-DE is loaded with the AUT texts; any other value is passed on
            // unchanged.
            if (sprache.Equals("CH-DE"))
            {
                sprache = "AUT";
            }
			ResourceDictionary spracheTextdaten = pelriRel.App.LoadSprachen(sprache, installationFolder);
			var sprachen = Application.Current.Resources.MergedDictionaries;
			// On the first call there is usually no dictionary yet, so nothing is cleared. On a
			// repeated call the old language dictionary is emptied but stays in the list, and the
			// new one takes its place at index 0.
			sprachen?.FirstOrDefault()?.Clear();
			Application.Current.Resources.MergedDictionaries.Insert(0, spracheTextdaten);
        }

        private void SetLanguageResources()
        {
            const string spracheUriPart = "uisprache.";
            var spracheResource =
                Resources.MergedDictionaries.Where(d => d.Source != null)
                                            .FirstOrDefault(d => d.Source.ToString().IndexOf(spracheUriPart, StringComparison.OrdinalIgnoreCase) >= 0);

            if (spracheResource != null)
            {

                //festellen wie momentan die sprache ist
                var indexOfSprache = spracheResource.Source.ToString().IndexOf(spracheUriPart, StringComparison.OrdinalIgnoreCase);
                // Takes the two characters after uisprache. in the source; for example,
                // Sprachen\T4\UISprache.DE.xaml gives DE.
                var momentanSprache = spracheResource.Source.ToString().Substring(indexOfSprache + spracheUriPart.Length, 2);

                //Setting auslesen
                var sprache = CamEasy.Properties.Settings.Default.Sprache ?? "DE";


                //wenn momentan die falsche sprache ist, dann wechseln 
                if (string.Compare(momentanSprache, sprache, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    var sourceBackup = spracheResource.Source;

                    // Setting Source reloads the dictionary from that file. If loading fails, the
                    // previous source is put back so the old texts are loaded again.
                    var newSource = new Uri(@"Sprachen\T4\UISprache." + sprache + ".xaml", UriKind.Relative);
                    try
                    {
                        spracheResource.Source = newSource;
                    }
                    catch (Exception)
                    {
                        spracheResource.Source = sourceBackup;
                    }
                }
            }
            else
            {
                // Reached when no merged dictionary has a Source containing uisprache.;
                // dictionaries with a null Source are never matched.
                throw new InvalidOperationException("keine Sprachresource gefunden");
            }
        }

        private void LoadCursors()
        {
            var newDictionary = new ResourceDictionary();

            var resourceNames = new List<Tuple<string, Uri>>
                                    {
                                        new Tuple<string, Uri>("CursorClosedHand", new Uri( "pack://application:,,,/Easy;component/Cursor/closedhand.cur")),
                                        new Tuple<string, Uri>("CursorOpenHand",   new Uri("pack://application:,,,/Easy;component/Cursor/openhand.cur")),
                                    };

            foreach (var resourceName in resourceNames)
            {
                var resourceStreamInfo = GetResourceStream(resourceName.Item2);
                if (resourceStreamInfo != null)
                {
                    var cursorStream = resourceStreamInfo.Stream;
                    if (cursorStream != null)
                    {
                        // The keys are the names used to look up the cursors. An entry whose
                        // stream is null is skipped, leaving its key absent.
                        newDictionary.Add(resourceName.Item1, new Cursor(cursorStream));
                    }
                }
            }

            // Appended after the language dictionary, so it is not the first entry that
            // LoadSprachen clears.
            Application.Current.Resources.MergedDictionaries.Add(newDictionary);
        }

        /// <summary>
        /// Die Texte hält pelriRel.App (LoadSprachen); die Aufrufe App.GetResourceString in CamEasy.* gehen dorthin.
        /// </summary>
        public static string GetResourceString(string key, object stringFormatParam0 = null)
        {
            return pelriRel.App.GetResourceString(key, stringFormatParam0);
        }

        // diese Methode macht nichts anderes, als alle ausstehenden Nachrichten im
        // Message queue abarbeiten zu lassen und so lange auf diese Warten
        #region DoEvents
        public static void DoEvents()
        {
            // Posts a Background-priority callback that ends the nested frame. Background runs
            // after input, render and normal-priority work, so PushFrame returns only once those
            // pending items are processed.
            var exitFrame = new DispatcherFrame();
            var asyncOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, _exitFrameCallback, exitFrame);
            Dispatcher.PushFrame(exitFrame);

            // If the frame ended before the callback ran, aborting the callback keeps ExitFrame
            // from running later against a frame that is already finished.
            if (asyncOperation.Status != DispatcherOperationStatus.Completed)
            {
                asyncOperation.Abort();
            }

        }

        /// <summary>
        /// Created once and reused by every DoEvents call.
        /// </summary>
        private static readonly DispatcherOperationCallback _exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        private static object ExitFrame(object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            if (frame != null) frame.Continue = false;
            return null;
        }
        #endregion

    }
}
