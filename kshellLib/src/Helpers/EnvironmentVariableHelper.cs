/*
 * Reads well-known Windows environment variables and caches them in static fields. Each property
 * uses the null-coalescing pattern: the first read stores the value and later reads return it, so
 * later changes to the process environment are not seen. An unset variable yields null, which is
 * not cached, so it is looked up again on each access. The program-files choice relies on whether
 * PROGRAMFILES(X86) exists.
 */
using System;

namespace kshellLib.Helpers
{
    internal class EnvironmentVariableHelper
    {
        #region Windows Environment Variables

        const string WINDIR = @"WINDIR";
        const string COMSPEC = @"COMSPEC";
        const string PROGRAM_FILES_X86 = @"PROGRAMFILES(X86)";
        const string PROGRAM_FILES = @"PROGRAMFILES";
        const string SYSTEMDRIVE = @"SYSTEMDRIVE";
        const string PROGRAMDATA = @"PROGRAMDATA";

        #endregion Windows Environment Variables

        #region Attributes

        private static string _winDir, _comSpec, _programFilesX86, _programFiles, _systemDrive, _programData;

        public static String ProgramData
        {
            get { return _programData ?? (_programData = Environment.GetEnvironmentVariable(PROGRAMDATA)); }
        }
        public static string WinDir
        {
            get { return _winDir ?? (_winDir = Environment.GetEnvironmentVariable(WINDIR)); }
        }

        public static string ComSpec
        {
            get { return _comSpec ?? (_comSpec = Environment.GetEnvironmentVariable(COMSPEC)); }
        }

        public static string ProgramFilesX86
        {
            get { return _programFilesX86 ?? (_programFilesX86 = Environment.GetEnvironmentVariable(PROGRAM_FILES_X86)); }
        }

        public static string ProgramFiles
        {
            get { return _programFiles ?? (_programFiles = Environment.GetEnvironmentVariable(PROGRAM_FILES)); }
        }

        /// <summary>
        /// True if this operating system is 64-bit, False for 32-bit
        /// </summary>
        public static bool IsWindows64Bit
        {
            get
            {
                // This reads the variable directly rather than through the cached property. The
                // variable is defined only on 64-bit Windows, so a missing or empty value means
                // 32-bit.
                var prog_files = Environment.GetEnvironmentVariable(EnvironmentVariableHelper.PROGRAM_FILES_X86);
                if (string.IsNullOrEmpty(prog_files))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Returns the standard 'program files' path for Renveno applications.
        /// </summary>
        public static string StandardProgramFilesPathForRenvenoApplications
        {
            get
            {
                if (!IsWindows64Bit)
                    return ProgramFiles;
                return ProgramFilesX86;
            }
        }

        public static String SystemDrive
        {
            // A backslash is appended, so C: becomes C:\. If the variable is unset, the cached
            // result is just a single backslash.
            get { return _systemDrive ?? (_systemDrive = Environment.GetEnvironmentVariable(SYSTEMDRIVE) + @"\"); }
        }

        #endregion Attributes
    }
}
