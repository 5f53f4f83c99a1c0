#region using

using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Utilities;

#endregion

namespace CamEasy.Views
{
	public static class CamEasyMessageBox
	{
		#region public properties

		/// <summary>
		/// Anzeigetext für das Versenden von Fehlerberichten
		/// </summary>
		public static string SendExceptionText
		{
			get { return _sendExceptionText; }
			set { _sendExceptionText = value; }
		}

		#endregion

		#region private methods

		/// <summary>
		/// private Methode für das Darstellen von Fehlermeldungen. Diese Methode sollte nur verwendet werden, wenn man im Main Thread ist.
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="defaultResult">Welche Antwort ist der Default für <see cref="CMessageBoxButton.OKCancel"/>, <see cref="CMessageBoxButton.YesNo"/>, <see cref="CMessageBoxButton.YesNoCancel"/></param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>,<see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static private CMessageBoxResult ShowDelegate(string messageBoxText,
															string caption,
															CMessageBoxButton button,
															CMessageBoxImage icon,
															CMessageBoxResult defaultResult,
															CMessageBoxOptions options,
															Exception ex,
															Window window = null,
															string checkBoxText = "")
		{
			Window msgBoxOwner = null;

			if (window == null)
			{
				// ReSharper disable once SuspiciousTypeConversion.Global
				if (Application.Current.MainWindow is IMainWindow mainWindow)
				{
					msgBoxOwner = mainWindow.GetTopMostModalWindow();
				}
			}
			else
			{
				msgBoxOwner = window;
			}

			CMessageBox msg = new CMessageBox(messageBoxText, caption, button, icon, defaultResult, options, ex, false, _sendExceptionText, checkBoxText, "", true)
			{
				Owner = msgBoxOwner
			};
			msg.ShowDialog();
			return msg.Result;
		}

		/// <summary>
		/// private Methode für das asynchrone Darstellen von Fehlermeldungen. Wird die Methode nicht aus dem Main-Thread aufgerufen, wird der AppDispatcher verwendet.
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="defaultResult">Welche Antwort ist der Default für <see cref="CMessageBoxButton.OKCancel"/>, <see cref="CMessageBoxButton.YesNo"/>, <see cref="CMessageBoxButton.YesNoCancel"/></param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		static private async Task<CMessageBoxResult> ShowAsyncDelegate(string messageBoxText,
											  string caption,
											  CMessageBoxButton button,
											  CMessageBoxImage icon,
											  CMessageBoxResult defaultResult,
											  CMessageBoxOptions options,
											  Exception ex,
											  Window window = null,
											  string checkBoxText = "")
		{
			Window msgBoxOwner = null;
			TaskCompletionSource<CMessageBoxResult> tcs = new TaskCompletionSource<CMessageBoxResult>();

			Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
			{
				if (window == null)
				{
					// ReSharper disable once SuspiciousTypeConversion.Global
					if (Application.Current?.MainWindow is IMainWindow mainWindow)
					{
						msgBoxOwner = mainWindow.GetTopMostModalWindow();
					}
				}
				else
				{
					msgBoxOwner = window;
				}

				CMessageBox msg = new CMessageBox(messageBoxText, caption, button, icon, defaultResult, options, ex, false, _sendExceptionText, checkBoxText, "", false)
				{
					Owner = msgBoxOwner
				};
				msg.Closed += (s, e) =>
				{
					tcs.SetResult(msg.Result);
				};

				msg.Show();
			}));

