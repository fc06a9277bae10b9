/*
 * Integration tests that build a fake driver store and drivers folder in a temporary directory,
 * then run the program through stubs/windows with a chosen processor architecture and Windows
 * version. Make lays out the files, Run starts the process and splits its standard output into
 * lines, and each test then checks the printed dpinst calls and which files remain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace RemoveQuabevelDrivers.Tests
{
    // Each test lays out its own folder as System32 and starts the program there with stubs/windows.
    public class ProgramTests : IDisposable
    {
        const string Store = @"DriverStore\FileRepository";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory and never
        /// sees another test's files.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        void Make(params string[] files)
        {
            foreach (string file in files)
            {
                // Parent folders are created first so that nested paths can be written; empty
                // files are enough because the tests only check names and presence.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
                File.WriteAllText(Path.Combine(dir, file), "");
            }
        }

        bool Exists(string path)
        {
            return Path.Exists(Path.Combine(dir, path));
        }

        string[] Run(string architecture, string version)
        {
            // Climbs four levels from the test binaries' folder to reach the folder that holds
            // stubs.
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(root, "stubs", "windows"), new[] { dir });
            start.Environment["PROCESSOR_ARCHITECTURE"] = architecture;
            start.Environment["WINDOWS_VERSION"] = version;
            start.RedirectStandardOutput = true;
            Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A nonzero exit fails the test before any output is checked, even in tests that
            // ignore the output.
            Assert.Equal(0, process.ExitCode);
            // Empty entries are dropped so that the trailing newline adds no blank line.
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void UninstallsEachMatchingPackage()
        {
            string[] infs = { Store + "/lwcam.inf_1/lwcam.inf", Store + "/LMCAM.inf_2/lmcam.inf", Store + "/ltcam.inf_3/ltcam.inf", Store + "/lucam.inf_4/lucam.inf" };
            Make(infs.Append(Store + "/other.inf_5/other.inf").ToArray());

            string[] output = Run("AMD64", "10.0");

            // Both sides are sorted, so the packages may be uninstalled in any order, and the
            // mixed-case LMCAM folder must still match.
            Assert.Equal(infs.Select(inf => "dpinst64.exe /u \"" + inf + "\" /s /d").OrderBy(line => line), output.OrderBy(line => line));
            Assert.All(infs, inf => Assert.False(Exists(Path.GetDirectoryName(inf))));
            // other.inf matches no listed name, so it must get no call and stay in place.
            Assert.True(Exists(Store + "/other.inf_5"));
        }

        [Fact]
        public void RunsThe32BitToolOnX86()
        {
            Make(Store + "/lucam.inf_1/lucam.inf");

            // x86 selects dpinst32.exe, while AMD64 in the other tests selects dpinst64.exe.
            Assert.Equal(new[] { "dpinst32.exe /u \"" + Store + "/lucam.inf_1/lucam.inf\" /s /d" }, Run("x86", "10.0"));
        }

        // Each listed file is absent in one case, so a name dropped from the list fails one case.
        [Theory]
        [InlineData("6.1", "lwcam180.sys")]
        [InlineData("10.0", "ltcamusb.sys")]
        public void DeletesTheListedSysFiles(string version, string absent)
        {
            string[] listed = { "lwcam180.sys", "lwldr180.sys", "lwcam1c8.sys", "lwldr1c8.sys", "lmcam2c8.sys", "lmldr2c8.sys", "ltcamusb.sys" };
            // The driver store exists but holds no packages, so this run prints no dpinst calls.
            Directory.CreateDirectory(Path.Combine(dir, Store));
            Make(listed.Where(file => file != absent).Append("other.sys").Select(file => "drivers/" + file).ToArray());

            Run("AMD64", version);

            // other.sys is not on the list, so it must be the only file left.
            Assert.Equal(new[] { "other.sys" }, Directory.GetFiles(Path.Combine(dir, "drivers")).Select(Path.GetFileName));
        }

        [Fact]
        public void SearchesDrvstoreAndLeavesDriversOnXp()
        {
            Make("DRVSTORE/lucam.inf_1/lucam.inf", Store + "/lucam.inf_2/lucam.inf", "drivers/lwcam180.sys");

            // With version 5.1, only DRVSTORE is searched; the package under Store and
            // lwcam180.sys are left untouched.
            Assert.Equal(new[] { "dpinst64.exe /u \"DRVSTORE/lucam.inf_1/lucam.inf\" /s /d" }, Run("AMD64", "5.1"));
            Assert.False(Exists("DRVSTORE/lucam.inf_1"));
            Assert.True(Exists(Store + "/lucam.inf_2") && Exists("drivers/lwcam180.sys"));
        }
    }
}
