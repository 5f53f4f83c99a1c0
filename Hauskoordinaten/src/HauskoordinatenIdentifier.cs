/*
 * Works out which known release of the three house-coordinate data files sits in a directory by
 * comparing the files' byte lengths with a fixed table. IdentifyVersionFromDir returns null when
 * the directory or any of the three files is missing. It returns the matching table entry when all
 * three lengths match, and otherwise a fallback entry with zero lengths.
 * GetHausKoordinatenFilesFromDir uses the same presence check and yields the three files in a
 * fixed order, or nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Hauskoordinaten
{
    public class HauskoordinatenIdentifier
    {
        public const string HK_HKPGO_FILENAME = "HauskoordinatenPGO.bin";
        public const string HK_PGOSH_FILENAME = "HauskoordinatenPGOSH.bin";
        public const string HK_UTM_FILENAME = "HauskoordinatenUTM.bin";

        /// <summary>
        /// Each entry gives the expected sizes of the PGO, PGOSH and UTM files in that order,
        /// matching the HKVersion constructor parameters.
        /// </summary>
        private readonly List<HKVersion> _hkVersions = new List<HKVersion>()
        {
            new HKVersion(625752, 249911496, 166607664, new DateTime(2017, 9, 25)),
            new HKVersion(646928, 259677612, 173118408, new DateTime(2018, 2, 8)),
            new HKVersion(646384, 261309564, 174206376, new DateTime(2018, 8, 20))
        };

        public HKVersion IdentifyVersionFromDir(string dir)
        {
            if (dir == null) throw new ArgumentNullException(nameof(dir));
            HKVersion version = null;

            DirectoryInfo di = new DirectoryInfo(dir);
            if (di.Exists)
            {
                FileInfo hk_HKPGO_FileInfo = new FileInfo(Path.Combine(di.FullName, HK_HKPGO_FILENAME));
                FileInfo hk_PGOSH_FileInfo = new FileInfo(Path.Combine(di.FullName, HK_PGOSH_FILENAME));
                FileInfo hk_UTM_FileInfo = new FileInfo(Path.Combine(di.FullName, HK_UTM_FILENAME));

                if (hk_HKPGO_FileInfo.Exists && hk_PGOSH_FileInfo.Exists && hk_UTM_FileInfo.Exists)
                {
                    // An entry is taken only when all three sizes match exactly; a partial match
                    // counts as no match.
                    version = _hkVersions.FirstOrDefault(f =>
                       f.HkPgoLength == hk_HKPGO_FileInfo.Length &&
                       f.HkPgoshLength == hk_PGOSH_FileInfo.Length &&
                       f.HkUtmLength == hk_UTM_FileInfo.Length);

                    if (version == null)
                    {
                        // Files are present but their sizes are unknown: an entry with all lengths
                        // 0 is returned instead of null, so callers can tell this case apart from
                        // missing files.
                        version = new HKVersion(0, 0, 0, new DateTime(2099, 1, 1));
                    }
                }
            }

            return version;
        }

        /// <summary>
        /// Runs lazily as an iterator, so the null check and the directory probing happen only when
        /// enumeration starts, not at the call.
        /// </summary>
        public IEnumerable<FileInfo> GetHausKoordinatenFilesFromDir(string dir)
        {
            if (dir == null) throw new ArgumentNullException(nameof(dir));
            DirectoryInfo di = new DirectoryInfo(dir);
            if (di.Exists)
            {
                FileInfo hk_HKPGO_Fileinfo = new FileInfo(Path.Combine(di.FullName, HK_HKPGO_FILENAME));
                FileInfo hk_PGOSH_Fileinfo = new FileInfo(Path.Combine(di.FullName, HK_PGOSH_FILENAME));
                FileInfo hk_UTM_Fileinfo = new FileInfo(Path.Combine(di.FullName, HK_UTM_FILENAME));

                if (hk_HKPGO_Fileinfo.Exists && hk_PGOSH_Fileinfo.Exists && hk_UTM_Fileinfo.Exists)
                {
                    yield return hk_HKPGO_Fileinfo;
                    yield return hk_PGOSH_Fileinfo;
                    yield return hk_UTM_Fileinfo;
                }
            }
        }
    }

    /// <summary>
    /// Expected file sizes plus an associated date; the setters are private, so an instance cannot
    /// change after construction.
    /// </summary>
    public class HKVersion
    {
        public HKVersion(long hkPgoLength, long hkPgoshLength, long hkUtmLength, DateTime date)
        {
            HkPgoLength = hkPgoLength;
            HkPgoshLength = hkPgoshLength;
            HkUtmLength = hkUtmLength;
            Date = date;
        }

        public long HkPgoLength { get; private set; }
        public long HkPgoshLength { get; private set; }
        public long HkUtmLength { get; private set; }
        public DateTime Date { get; private set; }
    }
}
