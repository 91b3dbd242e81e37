/*
 * Runs the built plugin end to end through Plugin.Run and checks its exit code and status line. It
 * covers a healthy controller, each threshold rule, the args and debug options, and a tool that
 * never answers. Every case but the last points path at the stubs folder and changes only the
 * state values it tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace check_areca.Tests
{
    public class CheckTests
    {
        [Fact]
        public void HealthyControllerIsOk()
        {
            // With the default state every value is within its limits, so the full report is
            // expected: the controller, then the RAID set, the volume and each disk, joined by "
            // +++ ".
            var (code, output) = Plugin.Run(Plugin.State(), "path=" + Plugin.Stubs);

            Assert.Equal(0, code);
            Assert.Equal("RAID OK: Controller #1: CPU Temperature: 52C - Controller Temp: 41C - CPU Fan: 2250RPM - Battery Status: Charged"
                + " +++ RAID #1: Name: Raid Set # 000 - Disks: 2 - Capacity: 1000.0GB - State: Normal"
                + " +++ Volume #1: Name: ARC-1220-VOL#000 - RaidName: Raid Set # 000 - Level: Raid1 - Capacity: 500.0GB - Channel: 00/00/00 - State: Normal"
                + " +++ Phy. Disk: #1: Enc: 01 - Slot: Slot#1 - ModelName: ST3500418AS - Capacity: 500.1GB - Usage: Raid Set # 000"
                + " +++ Phy. Disk: #2: Enc: 01 - Slot: Slot#2 - ModelName: WD5000AAKS - Capacity: 500.1GB - Usage: Raid Set # 000", output);
        }

        /// <summary>
        /// Each row moves one default value past a limit. CPU temperature 86 gives exit 1 with
        /// WARNING and 91 gives exit 2 with CRITICAL, and a fan at 1699 warns while 1599 is
        /// critical. The last row mixes a critical fan with a warm CPU: the code is the worse one,
        /// and the critical message comes first.
        /// </summary>
        [Theory]
        [InlineData(86, 41, 2250, "Normal", "Normal", 1, "RAID WARNING: CPU TEMP IS WARNING! +++ Controller #1: ")]
        [InlineData(91, 41, 2250, "Normal", "Normal", 2, "RAID CRITICAL: CPU TEMP IS CRITICAL! +++ Controller #1: ")]
        [InlineData(52, 66, 2250, "Normal", "Normal", 1, "RAID WARNING: CONTROLLER TEMP IS WARNING! +++ Controller #1: ")]
        [InlineData(52, 71, 2250, "Normal", "Normal", 2, "RAID CRITICAL: CONTROLLER TEMP IS CRITICAL! +++ Controller #1: ")]
        [InlineData(52, 41, 1699, "Normal", "Normal", 1, "RAID WARNING: CPU FAN IS WARNING! +++ Controller #1: ")]
        [InlineData(52, 41, 1599, "Normal", "Normal", 2, "RAID CRITICAL: CPU FAN IS CRITICAL! +++ Controller #1: ")]
        [InlineData(52, 41, 2250, "Degraded", "Normal", 2, "RAID CRITICAL: RAID SET 1 IS CRITICAL! +++ Controller #1: ")]
        [InlineData(52, 41, 2250, "Normal", "Failed", 2, "RAID CRITICAL: VOLUME 1 IS CRITICAL! +++ Controller #1: ")]
        [InlineData(86, 41, 1599, "Normal", "Normal", 2, "RAID CRITICAL: CPU FAN IS CRITICAL! +++ CPU TEMP IS WARNING! +++ Controller #1: ")]
        public void RulesSetTheStatus(int cpuTemp, int controllerTemp, int cpuFan, string raidState, string volumeState, int expectedCode, string expectedStart)
        {
            var (code, output) = Plugin.Run(Plugin.State(cpuTemp, controllerTemp, cpuFan, raidState, volumeState), "path=" + Plugin.Stubs);

            Assert.Equal(expectedCode, code);
            Assert.StartsWith(expectedStart, output);
        }

        [Fact]
        public void ArgsAsksOnlyForTheNamedTable()
        {
            // Only hw info is requested, so the output stops after the controller part, with no
            // RAID, volume or disk parts.
            var (code, output) = Plugin.Run(Plugin.State(), "path=" + Plugin.Stubs, "args=hw info");

            Assert.Equal(0, code);
            Assert.Equal("RAID OK: Controller #1: CPU Temperature: 52C - Controller Temp: 41C - CPU Fan: 2250RPM - Battery Status: Charged", output);
        }

        [Fact]
        public void DebugPrintsSettingsAndRawTables()
        {
            var (code, output) = Plugin.Run(Plugin.State(), "path=" + Plugin.Stubs, "debug");

            Assert.Equal(0, code);
            // With debug, the settings come first, showing the default args list and a 15 second
            // timeout. The raw tables follow, and the normal status line starts on a line of its
            // own.
            Assert.StartsWith("Path: " + Plugin.Stubs + "\nArgs: vsf info, rsf info, disk info, hw info\nTimeout: 15\n", output);
            Assert.Contains("1  Raid Set # 000                   2  1000.0GB     0.0GB Normal", output);
            Assert.Contains("\nThe Hardware Monitor Information", output);
            Assert.Contains("\nRAID OK: Controller #1: ", output);
        }

        [Fact]
        [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
        public void TimeoutEndsAToolThatDoesNotAnswer()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var cli = Path.Combine(folder, "cli.exe");
            // The script closes its standard error and sleeps 20 seconds, far past the 1 second
            // timeout. Setting its Unix file mode is not supported on Windows.
            File.WriteAllText(cli, "#!/bin/sh\nexec 2>&-\nsleep 20\n");
            File.SetUnixFileMode(cli, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            var watch = Stopwatch.StartNew();

            var (code, output) = Plugin.Run(Plugin.State(), "path=" + folder, "timeout=1");

            Assert.Equal(3, code);
            Assert.Equal("UNKNOWN: Plugin terminated. Timeout achieve (1 sec)", output);
            // The 10 second bound shows the plugin ended the tool rather than waiting the full 20
            // seconds.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        }
    }
}
