/*
 * Defines an attached string property, ViewDescription, that can be set on any WPF
 * DependencyObject and read back through the static accessors.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Utilities.ActivityLog
{
  [SuppressMessage( "ReSharper", "InconsistentNaming" )]
  public class ActivityLogAttachedProperties
  {
    /// <summary>
    /// The default is null, so GetViewDescription returns null for elements where it was never set.
    /// </summary>
    public static readonly DependencyProperty ViewDescriptionProperty =
      DependencyProperty.RegisterAttached( "ViewDescription", typeof( string ), typeof( ActivityLogAttachedProperties ),
                                           new PropertyMetadata( default( string ) ));

    public static void SetViewDescription( DependencyObject element, string value )
    {
      element.SetValue( ViewDescriptionProperty, value );
    }
    public static string GetViewDescription( DependencyObject element )
    {
      return (string)element.GetValue( ViewDescriptionProperty );
    }
  }
}
