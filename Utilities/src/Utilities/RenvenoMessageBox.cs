namespace Utilities
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;

    public static class RenvenoMessageBox
    {
        private static string _sendExceptionText = "Fehler versuchen zu senden";

        public static string SendExceptionText
        {
            get { return _sendExceptionText; }
            set { _sendExceptionText = value; }
        }

        #region Synchronous Function

        private static KMessageBoxResult ShowDelegate(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
          KMessageBoxResult defaultResult, KMessageBoxOptions options, Exception ex, Window window = null, string checkBoxText = "")

        {
            Window msgBoxOwner = null;

            if (window == null)
            {
                var mainWindow = Application.Current.MainWindow as IMainWindow;
                if (mainWindow != null)
                    msgBoxOwner = mainWindow.GetTopMostModalWindow();
            }
            else
            {
                msgBoxOwner = window;
            }

            KMessageBox msg = new KMessageBox(messageBoxText, caption, button, icon, defaultResult, options, ex, false, _sendExceptionText, checkBoxText, "", true);
            msg.Owner = msgBoxOwner;
            msg.ShowDialog();
            return msg.Result;
        }

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// Renveno function
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A KMessageBoxImage value that specifies the icon to display.</param>
        /// <param name="defaultResult">A KMessageBoxResult value that specifies the default result 
        /// of the messagebox.</param>
        /// <param name="options">A KMessageBoxOptions object that specifies the options of the KMessageBox</param>
        /// <param name="ex">Send an exception inside the box</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <param name="checkBoxText">CheckBox Text</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
              KMessageBoxResult defaultResult, KMessageBoxOptions options, Exception ex, Window window = null, string checkBoxText = "")
        {
            KMessageBoxResult result = KMessageBoxResult.None;
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                /* Show messagebox in this thread */
                result = ShowDelegate(messageBoxText, caption, button, icon, defaultResult, options, ex, window, checkBoxText);
            }
            else
            {
                /* This is not the GUI-Thread, create delegate and let it run on GUI thread*/
                dispatcher.Invoke(() => { result = ShowDelegate(messageBoxText, caption, button, icon, defaultResult, options, ex, window, checkBoxText); });
            }
            return result;
        }

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// Renveno function
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A KMessageBoxImage value that specifies the icon to display.</param>
        /// <param name="defaultResult">A KMessageBoxResult value that specifies the default result 
        /// of the messagebox.</param>
        /// <param name="options">A KMessageBoxOptions object that specifies the options of the KMessageBox</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <param name="checkBoxText">CheckBox Text</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
            KMessageBoxResult defaultResult, KMessageBoxOptions options, Window window = null, string checkBoxText = "")
        {
            return Show(messageBoxText, caption, button, icon, defaultResult, options, null, window, checkBoxText);

        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button, and icon; 
        /// and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A KMessageBoxImage value that specifies the icon to display.</param>
        /// <param name="defaultResult">A KMessageBoxResult value that specifies the default result 
        /// of the messagebox.</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
           KMessageBoxResult defaultResult, Window window = null)
        {
            return Show(messageBoxText, caption, button, icon, defaultResult, KMessageBoxOptions.None, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A KMessageBoxImage value that specifies the icon to display.</param>
        /// <param name="defaultResult">A KMessageBoxResult value that specifies the default result 
        /// of the messagebox.</param>
        /// <param name="ex">Exception</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
           KMessageBoxResult defaultResult, Exception ex, Window window = null)
        {
            return Show(messageBoxText, caption, button, icon, defaultResult, KMessageBoxOptions.None, ex, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button, and icon; 
        /// and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A KMessageBoxImage value that specifies the icon to display.</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <param name="checkBoxText">CheckBox Text</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
            Window window = null, string checkBoxText = "")
        {
            return Show(messageBoxText, caption, button, icon, KMessageBoxResult.None, KMessageBoxOptions.None, window, checkBoxText);
        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button, and icon; 
        /// and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A KMessageBoxImage value that specifies the icon to display.</param>
        /// <param name="ex">Exception</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
            Exception ex, Window window = null)
        {
            return Show(messageBoxText, caption, button, icon, KMessageBoxResult.None, KMessageBoxOptions.None, ex, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button,
            Window window = null)
        {
            return Show(messageBoxText, caption, button, KMessageBoxImage.None, KMessageBoxResult.None, KMessageBoxOptions.None, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="ex">An exception</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, KMessageBoxButton button,
            Exception ex, Window window = null)
        {
            return Show(messageBoxText, caption, button, KMessageBoxImage.None, KMessageBoxResult.None, KMessageBoxOptions.None, ex, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, Window window = null)
        {
            return Show(messageBoxText, caption, KMessageBoxButton.OK, KMessageBoxImage.None, KMessageBoxResult.None, KMessageBoxOptions.None, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="ex">An exception</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, string caption, Exception ex, Window window = null)
        {
            return Show(messageBoxText, caption, KMessageBoxButton.OK, KMessageBoxImage.None, KMessageBoxResult.None, KMessageBoxOptions.None, ex, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, Window window = null)
        {
            return Show(messageBoxText, string.Empty, KMessageBoxButton.OK, KMessageBoxImage.None, KMessageBoxResult.None, KMessageBoxOptions.None, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="ex">An exception</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(string messageBoxText, Exception ex, Window window = null)
        {
            return Show(messageBoxText, string.Empty, KMessageBoxButton.OK, KMessageBoxImage.None, KMessageBoxResult.None, KMessageBoxOptions.None, ex, window, "");
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="ex">An exception</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <returns></returns>
        public static KMessageBoxResult Show(Exception ex, Window window = null)
        {
            return Show(null, string.Empty, KMessageBoxButton.OK, KMessageBoxImage.Error, KMessageBoxResult.OK, KMessageBoxOptions.None, ex, window, "");
        }



        #endregion

        #region Asynchronous Function

        private static async Task<KMessageBoxResult> ShowAsyncDelegate(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
          KMessageBoxResult defaultResult, KMessageBoxOptions options, Exception ex, Window window = null, string checkBoxText = "")

        {
            Window msgBoxOwner = null;
            TaskCompletionSource<KMessageBoxResult> tcs = new TaskCompletionSource<KMessageBoxResult>();

            Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
            {
                if (window == null)
                {
                    var mainWindow = Application.Current?.MainWindow as IMainWindow;
                    if (mainWindow != null)
                        msgBoxOwner = mainWindow.GetTopMostModalWindow();
                }
                else
                {
                    msgBoxOwner = window;
                }

                KMessageBox msg = new KMessageBox(messageBoxText, caption, button, icon, defaultResult, options, ex, false, _sendExceptionText, checkBoxText, "", false);
                msg.Owner = msgBoxOwner;
                msg.Closed += (s, e) =>
                {
                    tcs.SetResult(msg.Result);
                };
                msg.Show();

            }));
            await tcs.Task;  // The function returns, but the shared portion is still running.
            return tcs.Task.Result;
        }

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// Renveno function
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A KMessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A KMessageBoxImage value that specifies the icon to display.</param>
        /// <param name="defaultResult">A KMessageBoxResult value that specifies the default result 
        /// of the messagebox.</param>
        /// <param name="options">A KMessageBoxOptions object that specifies the options of the KMessageBox</param>
        /// <param name="ex">Send an exception inside the box</param>
        /// <param name="window">System.Windows.Window which owns Renveno MessageBox.</param>
        /// <param name="checkBoxText">CheckBox Text</param>
        /// <returns></returns>
        public async static Task<KMessageBoxResult> ShowAsync(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon,
              KMessageBoxResult defaultResult, KMessageBoxOptions options, Exception ex, Window window = null, string checkBoxText = "")
        {
            return await ShowAsyncDelegate(messageBoxText, caption, button, icon, defaultResult, options, ex, window, checkBoxText);
        }

        #endregion
    }
}
