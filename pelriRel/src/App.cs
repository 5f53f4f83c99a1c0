/*
 * Loads a WPF ResourceDictionary of UI strings from XAML files named
 * UISprache.<code>[.<version>].xaml and keeps it in one static field that GetResourceString reads.
 * The three-argument LoadSprachen calls the directory overload for the application's Sprachen
 * folder and LoadSprachenFromKonfig for a second folder, then picks the copy whose
 * CREATIONDATE_UTC entry is later. Each loader also writes the static field itself, so the last
 * load call decides which dictionary later lookups use. Lookups made before any load return a
 * fixed message instead of text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace pelriRel
{
    public class App : Application
    {
        /// <summary>
        /// Shared by all loaders and lookups; stays null until a loader or SetResourceDictionaryDE
        /// assigns it.
        /// </summary>
        private static System.Windows.ResourceDictionary _rd;

        public static string GetResourceString(string key, object stringFormatParam0 = null)
        {
            // A single non-null argument becomes format item {0}; a null argument means the text
            // is returned without String.Format.
            return GetResourceString(key, stringFormatParam0 == null ? null : new object[] {stringFormatParam0});
        }
        private static string GetResourceString(string key, object[] replacements = null)
        {
            if (_rd != null)
            {
                object res = _rd[key];
                if (res != null)
                {
                    string strRet = res as string;
                    if(strRet != null)
                    {
                        // Turns the literal backslash-r backslash-n characters stored in the XAML
                        // text into real line breaks before any formatting.
                        strRet = strRet.Replace("\\r\\n", Environment.NewLine);
                        // Only string resources reach formatting; a resource of another type fails
                        // the as-cast and is returned as null.
                        if (replacements != null)
                            return String.Format(strRet, replacements);
                    }

                    return strRet;
                }
                else  return "ResourceKey not found";
            }
            return "ResourceDictionary not loaded";
        }



        private static void CheckRessource(string key, object res)
        {
            if (res is null)
            {
                MessageBox.Show("Ressource nicht gefunden " + key);
            }
        }

        public static ResourceDictionary LoadSprachenFromKonfig(string sprache, string folder)
        {
            try
            {
                // Candidate codes in priority order, e.g. "de-CH" gives de-CH, de, EN; a
                // two-letter code gives the code, then EN.
                var sprachenNamenList = new List<string>();
                sprachenNamenList.Add(sprache);
                if (sprache.Length > 2)
                  sprachenNamenList.Add(sprache.Substring(0, 2));
                sprachenNamenList.Add("EN");

                DirectoryInfo di = new DirectoryInfo(folder);
                string fileName = String.Empty;
                bool isFile = false;
                if (di.Exists)
                {
                    FileInfo[] confSprachenFiles = di.GetFiles();
                    int updateVersionIndex = -1;

                    foreach(var sprachenName in sprachenNamenList)
                    {
                        foreach (FileInfo dateiInfo in confSprachenFiles)
                        {
                            string[] confFileNames = dateiInfo.Name.Split('.');
                            // A file needs at least four dot-separated parts, e.g.
                            // UISprache.de.3.xaml splits into UISprache, de, 3, xaml, and the
                            // third part must parse as an integer version.
                            if (confFileNames.Length >= 4)
                            {
                                int akDateiInfoVersion = 0;
                                if (string.Equals(confFileNames[0], "UISprache", StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(confFileNames[1], sprachenName, StringComparison.OrdinalIgnoreCase) &&
                                    int.TryParse(confFileNames[2], out akDateiInfoVersion))
                                {
                                    isFile = true;
                                    // Among matches for one code the highest version wins, e.g.
                                    // files with versions 2 and 5 yield version 5.
                                    if (akDateiInfoVersion > updateVersionIndex)
                                    {
                                        updateVersionIndex = akDateiInfoVersion;
                                        fileName = dateiInfo.FullName;
                                    }
                                }
                            }
                        }
                        // Stops at the first code with any match, so a higher version under a
                        // lower-priority code is never picked.
                        if (isFile)
                            break;
                    }
                }
                if (isFile)
                {
                    _rd = new ResourceDictionary();
                    _rd.Source = new Uri(fileName, UriKind.Absolute);
                    return _rd;
                }
                return null;
            }
            catch(Exception)
            {
                return null;
            }

        }

        public static LoadSprachenResult LoadSprachen(string sprache, string applicationDirectory, string lokalerSprachenPfad)
        {
            var result = new LoadSprachenResult();
            System.Windows.ResourceDictionary resultRD = null;
            var localRD = resultRD = LoadSprachen(sprache, applicationDirectory);
            var onlineRD = LoadSprachenFromKonfig(sprache, lokalerSprachenPfad);
            if (localRD != null && onlineRD != null)
            {
                // The entry only counts when it is a DateTime; a missing or differently typed
                // entry reads as null.
                DateTime? local_ts = localRD["CREATIONDATE_UTC"] as DateTime?;
                DateTime? online_ts = onlineRD["CREATIONDATE_UTC"] as DateTime?;
                if (local_ts != null && online_ts != null)
                {
                    // Only a strictly later local timestamp keeps the local copy, so equal
                    // timestamps select the online one.
                    if (local_ts.Value > online_ts.Value)
                    {
                        resultRD = localRD;
                        result.IsOnlineUpdatedNewer = false;
                    }
                    else
                    {
                        resultRD = onlineRD;
                        result.IsOnlineUpdatedNewer = true;
                    }
                }
                else if (local_ts != null)
                {
                    resultRD = localRD;
                    result.IsOnlineUpdatedNewer = false;
                }
                else if (online_ts != null)
                {
                    resultRD = onlineRD;
                    result.IsOnlineUpdatedNewer = true;
                }
            }
            else if (localRD != null)
            {
                resultRD = localRD;
                result.IsOnlineUpdatedNewer = false;
            }
            else if (onlineRD != null)
            {
                resultRD = onlineRD;
                result.IsOnlineUpdatedNewer = true;
            }

            // Replaces whatever the two loaders stored, so the chosen copy becomes the one lookups
            // read.
            _rd = resultRD;
            result.ResourceDictionary = resultRD;
            return result;
        }

        public static ResourceDictionary LoadSprachen(string sprache, string appDirectory)
        {
            // Candidate files for "de-CH" are tried as UISprache.de-CH.xaml, UISprache.de.xaml,
            // UISprache.CH.xaml and finally UISprache.EN.xaml.
            string sprachFile = Path.Combine(appDirectory, "Sprachen", "UISprache."+sprache+".xaml");

            bool filefound = File.Exists(sprachFile);
            if(!filefound)
            {
                // Substring(0,2) needs a code of at least two characters, otherwise it throws.
                sprachFile = Path.Combine(appDirectory, "Sprachen", "UISprache." + sprache.Substring(0,2) + ".xaml");
                if (File.Exists(sprachFile))
                    filefound = true;
            }
            if(!filefound)
            {
                if (sprache.Contains("-"))
                {
                    sprache = sprache.Substring(sprache.IndexOf('-') + 1);
                    sprachFile = Path.Combine(appDirectory, "Sprachen", "UISprache." + sprache + ".xaml");
                    if (File.Exists(sprachFile))
                        filefound = true;
                }
                if (!filefound)
                {
                    sprache = "EN";
                    // The EN path is used without an existence check; the file is only read when
                    // Source is set below.
                    sprachFile = Path.Combine(appDirectory, "Sprachen", "UISprache." + sprache + ".xaml");
                }
            }
            _rd = new System.Windows.ResourceDictionary();
            _rd.Source = new Uri(sprachFile, UriKind.Absolute);
            return _rd;
        }

        /// <summary>
        /// Holt den deutschsprachigen Ressourcespeicher aus dem Programmspeicher Application.Current.Resources
        /// </summary>
        public static void SetResourceDictionaryDE()
        {
            // Uses the second merged dictionary of the running application's resources, so at
            // least two must be merged.
            _rd = System.Windows.Application.Current.Resources.MergedDictionaries[1];
        }
    }

    public class LoadSprachenResult
    {
        /// <summary>
        /// Null when neither source produced a dictionary.
        /// </summary>
        public ResourceDictionary ResourceDictionary { get; set; }

        /// <summary>
        /// Wird auf true gesetzt, wenn eine Online-Sprachdatei neuer als eine Lokalesdatei ist. FAlse bei lokaler neuer oder bei einer von Beiden
        /// </summary>
        public bool IsOnlineUpdatedNewer { get; set; }       
    }
}
