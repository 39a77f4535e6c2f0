using System.IO;
using Xunit;

namespace HMScanner.Tests
{
    /// <summary>Windows' dialogs through the stand-in in stubs/win32.</summary>
    public class DialogTests
    {
        const string Pages = "Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content";

        [Fact]
        public void AddOpensTheAnsweredImageAsAPage()
        {
            App app = new App();
            string image = Pictures.Page(app.Home, "page.png", "Hello");
            app.DialogAnswers.Add(image);
            string output = app.Run("click Panel/MainPage/Tools/Add", "wait 1", "show " + Pages, "quit");
            Assert.Contains("进度条出现", output);
            Assert.Contains("  Item_0\n", output.Replace("\r", ""));
        }

        [Fact]
        public void AnEmptyAnswerCancels()
        {
            App app = new App();
            app.DialogAnswers.Add("");
            string output = app.Run("click Panel/MainPage/Tools/Add", "wait 0.5", "show " + Pages, "quit");
            Assert.Contains("取消选择", output);
            Assert.DoesNotContain("Item_0", output);
        }

        [Fact]
        public void TheLoginPanelsCloseButtonQuits()
        {
            App app = new App();
            string output = app.Run("click Panel/MainPage/loginPanel/bg/closeBtn", "show Panel", "quit");
            Assert.Contains("Player quit", output);
            Assert.DoesNotContain("> show Panel", output);
        }
    }
}
