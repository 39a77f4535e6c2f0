/*
 * Runs the app through a scripted session, then checks the printed login panel tree and that
 * quitting deletes the data directory but leaves a history file.
 */
using System.IO;
using Xunit;

namespace HMScanner.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginPageAndQuitRunsOnDestroy()
        {
            App app = new App();
            string output = app.Run("show Panel/MainPage/loginPanel", "quit");
            // Carriage returns are stripped so the multi-line expectation also matches Windows
            // line endings.
            Assert.Contains("loginPanel\n  bg\n    phoneNum [input \"\"]", output.Replace("\r", ""));
            Assert.Contains("getcodeBtn [button]", output);
            // CountManager.OnDestroy ran at quit: it deletes persistentDataPath and writes beside it.
            Assert.Contains("Destroy", output);
            Assert.False(Directory.Exists(app.DataPath));
            Assert.True(File.Exists(Path.Combine(app.Home, "_HISTORY.txt")));
        }
    }
}
