/*
 * Runs the Windows disk cleanup tool at most once every two weeks with a fixed set of categories.
 * CheckCleanup treats the write time of a marker file in the temp folder as the last run. When a
 * run is due, it recreates the marker, writes the category selection to the registry and then
 * launches cleanmgr with the matching sagerun number. The registry step comes first because the
 * tool reads the StateFlags values for that number when it starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace kshellLib.Helpers
{
    public class WindowsCleanupHelper
    {
        private readonly List<string> _subFolderNames = new List<string>() { "Active Setup Temp Folders", "Internet Cache Files", "Memory Dump Files", "Recycle Bin", "Temporary Files", "Temporary Setup Files" };

        #region Constants

        /// <summary>
        /// One number serves both the registry value name and the /sagerun argument; with four
        /// digits it becomes StateFlags0032.
        /// </summary>
        private const int STATE_FLAG_NUMBER = 32;

        #endregion Constants

        public void CheckCleanup()
        {
            var fi = new FileInfo(Path.Combine(Path.GetTempPath(), "kshell_lastCleanup.log"));
            // A run is due when the marker is missing or older than 336 hours. For example, a
            // marker written 15 days ago is 360 hours old, so it triggers a run.
            if (fi.Exists && (DateTime.Now - fi.LastWriteTime).TotalHours > 336 /*2 Weeks*/ ||
                !fi.Exists)
                try
                {
                    // Creating the file resets its write time to now. This starts the next
                    // two-week period even if the later steps fail.
                    using (var marker = fi.Create())
                    {
                        
                    }
                    SetStateFlags();
                    ProcessHelper.StartProcess(@"cleanmgr", "/sagerun:" + STATE_FLAG_NUMBER);
                }
                catch (Exception)
                {
                    // ignored
                }
        }

        private void SetStateFlags()
        {
            try
            {
                string stateFlagsName = String.Format("StateFlags{0:0000}", STATE_FLAG_NUMBER);
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\VolumeCaches"))
                if (reg != null)
                    foreach (string sub in reg.GetSubKeyNames())
                        if (_subFolderNames.Contains(sub))
                        {
                            using (RegistryKey sub_reg = reg.OpenSubKey(sub, true))
                            if (sub_reg != null)
                            {
                                object val = sub_reg.GetValue(stateFlagsName);
                                bool change = true;
                                // A value of 2 marks a category as selected. The value is written
                                // only when it is missing or different, so an existing 2 is left
                                // alone.
                                if (val != null)
                                    if (val is int && (int)val == 2)
                                        change = false;
                                if (change)
                                {
                                    // Write the new value
                                    try { sub_reg.SetValue(stateFlagsName, 2); }
                                    catch (Exception)
                                    {
                                        // ignored
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (RegistryKey sub_reg = reg.OpenSubKey(sub, true))
                            if (sub_reg != null && sub_reg.GetValue(stateFlagsName) != null)
                                try { sub_reg.DeleteValue(stateFlagsName); }
                                catch (Exception)
                                {
                                    // ignored
                                }
                        }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
