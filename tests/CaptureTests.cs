/*
 * Drives capture flows by sending mouse down, move and up commands and checks the recognitions in
 * the printed tree and the log. The static constructor makes sure an X display exists before any
 * test, starting Xvfb on :93 when DISPLAY is empty. The first test's script is an iterator that
 * runs checks between its yields: it waits on printed output, reads SecondPageManager's flag and
 * stops the shared service in the middle of the run so that the later uploads fail. Its finally
 * replaces App.Service with a new server on the same port and files, so tests that run later still
 * have one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;
using static HMScanner.Tests.RecognitionTests;

namespace HMScanner.Tests
{
    /// <summary>Captures dragged with the mouse: formula recognition from the desktop and from the
    /// page, screenshot recognition, the draw area; and inserting a formula.</summary>
    public class CaptureTests
    {
        /// <summary>
        /// Path prefixes of the formula panel and the tool list.
        /// </summary>
        const string Formula = "Panel/CapturePanel/FormulaPanel/";
        const string ToolList = "Panel/MainPage/List/ToolList/";

        /// <summary>The desktop the captures copy: an X display, Xvfb's where none is set.</summary>
        static CaptureTests()
        {
            // A DISPLAY that is already set is used as it is; otherwise Xvfb starts on :93 with a
            // 1024x768, 24-bit screen, and the one-second sleep gives it time to start before
            // DISPLAY points at it.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
            Process.Start(new ProcessStartInfo("Xvfb", ":93 -screen 0 1024x768x24") { UseShellExecute = false, RedirectStandardError = true });
            System.Threading.Thread.Sleep(1000);
            Environment.SetEnvironmentVariable("DISPLAY", ":93");
        }

        /// <summary>
        /// A drag is three commands: press at the first point, move to the second and release
        /// there; Drag(100, 100, 300, 200) marks a 200 by 100 area.
        /// </summary>
        static string[] Drag(int x1, int y1, int x2, int y2)
        {
            return new[] { "mouse down " + x1 + " " + y1, "mouse move " + x2 + " " + y2, "mouse up " + x2 + " " + y2 };
        }

        /// <summary>
        /// Each part is either one command or a sequence of them, such as Drag's array; all are
        /// given out in order as one script.
        /// </summary>
        static IEnumerable<string> Lines(params object[] parts)
        {
            foreach (object part in parts)
            {
                if (part is string) yield return (string)part;
                else foreach (string line in (IEnumerable<string>)part) yield return line;
            }
        }

        [Fact]
        public void FormulasAreRecognisedFromTheDesktopAndFromThePage()
        {
            App app = new App();
            // It starts true, so the assertion fails if the script never gets to the step that
            // reads it.
            bool secondCaptureStarted = true;
            // Code between the yields runs only when the program asks for its next line, so each
            // WaitFor blocks the program's input until the awaited output is printed.
            IEnumerable<string> Capturing()
            {
                foreach (string line in Lines("click Panel/MainPage/Top/toolBtn", "click " + ToolList + "Formula recognition",
                    "click " + ToolList + "formulabg/InnerBtn", "show Panel/CapturePanel/TutorialPanel",
                    "click Panel/CapturePanel/TutorialPanel/bg/sure", Drag(100, 100, 300, 200), "wait 2",
                    "show " + Formula + "progressPanel", "click Panel/MainPage/Top/toolBtn", "click " + ToolList + "Formula recognition",
                    "click " + ToolList + "formulabg/InnerBtn", "click Panel/MainPage/Tools/Screen", "wait 0.1")) yield return line;
                // Waiting for the echo of "wait 0.1" means the Screen click has been handled
                // before the flag is read.
                app.WaitFor("> wait 0.1\n");
                // The test expects this flag to be false after the Screen click.
                secondCaptureStarted = SecondPageManager._instance.ToFormulaRecognizeOutside;
                foreach (string line in Lines(Drag(20, 65, 590, 130), "wait 2", "show " + Formula + "result",
                    "click " + Formula + "accurateBtn", "click Panel/MainPage/Top/toolBtn", "click " + ToolList + "Formula recognition",
                    "click " + ToolList + "formulabg/InnerBtn", Drag(20, 65, 590, 130), "wait 2", "show " + Formula + "leftCount")) yield return line;
                // With the service gone the uploads fail: the formula and the page recognitions end as failed.
                app.WaitFor("> show " + Formula + "leftCount\n");
                // By now leftCount has been printed, so the first two recognitions already have
                // their answers.
                App.Service.Stop();
                foreach (string line in Lines("click Panel/MainPage/Top/toolBtn", "click " + ToolList + "Formula recognition",
                    "click " + ToolList + "formulabg/InnerBtn", Drag(20, 65, 590, 130), "wait 1", "show " + Formula + "progressPanel",
                    "show " + Formula + "accurateBtn", "click Panel/MainPage/Tools/Add", "wait 3", "show Panel/MainPage/BottomPanel", "quit")) yield return line;
            }
            // g.png goes on the dialog answer list; the script's only Add click comes after the
            // service has stopped.
            IEnumerable<string> opened = Opened(app, "13300000001", Pictures.Page(app.Home, "f.png", "x + y = 2"));
            app.DialogAnswers.Add(Pictures.Page(app.Home, "g.png", "Not uploaded"));
            string output;
            try
            {
                output = app.Run(Then(opened, Capturing()));
            }
            finally
            {
                // App.Service is static and every later test uses it, so the stopped server is
                // replaced by a new one on the same port, folder and accounts file, even if the
                // run threw.
                HMScannerServer.Server old = App.Service;
                old.Stop();
                App.Service = new HMScannerServer.Server { Port = old.Port, MiniAppFolder = old.MiniAppFolder, AccountsFile = old.AccountsFile };
                App.Service.Start();
            }
            // The tutorial panel's bg holds a 1x1 image.
            Assert.Contains("bg\n    Image [image 1x1]", output.Substring(output.IndexOf("> show Panel/CapturePanel/TutorialPanel")));
            // Splitting on the log marker gives one more piece than it has matches, so 2 here
            // means two internal formula recognitions were logged.
            Assert.Equal(2, output.Split(new[] { "内部 OCR公式识别" }, StringSplitOptions.None).Length - 1);
            // failed is the text from the last progressPanel show on, printed after the service
            // stopped; the text before it must show the panel already hidden at an earlier show.
            string failed = output.Substring(output.LastIndexOf("> show " + Formula + "progressPanel"));
            Assert.Contains(Formula + "progressPanel (not shown)", output.Substring(0, output.Length - failed.Length));
            Assert.False(secondCaptureStarted);
            string result = output.Substring(output.IndexOf("> show " + Formula + "result"));
            // The patterns accept the recognised "y = 2" with or without spaces around y, = and 2.
            Assert.Matches(@"formula ""[^""]*\+ ?y ?= ?2""", result);
            Assert.Matches(@"latex1 ""\$[^""]*\+ ?y ?= ?2\$""", result);
            // One accurate recognition was run before leftCount is shown.
            Assert.Contains("leftCount \"*精准识别剩余次数：9\"", output);
            // After the failed upload the progress panel is hidden, the accurate button stays, the
            // log shows OCRWrong and no Slider is printed.
            Assert.Contains(Formula + "progressPanel (not shown)", failed);
            Assert.Contains("accurateBtn [button]\n", failed);
            Assert.Contains("OCRWrong", failed);
            Assert.DoesNotContain("Slider", failed);
        }

        [Fact]
        public void AScreenshotBecomesANewPage()
        {
            App app = new App();
            // Minimising and dragging over the desktop takes a screenshot; the four-second wait
            // covers its recognition.
            string output = app.Run(Lines(AccountTests.SignIn(app, "13300000002"), "wait 1", "click Panel/MainPage/Tools/minimize",
                Drag(0, 0, 400, 300), "wait 4", "show " + Pages, "quit"));
            // Only the last page list is searched, and it must hold the new page Item_0.
            Assert.Contains("Item_0", output.Substring(output.LastIndexOf("> show " + Pages)));
            Assert.Contains("To_OCRIdentify", output);
            Assert.Contains("进度条关闭=====", output);
        }

        [Fact]
        public void TheDrawnAreaIsRecognisedAlone()
        {
            App app = new App();
            string draw = "Panel/MainPage/Middle/SmallPanel/";
            // A 570 by 55 area is drawn, then redrawn, then a 5 by 5 area that brings up
            // DrawWrongPanel, then a second 570 by 55 area lower on the page.
            string output = app.Run(Then(Opened(app, "13300000003", Pictures.Page(app.Home, "d.png", "Draw one", "Draw two")),
                Lines("click " + draw + "top/Draw", "show Panel/MainPage/DrawTutorial", "click Panel/MainPage/DrawTutorial/bg/sure",
                    Drag(20, 70, 590, 125), "wait 2", "show " + Text, "click " + draw + "DrawPanelMask/DrawPanelbg/redraw", "show " + Text,
                    Drag(20, 70, 25, 75), "show Panel/DrawWrongPanel", "click Panel/DrawWrongPanel/bg/sure",
                    Drag(20, 130, 590, 185), "wait 2", "show " + Text, "click " + draw + "DrawPanelMask/DrawPanelbg/close",
                    "show " + draw + "DrawPanelMask", "quit")));
            Assert.Contains("sure [button]", output.Substring(output.IndexOf("> show Panel/MainPage/DrawTutorial")));
            // For each show of the text box this keeps the first line printed after the echo, the
            // input field line, in order.
            string[] texts = output.Split(new[] { "> show " + Text + "\n" }, StringSplitOptions.None).Skip(1).Select(t => t.Substring(0, t.IndexOf("\n"))).ToArray();
            // The first area gives "Draw two", the redraw empties the field, and the lower area
            // gives "Draw one".
            Assert.Equal("InputField [input \"Draw two\"]", texts[0]);
            Assert.Equal("InputField [input \"\"]", texts[1]);
            Assert.Equal("InputField [input \"Draw one\"]", texts[2]);
            Assert.Contains("DrawWrongPanel\n  bg\n    sure [button]", output);
            Assert.Contains(draw + "DrawPanelMask (not shown)", output);
        }

        [Fact]
        public void AnInsertedFormulaGoesToTheCaret()
        {
            App app = new App();
            // The caret is set at index 2 of "a = b", just after "a ", so the LaTeX typed into the
            // formula panel is inserted before "= b".
            string output = app.Run(Then(Opened(app, "13300000004", Pictures.Page(app.Home, "i.png", "Insert")),
                "type " + Text + " a = b", "select " + Text + " 2 2", "click Panel/MainPage/Middle/RightPanel_NotChange/top/InsertFormulaBtn",
                "show " + Formula + "result", "type " + Formula + "edit/InputField \\frac{1}{2} ", "click " + Formula + "insertBtn",
                "show " + Text, "show Panel/CapturePanel/FormulaPanel", "quit"));
            // The formula panel opens with an empty formula, and inserting closes it.
            Assert.Contains("formula \"\"", output);
            Assert.Contains("InputField [input \"a \\frac{1}{2}= b\"]", output);
            Assert.Contains("Panel/CapturePanel/FormulaPanel (not shown)", output);
        }
    }
}
