/*
 * Works out where the XML text storage file lives, seeds it from an install copy and saves or
 * loads a StorageManager with XmlSerializer. Each path call creates the folders it needs under the
 * chosen root. Calling InitStandardStorage before Load(StoragePath()) lets a first run read the
 * copied install file. Save always writes to StoragePath(), while Load reads whatever path it is
 * given.
 */
using CompactPlusTextstorageEditorLibrary;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Serialization;

namespace CompactPlusTextstorageEditorDataProvider
{
    /// <summary>
    /// Contract for persisting a StorageManager, so callers need not know the file format or folder
    /// layout.
    /// </summary>
    public interface IDataProvider
    {
        void Save(StorageManager storages);
        StorageManager Load(string pfad);
        void InitStandardStorage();

        string StoragePath();
    }

    public class DataProviderXML : IDataProvider
    {
        #region GetRenvenoPfadCommon
        private string _schadenskatalogEditor = "Schadenskatalog Editor";
        private string _storageFolder = "Storage";
        private string _storageFileName = "TextStorage.cpp.xml";
        /// <summary>
        /// Root folder under which every storage path is built; the second constructor lets a
        /// caller choose another root.
        /// </summary>
        private readonly string _commonApplicationDataFolder;

        public DataProviderXML() : this(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) { }

        /// <param name="commonApplicationDataFolder">Folder that holds "Renveno GmbH" (default: CommonApplicationData).</param>
        public DataProviderXML(string commonApplicationDataFolder)
        {
            _commonApplicationDataFolder = commonApplicationDataFolder;
        }

        /// <summary>
        /// Returns a fixed subfolder of the root and creates it if absent. The catch rethrows
        /// unchanged, so folder-creation errors still reach the caller.
        /// </summary>
        private string GetRenvenoPfadCommon()
        {
            string path = Path.Combine(_commonApplicationDataFolder, "Renveno GmbH");
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch
            {
                throw;
            }
            return path;
        }

        private string GetStoragePath()
        {
            // Yields root, fixed subfolder, editor folder, then "Storage".
            string path = Path.Combine(Path.Combine(GetRenvenoPfadCommon(), _schadenskatalogEditor), _storageFolder);
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch 
            {
                throw;
            }

            return path;
        }

        public string StoragePath()
        {
            string p = GetStoragePath();
            if (!Directory.Exists(p))
            {
                Directory.CreateDirectory(p);
            }
            // Full path of the user storage file; calling this creates its folders as a side
            // effect.
            return Path.Combine(p, _storageFileName);
        }

        public string StoragePathInstall()
        {
            // Install copy sits in a "Storage" folder beside the executing assembly.
            string p = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _storageFolder);
            if (!Directory.Exists(p))
            {
                Directory.CreateDirectory(p);
            }
            return Path.Combine(p, _storageFileName);
        }

        public void InitStandardStorage()
        {
            string filepath = StoragePath();
            // Seeds only when no user file exists, so an existing file is never overwritten. Copy
            // errors are swallowed, leaving no file, and Load then returns null.
            if (!File.Exists(filepath))
            {
                string fpinstall = StoragePathInstall();
                if (File.Exists(fpinstall))
                {
                    try
                    {
                        File.Copy(fpinstall, filepath);
                    }
                    catch(Exception)
                    { }
                }
            }
        }

        #endregion

        public void Save(StorageManager storages)
        {
            var serializer = new XmlSerializer(typeof(StorageManager));

            // FileMode.Create truncates any existing file before writing.
            using (var fs = new FileStream(StoragePath(), FileMode.Create))
            {
                serializer.Serialize(fs, storages);
            }
        }

        public StorageManager Load(string path)
        {
            StorageManager st = null;
            var serializer = new XmlSerializer(typeof(StorageManager));

            // A missing file yields null rather than an exception; deserialization errors still
            // propagate.
            if (File.Exists(path))
            {
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    st = (StorageManager)serializer.Deserialize(fs);
                }
            }
            return st;
        }
    }
}
