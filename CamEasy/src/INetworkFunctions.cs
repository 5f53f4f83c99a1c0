/*
 * Contract for Wi-Fi operations on the NativeWifi wrapper: listing and scanning networks, reading
 * profiles, connecting by SSID and key, disconnecting and auto-connecting, with success reported
 * through a bool callback.
 */
using System;
using NativeWifi;

namespace CamEasy
{
    public interface INetworkFunctions
    {
        Wlan.WlanAvailableNetwork[] GetAvailableNetworks();

        TryConnectWlanResult TryConnectWlan(string ssid, string key, Action<bool> onConnect);

        string GetNetworkProfile(string ssid);

        void DisconnectWlan();

        string GetCurrentWlan();

        void Scan();

        void AutoConnect(Action<bool> onConnect);

        void AutoConnect(Action<bool> onConnect, string profileName);
    }
}
