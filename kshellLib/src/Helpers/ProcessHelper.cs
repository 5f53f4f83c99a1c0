/*
 * Starts an external program with optional arguments and, on request, a hidden window.
 * UseShellExecute keeps its default of true, so a bare name such as cleanmgr is resolved by the
 * shell.
 */
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

namespace kshellLib.Helpers
{
    public static class ProcessHelper
    {
        public static void StartProcess(string fileName, string arguments = "", bool startHidden = false)
        {
            using (Process exeProcess = new Process())
            {
                // Run the external process without waiting for it
                exeProcess.StartInfo.FileName = fileName;
                exeProcess.StartInfo.Arguments = arguments;
                if (startHidden)
                    exeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                exeProcess.Start();
            }
        }
    }
}
