/*
 * Launches check_areca.dll under dotnet and returns its exit code and trimmed standard output. The
 * controller state is written to a temporary file named by ARECA_STATE. State builds
 * pipe-separated records whose first field names the table (hw, rsf, vsf or disk), and Stubs
 * supplies the folder for path.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace check_areca.Tests
{
    // Runs the built plugin as Nagios does, against the stand-in controller of stubs/.
    static class Plugin
    {
        public static readonly string Stubs = FindStubs(AppContext.BaseDirectory);

        /// <summary>
        /// Walks up one parent at a time from the test output folder until a folder containing
        /// stubs is found.
        /// </summary>
        private static string FindStubs(string folder) =>
            Directory.Exists(Path.Combine(folder, "stubs")) ? Path.Combine(folder, "stubs") : FindStubs(Path.GetDirectoryName(folder));

        // A controller state with one RAID set, one volume and two disks.
        public static string State(int cpuTemp = 52, int controllerTemp = 41, int cpuFan = 2250, string raidState = "Normal", string volumeState = "Normal") =>
            $"hw|{cpuTemp}|{controllerTemp}|{cpuFan}|Charged\n" +
            $"rsf|1|Raid Set # 000|2|1000|0|{raidState}\n" +
            $"vsf|1|ARC-1220-VOL#000|Raid Set # 000|Raid1|500|00/00/00|{volumeState}\n" +
            "disk|1|01|1|ST3500418AS|500.1|Raid Set # 000\n" +
            "disk|2|01|2|WD5000AAKS|500.1|Raid Set # 000\n";

        // Starts check_areca with the given arguments, ARECA_STATE pointing at a file holding state.
        public static (int Code, string Output) Run(string state, params string[] args)
        {
            var stateFile = Path.GetTempFileName();
            File.WriteAllText(stateFile, state);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "check_areca.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["ARECA_STATE"] = stateFile;
            using var plugin = Process.Start(start);
            // Standard output is read to the end before waiting for exit, so a full pipe cannot
            // leave both processes waiting on each other.
            var output = plugin.StandardOutput.ReadToEnd();
            plugin.WaitForExit();
            File.Delete(stateFile);
            return (plugin.ExitCode, output.Trim());
        }
    }
}
