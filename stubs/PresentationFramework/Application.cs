// Stand-in for the part of WPF's PresentationFramework that Mono needs to load and set up the
// program's classes in tests (run time under Mono only): the application type (base class of
// pelriRel.App and CamEasy.App; its dispatcher is the one of the thread that first asks, which
// runs no message loop, so work queued with BeginInvoke waits) and the resource-dictionary type of
// pelriRel's loaded language texts (none are loaded in tests).
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        private static Application _current;

        public static Application Current => _current ?? (_current = new Application());
    }

    public class ResourceDictionary
    {
    }
}
