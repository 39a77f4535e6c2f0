/*
 * Exercises the file dialog through App.DialogAnswers, which App.Run writes to the dialog file
 * before each run: an image path opens one page, a folder followed by |-separated names picks
 * several files, and an empty answer cancels. Two PDFs chosen together are refused and add no
 * page. The last test clicks the login panel's close button and checks that no later command is
 * echoed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace HMScanner.Tests
{
    /// <summary>Windows' dialogs through the stand-in in stubs/win32.</summary>
    public class DialogTests
    {
        /// <summary>
        /// The page list; each opened page shows up in it as Item_n.
        /// </summary>
        const string Pages = "Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content";

        [Fact]
        public void AddOpensTheAnsweredImagesAsPages()
        {
            App app = new App();
            string image = Pictures.Page(app.Home, "page.png", "Hello");
            app.DialogAnswers.Add(image);
            string output = app.Run("click Panel/MainPage/Tools/Add", "wait 1", "show " + Pages, "quit");
            Assert.Contains("进度条出现", output);
            Assert.Contains("  Item_0\n", output.Replace("\r", ""));

            // Several files in one answer: the folder, then each name; two PDFs are refused whole.
            Pictures.Page(app.Home, "second.png", "Second page");
            Pictures.Page(app.Home, "third.png", "Third page");
            Pictures.Pdf(app.Home, "one.pdf", "One");
            Pictures.Pdf(app.Home, "two.pdf", "Two");
            string text = "show " + RecognitionTests.Text;
            // Opened gets the answer with two images; the later Add click in the script gets the
            // two PDFs queued just after.
            IEnumerable<string> script = RecognitionTests.Then(RecognitionTests.Opened(app, "13300000001", app.Home + "|second.png|third.png"), text,
                "click " + Pages + "/Item_1/Toggle", text, "click Panel/MainPage/Tools/Add", "show Panel/SuccessToast", "wait 0.5", "show " + Pages, "quit");
            app.DialogAnswers.Add(app.Home + "|one.pdf|two.pdf");
            // texts[1] follows the first text show, with page one; texts[2] follows the second,
            // after the Item_1 toggle and the refused Add.
            string[] texts = app.Run(script).Split(new[] { "> " + text }, StringSplitOptions.None);
            Assert.Contains("Second page", texts[1]);
            Assert.Contains("Third page", texts[2]);
            Assert.Contains("只能导入1个pdf文件", texts[2]);
            // The refused pair of PDFs adds no third page.
            Assert.DoesNotContain("Item_2", texts[2]);
        }

        [Fact]
        public void AnEmptyAnswerCancels()
        {
            App app = new App();
            app.DialogAnswers.Add("");
            string output = app.Run("click Panel/MainPage/Tools/Add", "wait 0.5", "show " + Pages, "quit");
            // The cancel is logged and no page is added.
            Assert.Contains("取消选择", output);
            Assert.DoesNotContain("Item_0", output);
        }

        [Fact]
        public void TheLoginPanelsCloseButtonQuits()
        {
            App app = new App();
            string output = app.Run("click Panel/MainPage/loginPanel/bg/closeBtn", "show Panel", "quit");
            Assert.Contains("Player quit", output);
            // No echo of the later show means the program stopped reading commands once it quit.
            Assert.DoesNotContain("> show Panel", output);
        }
    }
}
