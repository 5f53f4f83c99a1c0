/*
 * Builds a fresh list of Ethernet adapters whose descriptions contain none of several excluded
 * words. Each kept adapter's name and description are paired with the DetectInternUsage result for
 * that description. The list is then published through a change-notifying property so bound views
 * refresh.
 */
using NetworkSettings.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;

namespace NetworkSettings.Functions
{
    public class FindNetworkInterfaces : INotifyPropertyChanged
    {
        private List<FoundNetworkInterface> _foundNetworkInterfaces = new List<FoundNetworkInterface>();
        public List<FoundNetworkInterface> FoundNetworkInterfaces { get { return _foundNetworkInterfaces; } private set { _foundNetworkInterfaces = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("FoundNetworkInterfaces")); } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Find()
        {
            _foundNetworkInterfaces.Clear();
            string[] ausnahmeArray = new string[] { "TAP", "VMware", "Windows", "Virtual" };
            var detectInternUsage = new DetectInternUsage();
            var foundNetworkInterfaces = new List<FoundNetworkInterface>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Contains is case-sensitive, so "VMware Virtual Ethernet Adapter" is dropped,
                // while a description with "tap" in lower case would pass.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet && !ausnahmeArray.Any(networkInterface.Description.Contains))
                {
                    var foundNetworkInterface = new FoundNetworkInterface(networkInterface.Name, networkInterface.Description, detectInternUsage.GetInternUsage(networkInterface.Description));
                    foundNetworkInterfaces.Add(foundNetworkInterface);
                }
            }
            // Only this setter raises PropertyChanged, so a new list is assigned rather than
            // filling the old one in place.
            FoundNetworkInterfaces = foundNetworkInterfaces;
        }
    }
}
