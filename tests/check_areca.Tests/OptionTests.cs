/*
 * Checks the options that end before any health check: version, usage and help, a path with no
 * cli.exe, a timeout that is not a number, and path given either as the folder or as cli.exe
 * itself.
 */
using System.IO;
using Xunit;

namespace check_areca.Tests
{
    public class OptionTests
    {
        [Theory]
        [InlineData("version", "check_areca - Revision: 1.10")]
        [InlineData("usage", "check_areca path=<Path to cli.exe>")]
        [InlineData("help", "timeout  - Seconds before the plugin times out (default = 15)")]
        public void InformationOptionsPrintTheirTextAndExitUnknown(string option, string text)
        {
            // No path is given, yet each information option must print its text and exit 3, the
            // UNKNOWN code.
            var (code, output) = Plugin.Run(Plugin.State(), option);

            Assert.Equal(3, code);
            Assert.Contains(text, output);
        }

        [Fact]
        public void PathWithoutCliExeIsUnknown()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;

            var (code, output) = Plugin.Run(Plugin.State(), "path=" + folder);

            Assert.Equal(3, code);
            Assert.Equal("UNKNOWN: File not found (" + Path.Combine(folder, "cli.exe") + ")", output);
        }

        [Fact]
        public void BadTimeoutIsAnInternalError()
        {
            var (code, output) = Plugin.Run(Plugin.State(), "path=" + Plugin.Stubs, "timeout=abc");

            Assert.Equal(3, code);
            Assert.StartsWith("UNKNOWN: Internal Plugin Error. ", output);
        }

        [Fact]
        public void PathNamesTheFolderOrCliExeItself()
        {
            var folder = Plugin.Run(Plugin.State(), "path=" + Plugin.Stubs);
            var file = Plugin.Run(Plugin.State(), "path=" + Path.Combine(Plugin.Stubs, "cli.exe"));

            // The tuple comparison checks in one step that the file form exits 0 and prints
            // exactly what the folder form printed.
            Assert.Equal((0, folder.Output), file);
            Assert.StartsWith("RAID OK: Controller #1: ", folder.Output);
        }
    }
}
