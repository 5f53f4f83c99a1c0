using System.Runtime.CompilerServices;

// the frame handler's steps (Lasermessung.Update, HDAutoFokus.AddFrame) are internal; the manager itself needs WPF
[assembly: InternalsVisibleTo("LiveVideoProviderManager.Tests")]
