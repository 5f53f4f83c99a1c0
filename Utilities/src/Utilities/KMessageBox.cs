/*
 * Builds a borderless message window from a caption, text, icon, button set, default button and an
 * optional exception, then records which button the user pressed in Result. The constructor first
 * loads the XAML controls, then shows or hides buttons, picks the icon, focuses the default button
 * and writes the exception chain into the details box. A Closing handler cancels every close until
 * a button handler sets _canClose, so the window only closes through its buttons. Two optional
 * check boxes are bound here: one to SendException, and a confirmation box that keeps OK and Yes
 * disabled until it is ticked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KMessageBoxResult = Utilities.KMessageBoxResult;

namespace Utilities
{
	/// <summary>
	/// Interaktionslogik für RenvenoMessageBox.xaml
	/// </summary>
	public partial class KMessageBox : WindowEditBase, INotifyPropertyChanged
	{
		private string _messageBoxText;
		private string _caption;
		/// <summary>
		/// Stays false until a button is pressed; the Closing handler cancels any close while it is
		/// false, and the button handlers use it to ignore a second click.
		/// </summary>
		private bool _canClose;
		private readonly Exception _ex;
		private bool _sendException;
		private string _checkBoxText;
		private string _firstLineContent;
		private bool _modal;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool SendException
		{
			get
			{
				return _sendException;
			}
			set
			{
				_sendException = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SendException)));
			}
		}

		/// <summary>
		/// Read only in the constructor, so a change affects windows created afterwards, not
		/// windows already open.
		/// </summary>
		public static bool ShowAsTopMost { get; set; } = false;

		public KMessageBoxResult Result { get; set; }

		public string Caption
		{
			get
			{
				return _caption;
			}
			set
			{
				_caption = value;
				FirePropertyChanged(f => f.Caption);
			}
		}

		public string MessageBoxText
		{
			get
			{
				return _messageBoxText;
			}
			set
			{
				_messageBoxText = value;
				FirePropertyChanged(f => f.MessageBoxText);
				if (_messageBoxText != null)
				{
					// Line breaks are removed before the text is handed on, so "Fehler\r\nDetails"
					// becomes "FehlerDetails".
					ActivityLog.ActivityLogAttachedProperties.SetViewDescription(_grid, _messageBoxText.Replace("\r\n", "").Replace("\r", "").Replace("\n", ""));
				}
			}
		}

		private KMessageBox()
		{
			InitializeComponent();
			Loaded += RenvenoMessageBox_Loaded;
			Closing += RenvenoMessageBox_Closing;
			Closed += KMessageBox_Closed;
			this.Topmost = ShowAsTopMost;
		}

		public KMessageBox(string messageBoxText, string caption, KMessageBoxButton button, KMessageBoxImage icon, KMessageBoxResult defaultResult, KMessageBoxOptions options, Exception ex, bool showSendException, string sendExceptionText, string checkBoxText = "", string firstLineContent = "", bool modal = true)
			: this()
		{
			MessageBoxText = messageBoxText;
			Caption = caption;
			_ex = ex;
			_firstLineContent = firstLineContent;
			_checkBoxText = checkBoxText;
			_modal = modal;
			SetButtonVisibility(button);
			SetIconVisibility(icon);
			SetDefaultResult(defaultResult);
			SetOptions(options);
			SetExceptionTree();

			// The send-data box appears only when it is requested and an exception was passed, and
			// it then starts ticked.
			if (showSendException && ex != null)
			{
				SendException = true;
				chkSendData.Content = sendExceptionText;
				chkSendData.Visibility = Visibility.Visible;
			}
			else
			{
				SendException = false;
				chkSendData.Visibility = Visibility.Collapsed;
			}

			// A non-empty checkBoxText disables OK and Yes until chkBestätigung_Checked enables
			// them again.
			if (!string.IsNullOrEmpty(checkBoxText))
			{
				chkBestätigung.Content = checkBoxText;
				btnOK.IsEnabled = false;
				btnYes.IsEnabled = false;
				chkBestätigung.Visibility = Visibility.Visible;
			}
			else
			{
				chkBestätigung.Visibility = Visibility.Collapsed;
			}
		}

		private void chkBestätigung_Checked(object sender, RoutedEventArgs e)
		{
			btnOK.IsEnabled = true;
			btnYes.IsEnabled = true;
		}



		private void chkBestätigung_Unchecked(object sender, RoutedEventArgs e)
		{
			// Without a confirmation text OK and Yes were never disabled, so unticking must not
			// disable them.
			if (!string.IsNullOrEmpty(_checkBoxText))
			{
				btnOK.IsEnabled = false;
				btnYes.IsEnabled = false;
			}
		}

		/// <summary>
		/// Walks from the outer exception down the InnerException chain and writes message and
		/// stack trace for each one. A row of dashes separates entries but never comes before the
		/// first, and _firstLineContent, when given, is placed above everything. When _ex is null
		/// only the Expander is hidden, and the text box gets just the first line or stays empty.
		/// </summary>
		private void SetExceptionTree()
		{
			if (_ex == null)
			{
				exException.Visibility = Visibility.Collapsed;
			}

			Exception ex = _ex;
			var data = new System.Text.StringBuilder();
			var appendLine = false;
			while (ex != null)
			{
				if (appendLine)
				{
					data.AppendLine($"-------------------------------------------------");
				}

				data.AppendLine(ex.Message);

				if (!string.IsNullOrEmpty(ex.StackTrace))
				{
					data.AppendLine(ex.StackTrace);
				}

				ex = ex.InnerException;
				appendLine = true;
			}

			if (!string.IsNullOrEmpty(_firstLineContent))
			{
				data.Insert(0, $"{_firstLineContent}{Environment.NewLine}");
			}

			tbException.Text = data.ToString();
		}

		private void SetOptions(KMessageBoxOptions options)
		{
		}

		private void SetDefaultResult(KMessageBoxResult defaultResult)
		{
			// None shares the OK case, and OK gets focus even when SetButtonVisibility has hidden
			// it.
			switch (defaultResult)
			{
				case KMessageBoxResult.None:
				case KMessageBoxResult.OK:
					btnOK.Focus();
					break;
				case KMessageBoxResult.Cancel:
					btnCancel.Focus();
					break;
				case KMessageBoxResult.Yes:
					btnYes.Focus();
					break;
				case KMessageBoxResult.No:
					btnNo.Focus();
					break;
				default:
					Focus();
					break;
			}
		}

		private void SetIconVisibility(KMessageBoxImage icon)
		{
			if (icon == KMessageBoxImage.None)
			{
				imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Images\MessageBox\information.png", UriKind.RelativeOrAbsolute));
			}
			else
			{
				// The image file name is the enum name in lower case, so a member named Error
				// would load Images\MessageBox\error.png.
				imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri($@"Images\MessageBox\{icon.ToString().ToLower()}.png", UriKind.RelativeOrAbsolute));
			}
		}

		private void SetButtonVisibility(KMessageBoxButton button)
		{
			// Any other value hides nothing and leaves all four buttons visible.
			switch (button)
			{
				case KMessageBoxButton.OK:
					btnCancel.Visibility = Visibility.Collapsed;
					btnNo.Visibility = Visibility.Collapsed;
					btnYes.Visibility = Visibility.Collapsed;
					break;
				case KMessageBoxButton.YesNo:
					btnOK.Visibility = Visibility.Collapsed;
					btnCancel.Visibility = Visibility.Collapsed;
					break;
				case KMessageBoxButton.OKCancel:
					btnNo.Visibility = Visibility.Collapsed;
					btnYes.Visibility = Visibility.Collapsed;
					break;
			}
		}

		/// <summary>
		/// Takes the property name from the lambda body, so f =&gt; f.Caption raises "Caption". If
		/// the body is not a plain member access, nothing is raised.
		/// </summary>
		private void FirePropertyChanged<TValue>(System.Linq.Expressions.Expression<Func<KMessageBox, TValue>> propertySelector)
		{
			if (this.PropertyChanged == null)
			{
				return;
			}

			var body = propertySelector.Body as System.Linq.Expressions.MemberExpression;
			if (body == null)
			{
				return;
			}

			this.PropertyChanged(this, new PropertyChangedEventArgs(body.Member.Name));
		}

		private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Lets the user drag the window by its caption bar, since WindowStyle is None and
			// there is no system title bar.
			DragMove();
		}

		private void KMessageBox_Closed(object sender, EventArgs e)
		{
			// Detaches the window's own handlers once it is closed.
			this.Closed -= KMessageBox_Closed;
			this.Closing -= RenvenoMessageBox_Closing;
			this.Loaded -= RenvenoMessageBox_Loaded;
		}

		private void RenvenoMessageBox_Loaded(object s, RoutedEventArgs e)
		{
			Activate();
		}

		private void RenvenoMessageBox_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Verhindern dass Benutzer das Fenster einfach schließen kann.
			if (!_canClose)
			{
				e.Cancel = true;
			}
		}



		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			if (_canClose)
			{
				return;
			}

			// _canClose has to be set before the window closes, or the Closing handler would
			// cancel the close. In modal mode, setting DialogResult ends ShowDialog and closes the
			// window.
			_canClose = true;
			Result = KMessageBoxResult.Cancel;
			if (_modal)
			{
				DialogResult = false;
			}
			else
			{
				Close();
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (_canClose)
			{
				return;
			}

			_canClose = true;
			Result = KMessageBoxResult.OK;
			if (_modal)
			{
				DialogResult = true;
			}
			else
			{
				Close();
			}
		}

		private void btnNo_Click(object sender, RoutedEventArgs e)
		{
			if (_canClose)
			{
				return;
			}

			_canClose = true;
			Result = KMessageBoxResult.No; // Set this.Close Button Result
			if (_modal)
			{
				DialogResult = false;
			}
			else
			{
				Close();
			}
		}
		private void btnYes_Click(object sender, RoutedEventArgs e)
		{
			if (_canClose)
			{
				return;
			}

			_canClose = true;
			Result = KMessageBoxResult.Yes; // Set this.Close Button Result
			if (_modal)
			{
				DialogResult = true;
			}
			else
			{
				Close();
			}
		}

		
	}
}
