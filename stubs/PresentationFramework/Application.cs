// Stand-in for the part of WPF's PresentationFramework that Mono needs to load and set up the
// program's classes in tests (run time under Mono only): the application type (base class of
// pelriRel.App and CamEasy.App; its dispatcher is the one of the thread that first asks, which
// runs no message loop, so work queued with BeginInvoke waits) and the resource-dictionary type of
// pelriRel's loaded language texts (none are loaded in tests, so it holds no key).
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        private static Application _current;

        public static Application Current => _current ?? (_current = new Application());

        public Application()
        {
            // Mono's DispatcherObject finds its dispatcher by thread; make the one of this thread
            Dispatcher.CurrentDispatcher.GetHashCode();
        }

        // overridden by CamEasy.App; no application starts under Mono
        protected virtual void OnStartup(StartupEventArgs e)
        {
        }
    }

    public class ResourceDictionary
    {
        public object this[object key]
        {
            get { return null; }
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }
}
