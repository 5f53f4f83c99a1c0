using System.Runtime.CompilerServices;

// Die Tests rufen die Manager über ihre internen Methoden (UntersuchungManager) auf.
[assembly: InternalsVisibleTo("Easy.Tests")]
[assembly: InternalsVisibleTo("Easy.Jobs.Tests")]
[assembly: InternalsVisibleTo("Easy.Start.Tests")]
