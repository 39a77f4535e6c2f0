/*
 * Starts the built program under mono as a child process with redirected standard streams, feeds
 * it commands on standard input and checks its exit code and printed output. The test launches it
 * twice with different working directories but one home folder from HMSCANNER_HOME. It checks that
 * the program starts both times and that the second run leaves no log folder in the temporary
 * folder it was started from.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace HMScanner.Tests
{
    public class LauncherTests
    {
        static Process Launch(string workingDirectory, string home)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The executable is looked up beside the test assembly and quoted, so a folder path
            // with spaces stays a single argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "HMScanner1.2.0.exe") + "\"")
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // MONO_PATH and LD_LIBRARY_PATH point at the same folder, so assemblies and native
            // libraries beside the executable are found whatever the working directory.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_PATH"] = folder;
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = folder;
            info.EnvironmentVariables["HMSCANNER_HOME"] = home;
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            return Process.Start(info);
        }

        [Fact]
        public void LauncherStartsTheProgramBesideItFromAnyFolder()
        {
            // A new folder name on each run keeps state left by an earlier run out of the test.
            string home = Path.Combine(Path.GetTempPath(), "hmscanner-launch-" + Guid.NewGuid().ToString("N"));
            using (Process launcher = Launch(AppDomain.CurrentDomain.BaseDirectory, home))
            {
                launcher.StandardInput.WriteLine("show Panel/MainPage/loginPanel");
                launcher.StandardInput.WriteLine("quit");
                // Closing standard input ends the command stream after quit.
                launcher.StandardInput.Close();
                // The program inherits the launcher's output: reading ends when both have ended.
                string output = launcher.StandardOutput.ReadToEnd();
                launcher.WaitForExit();
                Assert.Equal(0, launcher.ExitCode);
                Assert.Contains("Player started, arguments: -popupwindow", output);
                Assert.Contains("phoneNum [input", output);
            }
            // Deleting this folder first means that, if it exists afterwards, only the second run
            // can have created it.
            string elsewhereLog = Path.Combine(Path.GetTempPath(), "C:");
            if (Directory.Exists(elsewhereLog)) Directory.Delete(elsewhereLog, true);
            using (Process elsewhere = Launch(Path.GetTempPath(), home))
            {
                elsewhere.StandardInput.WriteLine("quit");
                elsewhere.StandardInput.Close();
                string output = elsewhere.StandardOutput.ReadToEnd();
                elsewhere.WaitForExit();
                Assert.Equal(0, elsewhere.ExitCode);
                Assert.Contains("Player started, arguments: -popupwindow", output);
            }
            // The program ran in the launcher's folder: its log is there, not in the other folder.
            Assert.False(Directory.Exists(elsewhereLog));
        }
    }
}
