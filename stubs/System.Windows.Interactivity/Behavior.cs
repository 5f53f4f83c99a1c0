// Stand-in for System.Windows.Interactivity (Blend SDK, not served by any registry), with only what
// CamEasy uses: Behavior<T> with AssociatedObject, OnAttached and OnDetaching, so that its behaviour
// class compiles. No XAML or code of 007 attaches a behaviour, so nothing attaches one here and
// AssociatedObject stays null. What Caliburn.Micro uses (triggers and actions) is in Triggers.cs.
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; }
    }
}
