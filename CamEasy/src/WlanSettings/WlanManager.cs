/*
 * Exposes a settable Connection string; the constructor runs LoadSettings before the instance is
 * returned.
 */
using System.Management;
using CamEasy.Helpers;
using Easy.DTO;

namespace CamEasy.WlanSettings
{
    public class WlanManager
    {
        public string Connection { get; set; }

        public WlanManager()
        {
            LoadSettings();
        }

        private void LoadSettings()
        {

        }

    }
}
