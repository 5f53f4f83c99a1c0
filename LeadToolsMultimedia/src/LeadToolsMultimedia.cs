/*
 * Loads a platform-specific wrapper assembly from the application folder at construction and keeps
 * its single object behind a shared interface. The x64 or x86 subfolder is chosen by the bitness
 * of the running process. If the assembly file is absent, a message box is shown and the instance
 * is left without a wrapper. Callers then use UnlockModules to unlock three modules and
 * LockModules to lock them again. Unlock failures are stored in UnlockException rather than
 * thrown.
 */
using System;
using System.Reflection;
using System.Windows;

namespace LeadToolsMultimedia
{
    public class LeadToolsMultimedia
    {
        /// <summary>
        /// libary path
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Set in the constructor before the file check, so it holds the folder even when the
        /// assembly is missing; it ends with a directory separator so a file name can be appended
        /// directly.
        /// </summary>
        private readonly string _path ="";
        /// <summary>
        /// Stays null if the assembly file is missing or the loaded type does not implement the
        /// interface; the unlock and lock calls then fail inside their try blocks.
        /// </summary>
        ILeadToolsMultimedia.ILeadToolsMultimedia _leadToolsMultimedia;
        private Exception _unlockException;

        /// <summary>
        /// In case throw Exception to get an Exception if Unlock failed
        /// </summary>
        public Exception UnlockException
        {
            get => _unlockException;
            private set => _unlockException = value;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LeadToolsMultimedia()
        {
            string result ="";

            // try open dll
            if (System.Environment.Is64BitProcess)
            {
                result = System.IO.Path.Combine(AppContext.BaseDirectory, "LeadToolsMultimediaWrapper", "x64", "LeadToolsMultimediax.dll");
                _path = System.IO.Path.Combine(AppContext.BaseDirectory, "LeadToolsMultimediaWrapper", "x64") + System.IO.Path.DirectorySeparatorChar;
            }
            else
            {
                result = System.IO.Path.Combine(AppContext.BaseDirectory, "LeadToolsMultimediaWrapper", "x86", "LeadToolsMultimediax.dll");
                _path = System.IO.Path.Combine(AppContext.BaseDirectory, "LeadToolsMultimediaWrapper", "x86") + System.IO.Path.DirectorySeparatorChar;
            }

            // When the file is missing the constructor returns early, so the wrapper field remains
            // null.
            if (!System.IO.File.Exists(result))
            {
                ShowDllNotFound(result);
                return;
            }
            var asm = Assembly.LoadFrom(result);
            // The type is looked up by its full name and created through its parameterless
            // constructor; the as-cast gives null instead of throwing when the interface is not
            // implemented.
            var myType = asm.GetType("LeadToolsMultimediax.LeadToolsMultimediax");
            object obj = null;

            // Create instance
            obj = Activator.CreateInstance(myType);
            _leadToolsMultimedia = obj as ILeadToolsMultimedia.ILeadToolsMultimedia;
        }

        // Kept out of the constructor so that the constructor runs where WPF is absent (Mono).
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowDllNotFound(string result)
        {
            MessageBox.Show("Dll not found: " + result, "Dll not found");
        }

        /// <summary>
        /// Unlock libaries
        /// </summary>
        /// <returns>false if Unlock failed, for more inforamtion you can use <see cref="UnlockException"/></returns>
        public bool UnlockModules()
        {
            bool result = false;
            try
            {
                // Cleared first so an exception from an earlier attempt is not reported after a
                // later success.
                UnlockException = null;
                _leadToolsMultimedia.UnlockModule("YOUR-UNLOCK-KEY-1", 2, "YOUR-UNLOCK-PASSWORD");
                _leadToolsMultimedia.UnlockModule("YOUR-UNLOCK-KEY-2", 2, "YOUR-UNLOCK-PASSWORD");
                _leadToolsMultimedia.UnlockModule("YOUR-UNLOCK-KEY-3", 2, "YOUR-UNLOCK-PASSWORD");
                // Reached only if all three unlock calls return without throwing; a failure in any
                // of them skips the remaining calls and leaves result false.
                result = true;
            }
            catch (Exception exception)
            {
                UnlockException = exception;
            }

            return result;
        }

        /// <summary>
        /// Lock libaries
        /// </summary>
        public void LockModules()
        {
            try
            {
                // Any exception, including one from a wrapper that was never created, is
                // swallowed, so this method never reports failure.
                _leadToolsMultimedia.LockModules(2, "YOUR-UNLOCK-PASSWORD");
            }
            catch
            {
                // ignored
            }
        }


    }
}
