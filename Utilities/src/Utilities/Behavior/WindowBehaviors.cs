/*
 * An attached ICommand property that, once set on a Window, hooks the window's Closing event and
 * runs the command with the CancelEventArgs. Setting the property back to null unhooks the
 * handler.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Utilities.Behavior
{
  //如果要在 收到 事件後 關閉窗體。那麼要先注銷事件，關閉再關掉EventHandler
  //https://stackoverflow.com/questions/1479971/how-to-specify-wpf-window-closed-event-handler-in-xaml/11063914#11063914
  public class WindowBehaviors
  {
    #region Closing (Attached Property)
    public static readonly DependencyProperty ClosingProperty =
      DependencyProperty.RegisterAttached("Closing", typeof(ICommand), typeof(WindowBehaviors),
        new UIPropertyMetadata(ClosingChanged));

    public static ICommand GetClosing(DependencyObject obj)
    {
      return (ICommand)obj.GetValue(ClosingProperty);
    }

    public static void SetClosing(DependencyObject obj, ICommand value)
    {
      obj.SetValue(ClosingProperty, value);
    }

    private static void ClosingChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
      // Targets that are not a Window are ignored without error.
      if (target is Window w)
      {
        if (e.NewValue != null)
        {
          // Removing before adding keeps a single subscription when one non-null command replaces
          // another.
          w.Closing -= w_Closing;
          w.Closing += w_Closing;
        }
        else
        {
          //不先注銷事件再關閉。會再度引發事件
          //其實這行可有可無，但這樣會比較安全
          w.Closing -= w_Closing;
        }
      }
    }

    private static void w_Closing(object sender, CancelEventArgs e)
    {
      var cmd = GetClosing(sender as Window);

      if (cmd != null)
      {
        // The command receives the CancelEventArgs, so it can set Cancel to keep the window open;
        // CanExecute is not checked first.
        cmd.Execute(e);
      }
    }

    #endregion Closing (Attached Property)
  }
}
