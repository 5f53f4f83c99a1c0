/*
 * Screen for the network adapters found by FindNetworkInterfaces. It can rescan, rename each
 * adapter to the name GetInternNetworkName gives for its InternUsage, and, for adapters whose
 * InternUsage is 1, set a fixed address or disable protocols. The scan runs in the constructor and
 * again after renaming, so the bound list reflects the current adapter names.
 */
namespace CamEasy.ViewModels
{
  using Caliburn.Micro;
  using NetworkSettings.Functions;
  using System.Windows;

  public class NetzwerkeinstellungenViewModel : Screen
  {
    private Window _window;

    public string Title
    {
      get
      {
        return "Netzwerk Einstellungen";
      }
    }

    public bool IgnoreTitle
    {
      get
      {
        return true;
      }
    }

    public FindNetworkInterfaces FindNetworkInterfaces
    {
      get
      {
        return _findNetworkInterfaces;
      }
    }

    public void Aktualisieren()
    {
      Find();
    }

    public void Zurück()
    {
      TryClose(null);
    }

    public void Umbenennen()
    {
      Rename();
    }

    public void SetDigitalHdIp()
    {
      SetDigitalHdIpAdress();
    }

    public void DeactivateProtocolls()
    {
      DeactivateDigitalHdProtocolls();
    }

    FindNetworkInterfaces _findNetworkInterfaces = new FindNetworkInterfaces();

    NetworkInterfacFunctions _networkInterfaceFunctions = new NetworkInterfacFunctions();

    /// <summary>
    /// Initializes a new instance of the <see cref="NetzwerkeinstellungenViewModel"/> class.
    /// </summary>
    /// <param name="window"></param>
    public NetzwerkeinstellungenViewModel(Window window)
    {
      _window = window;
      Find();
    }

    private void DeactivateDigitalHdProtocolls()
    {
      if (_findNetworkInterfaces != null)
      {
        // Only adapters with InternUsage 1 are touched; if none were found the call does nothing.
        foreach (var nw in _findNetworkInterfaces.FoundNetworkInterfaces)
        {
          if (nw.InternUsage == 1)
          {
            _networkInterfaceFunctions.DisableDigitalHdProtocols(nw.Name);
          }
        }
      }
    }

    private void SetDigitalHdIpAdress()
    {
      if (_findNetworkInterfaces != null)
      {
        foreach (var nw in _findNetworkInterfaces.FoundNetworkInterfaces)
        {
          if (nw.InternUsage == 1)
          {
            // 10.10.0.10 im Gerätenetz des Peripheriebusses (Einstellung GeraeteNetz, Vorgabe 10.10.0.0)
            var geraeteNetz = System.Net.IPAddress.Parse(global::PeripherieBus.Properties.Settings.Default.GeraeteNetz).GetAddressBytes();
            _networkInterfaceFunctions.SetIpAdressAndSubnetAndGateway(nw.Name, $"{geraeteNetz[0]}.{geraeteNetz[1]}.0.10", "255.255.0.0", "");
          }
        }
      }
    }

    private void Rename()
    {
      var gin = new GetInternNetworkName();

      if (_findNetworkInterfaces != null)
      {
        foreach (var nw in _findNetworkInterfaces.FoundNetworkInterfaces)
        {
          var name = gin.GetName(nw.InternUsage);

          // Adapters for which no name is returned keep their current name.
          if (!string.IsNullOrEmpty(name))
          {
            _networkInterfaceFunctions.RenameNetworkInterface(nw.Name, name);
          }
        }
      }

      // Rescans so the list shows the names just set.
      Find();
    }

    private void Find()
    {
      _findNetworkInterfaces.Find();
    }
  }
}
