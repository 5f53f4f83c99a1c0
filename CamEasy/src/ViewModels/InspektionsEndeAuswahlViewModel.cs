/*
 * Shows a yes/no message as a global overlay and reports the user's choice. Show sets the text and
 * opens the overlay without waiting. Ok and Cancel both go through CollapseMeldung, which hides
 * the window, keeps the answer in DialogResult, raises ResultChanged and closes the screen with
 * that answer.
 */
namespace CamEasy.ViewModels
{
  using Caliburn.Micro;
  using System;

  public class InspektionsEndeAuswahlViewModel : UserControls.ScreenWithOverlay
  {
    private bool _showWindow;
    private string _message;

    public event Action<bool> ResultChanged;

    public bool? DialogResult { get; private set; }

    public string Message
    {
      get
      {
        return _message;
      }

      set
      {
        if (_message != value)
        {
          _message = value;
          NotifyOfPropertyChange(() => Message);
        }
      }
    }

    public string MessageText
    {
      get
      {
        return pelriRel.App.GetResourceString("s1734");
      }
    }

    public bool ShowWindow
    {
      get { return _showWindow; }
      set
      {
        if (_showWindow != value)
        {
          _showWindow = value;
          NotifyOfPropertyChange(() => ShowWindow);
        }
      }
    }

    public void Show(string text)
    {
      if (ShowWindow)
      {
        ShowWindow = true;
      }
      else
      {
        ShowWindow = true;
      }

      Message = text;

      // The overlay task is not awaited, so Show returns at once and the answer arrives only
      // through ResultChanged or DialogResult.
      var result = Global.Overlay.ShowGlobalOverlay(this);
    }

    private void CollapseMeldung(bool dialogResult)
    {
      ShowWindow = false;

      DialogResult = dialogResult;

      if (ResultChanged != null)
        ResultChanged(dialogResult);

      TryClose(dialogResult);
    }

    public void Ok()
    {
      CollapseMeldung(true);
    }

    public void Cancel()
    {
      CollapseMeldung(false);
    }
  }
}
