/*
 * Makes the DecoderCLR assembly loadable for the bitness of the running process. EnsureLoaded
 * first checks that the 32-bit and 64-bit builds sit beside this assembly and that no proxy build
 * does. It then hooks AppDomain.AssemblyResolve, so a failed lookup of any DecoderCLR.* name is
 * answered by loading the matching file. A static flag stops the hook from being added twice.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DecoderNET
{
    public class DllLoader
    {
        /// <summary>
        /// Set only after the hook is attached, so a call that throws at the file check leaves it
        /// false and a later call repeats the check.
        /// </summary>
        private static bool _assemblyResolveHooked;
        private const string DLL_BASE_NAME = "DecoderCLR";

        static DllLoader()
        {
            // When Decoder's static constructor calls EnsureLoaded, this constructor runs first
            // and attaches the hook, so that outer call returns at the flag check.
            EnsureLoaded();
        }

        public static void EnsureLoaded()
        {
            if (_assemblyResolveHooked)
            {
                return;
            }

            Console.WriteLine("JpgDecoder static constructor");
            var myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // CodeBase is a URI, so its path is unescaped before the directory is taken.
            var dir = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(myAssembly.CodeBase).Path));
            Console.WriteLine("path of dlls = " + dir);

            var JpgDecodeProxyDllPath = Path.Combine(dir, DLL_BASE_NAME + ".proxy.dll");
            var JpgDecodeDllPath32 = Path.Combine(dir, DLL_BASE_NAME + ".Win32.dll");
            var JpgDecodeDllPath64 = Path.Combine(dir, DLL_BASE_NAME + ".x64.dll");

            if (File.Exists(JpgDecodeProxyDllPath) || !File.Exists(JpgDecodeDllPath32) || !File.Exists(JpgDecodeDllPath64))
            {
                throw new InvalidOperationException("Found " + DLL_BASE_NAME + ".proxy.dll which must not exist. Must instead have " + DLL_BASE_NAME + ".Win32.dll and " + DLL_BASE_NAME + ".x64.dll. Check build settings/build events.");
            }

            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                Console.WriteLine("could not find assembly " + e.Name);

                if (e.Name.StartsWith(DLL_BASE_NAME + ".", StringComparison.OrdinalIgnoreCase))
                {
                    string pathToLoad;
                    // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one.
                    if (IntPtr.Size == 4)
                    {
                        Console.WriteLine("loading " + DLL_BASE_NAME + ".Win32.dll");
                        pathToLoad = Path.Combine(dir, DLL_BASE_NAME + ".Win32.dll");
                    }
                    else
                    {
                        Console.WriteLine("loading " + DLL_BASE_NAME + ".x64.dll");
                        pathToLoad = Path.Combine(dir, DLL_BASE_NAME + ".x64.dll");
                    }

                    if (File.Exists(pathToLoad))
                    {
                        Console.WriteLine("file: " + pathToLoad + " exists");
                    }
                    else
                    {
                        Console.WriteLine("file: " + pathToLoad + " does not exist");
                    }

                    return System.Reflection.Assembly.LoadFile(pathToLoad);

                }

                // Names outside DecoderCLR.* are left unresolved by this handler.
                return null;
            };
            _assemblyResolveHooked = true;
        }
    }
}
