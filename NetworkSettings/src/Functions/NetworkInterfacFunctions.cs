/*
 * Changes Windows network settings by running external commands: netsh through cmd.exe renames
 * adapters and sets static addresses, and PowerShell unbinds protocols. Each call starts an
 * elevated process through the runas verb. Every adapter name first passes through RemoveQuotes or
 * QuotePowerShellArgument, so that it stays a single argument.
 */
using System.Diagnostics;

namespace NetworkSettings.Functions
{
    public class NetworkInterfacFunctions
    {
        public void RenameNetworkInterface(string oldName, string newName)
        {
            // RunCommand waits for netsh to exit, so a rename is finished before the caller moves
            // on to the next adapter or reloads the list.
            RunCommand($"/c netsh interface set interface name = \"{RemoveQuotes(oldName)}\" newname = \"{RemoveQuotes(newName)}\"");
        }
        public void SetIpAdressAndSubnetAndGateway(string name, string ip, string subnetMask, string gateway)
        {
            // ip, mask and gateway are inserted without quotes, so none of them may contain
            // spaces. An empty gateway leaves nothing after the mask.
            RunCommand($"/c netsh interface ip set address \"{RemoveQuotes(name)}\" static {ip} {subnetMask} {gateway}");
        }

        public void DisableDigitalHdProtocols(string adapterName)
        {
            string alias = QuotePowerShellArgument(adapterName);

            string command1 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_tcpip6";// TCP/IPv6

            string command2 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_msclient";//Client for Microsoft Networks

            string command3 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_server";//File and Printer Sharing for Microsoft Networks

            string command4 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_pacer";//QoS Packet Scheduler

            string command5 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_implat";//Microsoft Network Adapter Multiplexor Protocol

            string command6 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_lldp";//Microsoft LLDP Protocol Driver

            string command7 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_rspndr";//Link-Layer Topology Discovery Responder

            string command8 = $"Disable-NetAdapterBinding -InterfaceAlias {alias} -ComponentID ms_lltdio";//Link-Layer Topology Discovery Mapper I/O Driver
            

            // Joining the commands with "; " runs all eight unbindings in one elevated PowerShell
            // process instead of eight.
            RunPowerShellCommand(string.Join("; ", command1, command2, command3, command4, command5, command6, command7, command8));
            
        }

        private static string RemoveQuotes(string value)
        {
            // A null name becomes empty, and every double quote is dropped, so a"b becomes ab and
            // the value cannot close the surrounding quotes early.
            return (value ?? string.Empty).Replace("\"", string.Empty);
        }

        private static string QuotePowerShellArgument(string value)
        {
            // Inside PowerShell single quotes, a quote is written by doubling it, and PowerShell
            // also treats the typographic single quotes as quotes. For example, O'Net becomes
            // 'O''Net'.
            string escaped = RemoveQuotes(value)
                .Replace("'", "''")
                .Replace("\u2018", "\u2018\u2018")
                .Replace("\u2019", "\u2019\u2019")
                .Replace("\u201A", "\u201A\u201A")
                .Replace("\u201B", "\u201B\u201B");
            return "'" + escaped + "'";
        }

        private static void RunPowerShellCommand(string arg)
        {
            var proc = new Process();
            var info = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                CreateNoWindow = true,
                UseShellExecute = true,
                Verb = "runas",
                Arguments = arg
            };
            proc.StartInfo = info;
            // This method returns without waiting for the script to finish. Dispose only releases
            // this object's handle, and PowerShell keeps running.
            proc.Start();
            proc.Dispose();
        }
        private static void RunCommand(string arg)
        {
            var proc = new Process()
            {
                StartInfo =
            {
                FileName = "cmd.exe",
                Arguments = arg,
                UseShellExecute = true,
                Verb = "runas"
            }
            };
            proc.Start();
            proc.WaitForExit();
            proc.Dispose();
        }
    }
}
