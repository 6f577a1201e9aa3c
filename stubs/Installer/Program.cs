// Stands in for the device's .cab installer (wceload) and control panel (\windows\ctlpnl.exe):
// the market server stand-in sends this program as every .cab, and a copy of it is /windows/ctlpnl.exe.
// It only logs "<verb>\t<program path>\t<arguments>" to $DALLEVIA_INSTALL_LOG (or /tmp/dallevia-installer.log).
using System;
using System.IO;
using System.Reflection;

namespace Installer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string program = Assembly.GetEntryAssembly().Location;
            string here = Environment.CurrentDirectory.TrimEnd('/') + "/";
            // Mono runs "\windows\ctlpnl.exe" as it is given and puts the current directory before it.
            if (program.IndexOf('\\') >= 0 && program.StartsWith(here))
                program = Path.GetFullPath(program.Substring(here.Length).Replace('\\', '/'));
            string verb = string.Equals(Path.GetFileName(program), "ctlpnl.exe", StringComparison.OrdinalIgnoreCase) ? "remove" : "install";
            string log = Environment.GetEnvironmentVariable("DALLEVIA_INSTALL_LOG");
            if (string.IsNullOrEmpty(log))
                log = "/tmp/dallevia-installer.log";

            File.AppendAllText(log, verb + "\t" + program + "\t" + string.Join(" ", args) + "\n");
            return 0;
        }
    }
}
