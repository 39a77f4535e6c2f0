/*
 * Holds script helpers shared by the tests, and tests for opening, recognising, pausing and
 * reviewing pages. Opened queues file paths as dialog answers, signs in through AccountTests and
 * clicks Add once per file, then blocks until a log line appears; Then joins command sequences
 * lazily, so such waits run in order between commands. Tests read the printed output: each command
 * is echoed after "> ", so splitting on an echo isolates what each show printed, and counting
 * To_OCRIdentify counts recognition requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace HMScanner.Tests
{
    /// <summary>Opening images and PDFs as pages and recognising them through the service stand-in.</summary>
    public class RecognitionTests
    {
        /// <summary>
        /// Element paths for the page list and the text field, also used by the export tests
        /// through using static; page rows are Item_N under Pages, counted from 0.
        /// </summary>
        public const string Pages = "Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content";
        public const string Text = "Panel/MainPage/Middle/RightPanel/Scroll View/Viewport/Content/InputField";

        /// <summary>A signed-in user opens the files, one Add each, and waits for every page to be recognised.</summary>
        public static IEnumerable<string> Opened(App app, string phone, params string[] files)
        {
            // Answers are queued as soon as Opened is called, not when its commands run; the
            // sequence it returns is lazy.
            app.DialogAnswers.AddRange(files);
            return Then(AccountTests.SignIn(app, phone), Adds(app, files.Length));
        }

        static IEnumerable<string> Adds(App app, int count)
        {
            for (int i = 0; i < count; i++)
            {
                yield return "click Panel/MainPage/Tools/Add";
                yield return "wait 0.5";
            }
            // Runs only after the last wait has been handed out, so it blocks for up to 120
            // seconds before the runner gets whatever command follows the Adds.
            app.WaitFor("进度条关闭=====", 120);
        }

        public static IEnumerable<string> Then(IEnumerable<string> first, params string[] commands)
        {
            // The cast selects the IEnumerable overload; passing the array unchanged would pick
            // this params overload again and recurse without end.
            return Then(first, (IEnumerable<string>)commands);
        }

        public static IEnumerable<string> Then(IEnumerable<string> first, IEnumerable<string> commands)
        {
            foreach (string line in first) yield return line;
            foreach (string line in commands) yield return line;
        }

        [Fact]
        public void OpenedImagesAndPdfPagesAreRecognised()
        {
            App app = new App();
            string[] files =
            {
                Pictures.Page(app.Home, "alpha.png", "Hello scanner"),
                Pictures.Page(app.Home, "beta.png", "Second page"),
                Pictures.Pdf(app.Home, "report.pdf", "Report one", "Report two"),
            };
            bool saved = false;
            IEnumerable<string> Check()
            {
                // Evaluated when Check's first command is requested, after Opened's wait; Item3 is
                // the fourth page, the PDF's second.
                saved = File.Exists(Path.Combine(app.DataPath, "Item3.png")) && File.Exists(Path.Combine(app.DataPath, "Item3", "Item3.json"))
                    && File.Exists(Path.Combine(app.DataPath, "PutOut", "Item3.txt"));
                yield return "show " + Pages;
                // Four pages: the two images and the two pages of the PDF.
                for (int i = 0; i < 4; i++)
                {
                    yield return "click " + Pages + "/Item_" + i + "/Toggle";
                    yield return "show " + Text;
                }
                yield return "show Panel/MainPage/BottomPanel/fileName";
                yield return "quit";
            }
            string output = app.Run(Then(Opened(app, "13600000001", files), Check()));
            Assert.True(saved);
            Assert.Matches(@"Item_0\n\s+Toggle \[toggle on\]", output);
            Assert.Contains("Label \"alpha.png\"", output);
            // The long name is shortened in the page label, while the bottom bar shows it in full
            // with the _1 suffix.
            Assert.Contains("Label \"repo...pdf_1\"", output);
            Assert.Contains("一共 4 页", output);
            // texts[1] to texts[4] hold what each show of the text field printed, in page order.
            string[] texts = output.Split(new[] { "> show " + Text }, StringSplitOptions.None);
            Assert.Contains("Hello scanner", texts[1]);
            Assert.Contains("Second page", texts[2]);
            Assert.Contains("Report one", texts[3]);
            Assert.Contains("Report two", texts[4]);
            Assert.Contains("fileName \"report.pdf_1     一共 4 页\"", output);

            // A second PDF added while the first one's pages are still made waits for them.
            app.DialogAnswers.Add(Pictures.Pdf(app.Home, "one.pdf", "One a", "One b", "One c"));
            app.DialogAnswers.Add(Pictures.Pdf(app.Home, "two.pdf", "Two a", "Two b"));
            output = app.Run("wait 0.5", "click Panel/MainPage/Tools/Add", "click Panel/MainPage/Tools/Add", "wait 4", "show " + Pages, "quit");
            // Matching every quoted label in the second run's output checks that the two-page
            // PDF's pages follow all three of the first, none interleaved.
            Assert.Equal(new[] { "one.pdf_0", "one.pdf_1", "one.pdf_2", "two.pdf_0", "two.pdf_1" },
                Regex.Matches(output, @"Label ""([^""]+)""").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void PauseStopsSubmittingAndContinueGoesOn()
        {
            App app = new App();
            app.DialogAnswers.Add(Pictures.Page(app.Home, "one.png", "First"));
            app.DialogAnswers.Add(Pictures.Page(app.Home, "two.png", "Second"));
            foreach (string name in new[] { "three.png", "four.png", "five.png", "six.png" }) Pictures.Page(app.Home, name, name);
            // The fourth answer is a folder followed by two file names separated by |, so a single
            // Add is answered with four.png and five.png.
            app.DialogAnswers.AddRange(new[] { Path.Combine(app.Home, "three.png"), app.Home + "|four.png|five.png", Path.Combine(app.Home, "six.png") });
            string slider = "Panel/MainPage/BottomPanel/Slider";
            // Then, paused, every page is deleted while the next files load: those are dropped, a file added later still loads.
            string output = app.Run(Then(AccountTests.SignIn(app, "13600000002"), "click Panel/MainPage/Tools/Add",
                "click Panel/MainPage/Tools/Add", "click " + slider + "/stop", "wait 2", "show " + slider, "show " + Pages,
                "click " + slider + "/stop", "wait 6", "show " + Pages, "show " + slider,
                "click Panel/MainPage/Tools/Add", "click " + slider + "/stop", "wait 0.2", "rightclick " + Pages + "/Item_2", "wait 0.1",
                "click Panel/MainPage/Tools/Add", "click Panel/MainPage/RightMouseButtonList(Clone)/deleteAllBtn",
                "click Panel/MainPage/Tools/Add", "wait 1", "show " + Pages, "quit"));
            // From the first show of the slider onward; while paused, it shows 0/2.
            string paused = output.Substring(output.IndexOf("> show " + slider));
            Assert.Contains("Text \"0/2\"", paused);
            Assert.Contains("Text \"继续\"", paused);
            // Nothing is sent for recognition before the run is resumed and the six-second wait is
            // echoed.
            Assert.DoesNotContain("To_OCRIdentify", output.Substring(0, output.IndexOf("> wait 6")));
            string[] pages = output.Split(new[] { "> show " + Pages }, StringSplitOptions.None);
            // Three pieces mean exactly two marks between the first and second show of the page
            // list.
            Assert.Equal(3, pages[1].Split(new[] { "mark" }, StringSplitOptions.None).Length);
            Assert.DoesNotContain("mark", pages[2]);
            Assert.Contains(slider + " (not shown)", output);
            // six.png, added after the delete, must still be listed.
            Assert.Contains("Label \"six.png\"", pages[3]);
        }

        [Fact]
        public void SelectingAPageShowsItsImageAndTextWithoutRecognisingAgain()
        {
            App app = new App();
            string[] files = { Pictures.Page(app.Home, "a.png", "Apple"), Pictures.Page(app.Home, "b.png", "Banana"), Pictures.Page(app.Home, "c.png", "Cherry") };
            string page = "Panel/MainPage/Middle/PagePanel/pagePanel/";
            string output = app.Run(Then(Opened(app, "13600000003", files), "click " + Pages + "/Item_2/Toggle", "show " + Text,
                "type " + page + "InputField 2", "show " + Text, "click " + page + "LeftBtn", "show " + Text,
                "key DownArrow", "show " + Text, "click Panel/MainPage/Middle/Tools_left/lastPage", "show " + Text,
                "click Panel/MainPage/Middle/Tools_left/nextPage", "show " + Text, "show " + page + "InputField",
                "show Panel/MainPage/Middle/SmallPanel/Scroll View/Viewport/Content/Image", "quit"));
            string[] texts = output.Split(new[] { "> show " + Text }, StringSplitOptions.None);
            string[] expected = { "Cherry", "Banana", "Apple", "Banana", "Apple", "Banana" };
            // Each text is cut at the next echoed command so only that show's output is searched;
            // the expected order follows selecting page 3, typing 2, left, down arrow, last and
            // next.
            for (int i = 0; i < expected.Length; i++) Assert.Contains(expected[i], texts[i + 1].Substring(0, texts[i + 1].IndexOf("\n>")));
            Assert.Contains("InputField [input \"2\"]", texts[6]);
            // A one-line Pictures.Page image is 600x180.
            Assert.Contains("Image [image 600x180]", texts[6]);
            // Three requests for three pages: moving between pages sends none.
            Assert.Equal(3, output.Split(new[] { "To_OCRIdentify" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ReRecognizeSendsThePageAgain()
        {
            App app = new App();
            string output = app.Run(Then(Opened(app, "13600000004", Pictures.Page(app.Home, "again.png", "Again")),
                "type " + Text + " edited", "click Panel/MainPage/Middle/RightPanel_NotChange/top/ReRecognize",
                "show Panel/MainPage/BottomPanel/Slider/Text", "wait 3", "show " + Text, "show Panel/MainPage/BottomPanel", "quit"));
            Assert.Contains("去重新识别", output);
            Assert.Contains("Text \"1/1\"", output);
            // Two requests: the first recognition and the re-recognition.
            Assert.Equal(2, output.Split(new[] { "To_OCRIdentify" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("Again", output.Substring(output.LastIndexOf("> show " + Text)));
            // After re-recognition, the last show of the bottom panel must not list the slider.
            Assert.DoesNotContain("Slider", output.Substring(output.LastIndexOf("> show Panel/MainPage/BottomPanel")));
        }
    }
}