			await tcs.Task;
			return tcs.Task.Result;
		}

		#endregion

		#region public methods

		/// <summary>
		/// public asynchrone Methode für das Darstellen von Fehlermeldungen.
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="defaultResult">Welche Antwort ist der Default für <see cref="CMessageBoxButton.OKCancel"/>, <see cref="CMessageBoxButton.YesNo"/>, <see cref="CMessageBoxButton.YesNoCancel"/></param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		static public async Task<CMessageBoxResult> ShowAsync(string messageBoxText,
												 string caption,
												 CMessageBoxButton button,
												 CMessageBoxImage icon,
												 CMessageBoxResult defaultResult,
												 CMessageBoxOptions options,
												 Exception ex,
												 Window window = null,
												 string checkBoxText = "")
		{
			return await ShowAsyncDelegate(messageBoxText, caption, button, icon, defaultResult, options, ex, window, checkBoxText);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen. Es wird zuerst geprüft, ob der Aufruf aus dem GUI-Thread erfolgt.
		/// Wenn nicht, wird der AppDispatcher verwendet.
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="defaultResult">Welche Antwort ist der Default für <see cref="CMessageBoxButton.OKCancel"/>, <see cref="CMessageBoxButton.YesNo"/>, <see cref="CMessageBoxButton.YesNoCancel"/></param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														CMessageBoxImage icon,
														CMessageBoxResult defaultResult,
														CMessageBoxOptions options,
														Exception ex,
														Window window = null,
														string checkBoxText = "")
		{
			CMessageBoxResult result = CMessageBoxResult.None;

			Dispatcher dispatcher = Application.Current.Dispatcher;

			if (dispatcher.CheckAccess())
			{
				result = ShowDelegate(messageBoxText, caption, button, icon, defaultResult, options, ex, window, checkBoxText);
			}
			else
			{
				dispatcher.Invoke(() =>
				{
					result = ShowDelegate(messageBoxText, caption, button, icon, defaultResult, options, ex, window, checkBoxText);
				});
			}

			return result;
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen. Es wird zuerst geprüft, ob der Aufruf aus dem GUI-Thread erfolgt.
		/// Wenn nicht, wird der AppDispatcher verwendet.
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="defaultResult">Welche Antwort ist der Default für <see cref="CMessageBoxButton.OKCancel"/>, <see cref="CMessageBoxButton.YesNo"/>, <see cref="CMessageBoxButton.YesNoCancel"/></param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														CMessageBoxImage icon,
														CMessageBoxResult defaultResult,
														CMessageBoxOptions options,
														Window window = null,
														string checkBoxText = "")
		{
			return Show(messageBoxText, caption, button, icon, defaultResult, options, null, window, checkBoxText);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen. Es wird zuerst geprüft, ob der Aufruf aus dem GUI-Thread erfolgt.
		/// Wenn nicht, wird der AppDispatcher verwendet.
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="defaultResult">Welche Antwort ist der Default für <see cref="CMessageBoxButton.OKCancel"/>, <see cref="CMessageBoxButton.YesNo"/>, <see cref="CMessageBoxButton.YesNoCancel"/></param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														CMessageBoxImage icon,
														CMessageBoxResult defaultResult,
														Window window = null)
		{
			return Show(messageBoxText, caption, button, icon, defaultResult, CMessageBoxOptions.None, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen. Es wird zuerst geprüft, ob der Aufruf aus dem GUI-Thread erfolgt.
		/// Wenn nicht, wird der AppDispatcher verwendet.
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="defaultResult">Welche Antwort ist der Default für <see cref="CMessageBoxButton.OKCancel"/>, <see cref="CMessageBoxButton.YesNo"/>, <see cref="CMessageBoxButton.YesNoCancel"/></param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														CMessageBoxImage icon,
														CMessageBoxResult defaultResult,
														Exception ex,
														Window window = null)
		{
			return Show(messageBoxText, caption, button, icon, defaultResult, CMessageBoxOptions.None, ex, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														CMessageBoxImage icon,
														Window window = null,
														string checkBoxText = "")
		{
			return Show(messageBoxText, caption, button, icon, CMessageBoxResult.None, CMessageBoxOptions.None, window, checkBoxText);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="icon">Welches Icon angezeigt werden soll</param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														CMessageBoxImage icon,
														Exception ex,
														Window window = null)
		{
			return Show(messageBoxText, caption, button, icon, CMessageBoxResult.None, CMessageBoxOptions.None, ex, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														Window window = null)
		{
			return Show(messageBoxText, caption, button, CMessageBoxImage.None, CMessageBoxResult.None, CMessageBoxOptions.None, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="button">Welcher Button angezeigt werden soll</param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														CMessageBoxButton button,
														Exception ex,
														Window window = null)
		{
			return Show(messageBoxText, caption, button, CMessageBoxImage.None, CMessageBoxResult.None, CMessageBoxOptions.None, ex, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														Window window = null)
		{
			return Show(messageBoxText, caption, CMessageBoxButton.OK, CMessageBoxImage.None, CMessageBoxResult.None, CMessageBoxOptions.None, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="caption">Die Überschrift der MessageBox</param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														string caption,
														Exception ex,
														Window window = null)
		{
			return Show(messageBoxText, caption, CMessageBoxButton.OK, CMessageBoxImage.None, CMessageBoxResult.None, CMessageBoxOptions.None, ex, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText, Window window = null)
		{
			return Show(messageBoxText, string.Empty, CMessageBoxButton.OK, CMessageBoxImage.None, CMessageBoxResult.None, CMessageBoxOptions.None, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="messageBoxText">Der Text der angezeigt werden soll</param>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns>Liefert die Ergebnis (<see cref="CMessageBoxResult.OK"/>, <see cref="CMessageBoxResult.Cancel"/>, ...)</returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(string messageBoxText,
														Exception ex,
														Window window = null)
		{
			return Show(messageBoxText, string.Empty, CMessageBoxButton.OK, CMessageBoxImage.None, CMessageBoxResult.None, CMessageBoxOptions.None, ex, window);
		}

		/// <summary>
		/// public Methode für das Darstellen von Fehlermeldungen
		/// </summary>
		/// <param name="ex">Zeigt einen Button mit dem Send Exception Text</param>
		/// <param name="window"></param>
		/// <returns></returns>
		[DebuggerHidden]
		static public CMessageBoxResult Show(Exception ex, Window window = null)
		{
			return Show( null, string.Empty, CMessageBoxButton.OK, CMessageBoxImage.Error, CMessageBoxResult.OK, CMessageBoxOptions.None, ex, window);
		}

		#endregion

		#region private fields

		private static string _sendExceptionText = "Fehler versuchen zu senden";

		#endregion
	}
}
