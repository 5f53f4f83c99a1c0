/*
 * A yes/no dialog shown in the global overlay. Show sets the message and opens the dialog. Ok and
 * Cancel hide it and report the answer three ways: through DialogResult, the ResultChanged event
 * and TryClose.
 */
using System;
using pelriRel;
using CamEasy.Helpers;
using CamEasy.UserControls;
using Caliburn.Micro;
using System.Windows.Threading;
using System.Windows;

namespace CamEasy.ViewModels
{
	public class FließrichtungAuswahlViewModel : ScreenWithOverlay
	{
		#region private fields
		private bool _showWindow;
		private string _message;
		#endregion private fields
		public bool? DialogResult { get; private set; }
		public event Action<bool> ResultChanged;

		public string Message
		{
			get { return _message; }
			set
			{
				if (_message != value)
				{
					_message = value;
					NotifyOfPropertyChange("Message");
				}
			}
		}

		public string MessageText { get { return App.GetResourceString("s1472"); } }

		public bool ShowWindow
		{
			get { return _showWindow; }
			set
			{
				if (_showWindow != value)
				{
					_showWindow = value;
					NotifyOfPropertyChange("ShowWindow");
				}
			}
		}

		public void Show(string text)
		{
			if (this.ShowWindow == true)
			{
				this.ShowWindow = true;
			}
			else
			{
				this.ShowWindow = true;
			}

			this.Message = text;
			// Show does not wait for the answer; callers receive it through ResultChanged or
			// DialogResult.
			Global.Overlay.ShowGlobalOverlay(this, false, true);
		}

		/// <summary>
		/// The result is stored before the event is raised, so ResultChanged handlers already see
		/// DialogResult set.
		/// </summary>
		private void CollapseMeldung(bool dialogResult)
		{
			this.ShowWindow = false;
			this.DialogResult = dialogResult;

			if (ResultChanged != null)
			{
				ResultChanged(dialogResult);
			}
			TryClose(dialogResult);
		}
		
		public void Ok()
		{
			this.CollapseMeldung(true);
		}

		public void Cancel()
		{
			this.CollapseMeldung(false);
		}
	}
}
