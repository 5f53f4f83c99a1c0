/*
 * Wraps the first Wi-Fi interface of a NativeWifi WlanClient to list and scan networks, connect by
 * saved profile or by SSID and WPA2 passphrase, disconnect, and read the current SSID and signal
 * quality. Most members go through the lazily cached FirstWlanInterface. If the client or
 * interface is missing, they return null or empty values, or do nothing. Connection methods
 * subscribe a handler that calls onConnect(true) when the interface reports Connected, and remove
 * it when the synchronous attempt ends. Most methods swallow exceptions and report failure through
 * their return values.
 */
using CamEasy.Properties;
using NativeWifi;
using System;
using System.Linq;
using System.Security;
using System.Text;

namespace CamEasy
{
	public class NetworkFunctions : INetworkFunctions
	{
		#region private properties

		/// <summary>
		/// Stays null if WlanClient construction fails, which also makes FirstWlanInterface null.
		/// </summary>
		private WlanClient _client;
		private WlanClient.WlanInterface _firstWlanInterface;
		#endregion

		#region public properties

		/// <summary>
		/// Set only by UpdateWlanInfos; 0 when not connected.
		/// </summary>
		public uint SignalStrength { get; private set; }
		/// <summary>
		/// Set only by UpdateWlanInfos; empty string when not connected.
		/// </summary>
		public string ConnectedWlanSsid { get; private set; }

		#endregion
		#region private properties

		/// <summary>
		/// Cached lookup. A lookup that found nothing is retried on the next access, but once an
		/// interface is found it is never replaced.
		/// </summary>
		private WlanClient.WlanInterface FirstWlanInterface
		{
			get
			{
				if (_firstWlanInterface == null)
					_firstWlanInterface = _client?.Interfaces?.FirstOrDefault();
				return _firstWlanInterface;
			}
		}

		#endregion
		#region constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public NetworkFunctions()
		{
			// Any failure here is ignored and leaves _client null, so later calls find no
			// interface.
			try
			{
				_client = new WlanClient();
			}
			catch (Exception)
			{ }
		}

		#endregion

		#region public functions

		/// <summary>
		/// Get all available networks.
		/// </summary>
		public Wlan.WlanAvailableNetwork[] GetAvailableNetworks()
		{
			// Returns null, not an empty array, when there is no interface or the query throws.
			// Flag 0 sets none of the extra listing options.
			Wlan.WlanAvailableNetwork[] availableNetworks = null;
			try
			{
				if (FirstWlanInterface != null)
				{
					availableNetworks = FirstWlanInterface.GetAvailableNetworkList(0);
				}
			}
			catch (Exception) { }
			return availableNetworks;
		}

		/// <summary>
		/// Scan for wlan networks
		/// </summary>
		public void Scan()
		{
			// Does nothing without an interface; exceptions from the scan itself are not caught
			// here.
			FirstWlanInterface?.Scan();
		}

		/// <summary>
		/// Auto connect to a known wlan
		/// </summary>
		public void AutoConnect(Action<bool> onConnect)
		{
			var firstWlanInterface = _client?.Interfaces?.ToList()?.FirstOrDefault();
			if (firstWlanInterface != null)
			{
				// onConnect is only ever called with true; a failed connection raises no callback.
				WlanClient.WlanInterface.WlanConnectionNotificationEventHandler callback = (_, __) =>
				{
					if (firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
						onConnect(true);
					return;
				};
				try
				{
					firstWlanInterface.WlanConnectionNotification += callback;
					foreach (var network in FirstWlanInterface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles))
					{
						if (!string.IsNullOrEmpty(network.profileName))
						{
							// An empty WlanAutoConnectName matches any profile. Example: the
							// setting is empty and the list holds a network without a profile,
							// then one with profile Home. The first is skipped and Home is tried
							// with a 2000 ms timeout. On success the setting becomes Home, so
							// later calls only try that profile.
							if (network.profileName == Settings.Default.WlanAutoConnectName || Settings.Default.WlanAutoConnectName == string.Empty)
							{
								if (FirstWlanInterface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, network.profileName, 2000))
								{
									if (Settings.Default.WlanAutoConnectName == string.Empty)
									{
										Settings.Default.WlanAutoConnectName = network.profileName;
									}
									// Stops at the first successful connection; a failed attempt
									// falls through to the next listed network.
									break;
								}
							}
						}
					}
				}
				finally
				{
					// Removing the handler here means onConnect only reacts to notifications
					// raised while this method runs.
					firstWlanInterface.WlanConnectionNotification -= callback;
				}
			}
		}

