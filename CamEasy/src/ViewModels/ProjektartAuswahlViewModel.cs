/*
 * Dialog for choosing between an Easy and a ZalvoDor project. Show preselects the type saved in
 * the settings and opens the screen as a global overlay without waiting. Selecting a type swaps
 * the two button brushes, Ok saves the choice and reports it through ResultChanged, and Cancel
 * raises Abbruch instead. The two flags are separate fields, kept opposite only by
 * SetProjektartEasy and SetProjektartZalvoDor.
 */
namespace CamEasy.ViewModels
{
  using Caliburn.Micro;
  using Action = System.Action;
  using CamEasy.Properties;
  using System;
  using System.Windows;
  using System.Windows.Media;

  public class ProjektartAuswahlViewModel : UserControls.ScreenWithOverlay
  {
    private bool _showWindow;
    private bool _isEasyProjekt;
    private bool _isZalvoDorProjekt;
    private bool _isProjektartAusgewählt;
    private Brush _easyBackground;
    private Brush _zalvoDorBackground;

    public event Action<bool> ResultChanged;

    public event Action Abbruch;

    public Brush EasyBackground
    {
      get { return _easyBackground; }
      set
      {
        if (_easyBackground != value)
        {
          _easyBackground = value;
          NotifyOfPropertyChange(() => EasyBackground);
        }
      }
    }

    public Brush ZalvoDorBackground
    {
      get
      {
        return _zalvoDorBackground;
      }

      set
      {
        if (_zalvoDorBackground != value)
        {
          _zalvoDorBackground = value;
          NotifyOfPropertyChange(() => ZalvoDorBackground);
        }
      }
    }

    public bool IsEasyProjekt
    {
      get
      {
        return _isEasyProjekt;
      }

      set
      {
        // Any assignment, even false or an unchanged value, marks a type as chosen.
        IsProjektartAusgewählt = true;

        if (_isEasyProjekt != value)
        {
          _isEasyProjekt = value;

          // The selected button gets Brush_Selected and the other gets Brush_Renveno; the brushes
          // change only when the flag actually changes.
          if (_isEasyProjekt)
          {
            EasyBackground = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            ZalvoDorBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
          }
          else
          {
            EasyBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            ZalvoDorBackground = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
          }

          NotifyOfPropertyChange(() => IsEasyProjekt);
        }
      }
    }

    public bool IsZalvoDorProjekt
    {
      get
      {
        return _isZalvoDorProjekt;
      }

      set
      {
        IsProjektartAusgewählt = true;

        if (_isZalvoDorProjekt != value)
        {
          _isZalvoDorProjekt = value;

          if (_isZalvoDorProjekt)
          {
            EasyBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            ZalvoDorBackground = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
          }
          else
          {
            EasyBackground = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            ZalvoDorBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
          }

          NotifyOfPropertyChange(() => IsZalvoDorProjekt);
        }
      }
    }

    public bool IsProjektartAusgewählt
    {
      get
      {
        return _isProjektartAusgewählt;
      }
      set
      {
        if (_isProjektartAusgewählt != value)
        {
          _isProjektartAusgewählt = value;
          NotifyOfPropertyChange(() => IsProjektartAusgewählt);
        }
      }
    }

    public bool? DialogResult { get; private set; }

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


    public void SetProjektartEasy()
    {
      // The other flag is cleared first. Starting from ZalvoDor, clearing it already gives Easy
      // Brush_Selected, and setting Easy keeps that, so the colours end up consistent.
      IsZalvoDorProjekt = false;
      IsEasyProjekt = true;
    }

    public void SetProjektartZalvoDor()
    {
      IsEasyProjekt = false;
      IsZalvoDorProjekt = true;
    }

    public void Show()
    {
      // Any saved value other than "Easy" preselects ZalvoDor.
      if(Settings.Default.LetzteProjektart == "Easy")
      {
        SetProjektartEasy();
      }
      else
      {
        SetProjektartZalvoDor();
      }

      if (ShowWindow)
      {
        ShowWindow = true;
      }
      else
      {
        ShowWindow = true;
      }

      // Not awaited: Show returns at once and the choice arrives later through Ok or Cancel.
      var result = Global.Overlay.ShowGlobalOverlay(this);
    }

    private void CollapseMeldung(bool isNachträglichEinschreiben)
    {
      ShowWindow = false;

      // The argument is true for ZalvoDor and false for Easy, as chosen in Ok.
      DialogResult = isNachträglichEinschreiben;

      if (ResultChanged != null)
        ResultChanged(isNachträglichEinschreiben);

      TryClose(isNachträglichEinschreiben);
    }

    public void Ok()
    {
      // The choice is saved before the dialog closes, so the next Show preselects it.
      if (IsZalvoDorProjekt)
      {
        Settings.Default.LetzteProjektart = "ZalvoDor";
        Settings.Default.Save();
        CollapseMeldung(true);
      }
      else
      {
        Settings.Default.LetzteProjektart = "Easy";
        Settings.Default.Save();
        CollapseMeldung(false);
      }
    }

    public void Cancel()
    {
      // Cancel saves nothing, leaves DialogResult unchanged and does not raise ResultChanged.
      if (Abbruch != null)
        Abbruch();

      ShowWindow = false;

      TryClose();
    }
  }
}
