// Stand-in for the part of WPF's PresentationFramework that Mono needs to load the program's
// classes in tests (run time under Mono only): the application and resource-dictionary types are
// the base class of pelriRel.App / CamEasy.App and the type of pelriRel's loaded language texts.
// No application object exists under Mono, so Current stays null as in a process without WPF.
namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;
    }

    public class ResourceDictionary
    {
    }
}