		/// <summary>
		/// Auto connect to a wlan with a profile name
		/// </summary>
		/// <param name="profileName">The profile name of the wlan to connect</param>
		public void AutoConnect(Action<bool> onConnect, string profileName)
		{
			var firstWlanInterface = _client?.Interfaces?.ToList()?.FirstOrDefault();
			if (firstWlanInterface != null)
			{
				WlanClient.WlanInterface.WlanConnectionNotificationEventHandler callback = (_, __) =>
				{
					if (firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
						onConnect(true);
					return;
				};
				try
				{
					firstWlanInterface.WlanConnectionNotification += callback;
					foreach (var network in FirstWlanInterface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles))
					{
						// Only a network whose profile name equals profileName exactly is tried.
						if (!string.IsNullOrEmpty(network.profileName) && network.profileName == profileName)
						{
							// Returning on success still runs the finally block, so the handler is
							// removed.
							if (FirstWlanInterface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, network.profileName, 2000))
								return;
						}
					}
				}
				finally
				{
					firstWlanInterface.WlanConnectionNotification -= callback;
				}
			}
		}

		/// <summary>
		/// Try to connect to a wlan using credentials
		/// </summary>
		/// <param name="ssid">The ssid of the wlan</param>
		/// <param name="key">The key of the wlan</param>
		public TryConnectWlanResult TryConnectWlan(string ssid, string key, Action<bool> onConnect)
		{
			WlanClient.WlanInterface firstWlanInterface;
			TryConnectWlanResult result = null;
			try
			{
				firstWlanInterface = FirstWlanInterface;
				if (firstWlanInterface != null)
				{
					// The shortcut compares ssid with the current profile name. Profiles created
					// below use the SSID as their name, so both match for networks set up here.
					if (firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected
						&& firstWlanInterface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected
						&& firstWlanInterface.CurrentConnection.profileName == ssid)
					{
						result = new TryConnectWlanResult(true, wasWlanAlreadyConnected: true);
					}
					else
					{
						WlanClient.WlanInterface.WlanConnectionNotificationEventHandler callback = (_, __) =>
						{
							if (firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
								onConnect(true);
							return;
						};
						try
						{
							firstWlanInterface.WlanConnectionNotification += callback;
							App.DoEvents();
							// SecurityElement.Escape keeps characters such as & or < in the SSID
							// or key from breaking the XML. The profile uses the SSID as both name
							// and SSID, WPA2-PSK with AES, manual connection mode, and the
							// unprotected passphrase as keyMaterial.
							string xml = string.Format("<?xml version=\"1.0\"?>"
							   + "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">"
							   + "<name>{0}</name>"
							   + "<SSIDConfig>"
							   + "<SSID>"
							   + "<name>{0}</name>"
							   + "</SSID>"
							   + "</SSIDConfig>"
							   + "<connectionType>ESS</connectionType>"
							   + "<connectionMode>manual</connectionMode>"
							   + "<autoSwitch>false</autoSwitch>"
							   + "<MSM>"
							   + "<security>"
							   + "<authEncryption>"
							   + "<authentication>WPA2PSK</authentication>"
							   + "<encryption>AES</encryption>"
							   + "<useOneX>false</useOneX>"
							   + "</authEncryption>"
							   + "<sharedKey>"
							   + "<keyType>passPhrase</keyType>"
							   + "<protected>false</protected>"
							   + "<keyMaterial>{1}</keyMaterial>"
							   + "</sharedKey>"
							   + "</security>"
							   + "</MSM>"
							   + "</WLANProfile>",
							  SecurityElement.Escape(ssid),
							 SecurityElement.Escape(key));

							// Passing true overwrites an existing profile of the same name, so
							// retrying with another key replaces the stored one.
							firstWlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, xml, true);

							// Waits at most 1000 ms, half the timeout used by AutoConnect.
							bool connected = firstWlanInterface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid, 1000);

							if (connected)
							{
								result = new TryConnectWlanResult(connected, false);
							}
							else
							{
								// A failed attempt returns null, so callers get either null or a
								// result whose Connected is true.
								return result;
							}
						}
						finally
						{
							firstWlanInterface.WlanConnectionNotification -= callback;
						}

					}
				}
				return result;
			}
			catch (Exception)
			{
				// An exception from profile creation or connection yields the result built so far,
				// normally null.
				return result;
			}
		}

		/// <summary>
		/// Try to connect to a wlan using credentials
		/// </summary>
		/// <param name="ssid">The ssid of the wlan</param>
		/// <param name="key">The key of the wlan</param>
		public TryConnectWlanResult TryConnectWlan(string ssid, string key)
		{

			// Same steps as the overload above, but with no connection notification handler.
			TryConnectWlanResult result = null;
			try
			{
				if (FirstWlanInterface != null)
				{
					if (FirstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected
						&& FirstWlanInterface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected
						&& FirstWlanInterface.CurrentConnection.profileName == ssid)
					{
						result = new TryConnectWlanResult(true, wasWlanAlreadyConnected: true);
					}
					else
					{
						App.DoEvents();
						string xml = string.Format("<?xml version=\"1.0\"?>"
						   + "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">"
						   + "<name>{0}</name>"
						   + "<SSIDConfig>"
						   + "<SSID>"
						   + "<name>{0}</name>"
						   + "</SSID>"
						   + "</SSIDConfig>"
						   + "<connectionType>ESS</connectionType>"
						   + "<connectionMode>manual</connectionMode>"
						   + "<autoSwitch>false</autoSwitch>"
						   + "<MSM>"
						   + "<security>"
						   + "<authEncryption>"
						   + "<authentication>WPA2PSK</authentication>"
						   + "<encryption>AES</encryption>"
						   + "<useOneX>false</useOneX>"
						   + "</authEncryption>"
						   + "<sharedKey>"
						   + "<keyType>passPhrase</keyType>"
						   + "<protected>false</protected>"
						   + "<keyMaterial>{1}</keyMaterial>"
						   + "</sharedKey>"
						   + "</security>"
						   + "</MSM>"
						   + "</WLANProfile>",
						  SecurityElement.Escape(ssid),
						 SecurityElement.Escape(key));

						// Create a new wireless profile
						FirstWlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, xml, true);

						// Connect
						bool connected = FirstWlanInterface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid, 1000);

						if (connected)
						{
							result = new TryConnectWlanResult(connected, false);
						}
						else
						{
							return result;
						}
					}
				}
				return result;
			}
			catch (Exception)
			{
				return result;
			}
		}

		public void DisconnectWlan()
		{
			try
			{
				if (FirstWlanInterface != null)
				{
					FirstWlanInterface.Disconnect();
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Returns an empty string on any failure, including when there is no interface, because
		/// the resulting NullReferenceException is caught.
		/// </summary>
		public string GetNetworkProfile(string ssid)
		{
			try
			{
				return FirstWlanInterface.GetProfileXml(ssid);
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		public void UpdateWlanInfos()
		{
			// If reading the connection throws, both properties keep their previous values.
			try
			{
				// Reading FirstWlanInterface first fills the cache, so the direct
				// _firstWlanInterface reads after the && are non-null.
				if (FirstWlanInterface != null && _firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
				{
					SignalStrength = _firstWlanInterface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality;
					ConnectedWlanSsid = GetStringForSSID(_firstWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
				}
				else
				{
					SignalStrength = 0;
					ConnectedWlanSsid = "";
				}
			}
			catch (Exception)
			{
			}
		}

		public string GetCurrentWlan()
		{
			// Ends as the SSID when connected, an empty string when not, and null if reading the
			// connection throws.
			string currentSsid = null;
			try
			{
				if (FirstWlanInterface != null && _firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
				{
					currentSsid = GetStringForSSID(_firstWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
				}
				else
				{
					currentSsid = "";
				}
			}
			catch (Exception)
			{
			}
			return currentSsid;
		}

		#endregion

		#region private functions

		private string GetStringForSSID(Wlan.Dot11Ssid ssid)
		{
			// Decodes only the first SSIDLength bytes of the fixed-size buffer as UTF-8; for a
			// 4-byte SSID, the padding after it is ignored.
			return Encoding.UTF8.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
		}

		#endregion
	}

	/// <summary>
	/// Outcome of TryConnectWlan; both properties are set only by the constructor.
	/// </summary>
	public class TryConnectWlanResult
	{
		/// <summary>
		/// Object to define the connection state
		/// </summary>
		/// <param name="connected">Defines wether the wifi has been connected</param>
		/// <param name="wasWlanAlreadyConnected">Defines wether the desired wifi is already connected</param>
		public TryConnectWlanResult(bool connected, bool wasWlanAlreadyConnected)
		{
			Connected = connected;
			WasWlanAlreadyConnected = wasWlanAlreadyConnected;
		}

		/// <summary>
		/// Defines wether the target wifi is connected or not
		/// </summary>
		public bool Connected { get; private set; }
		/// <summary>
		/// Defines wether the target wifi is connected or not before the method was started
		/// </summary>
		public bool WasWlanAlreadyConnected { get; private set; }
	}
}
