/*
 * Drives the App through command scripts to save pages and export them to Word, then reads back
 * what was written: record text files and JSON under DataPath, and .docx files opened with NPOI.
 * Scripts are lazy iterators, so code between yield statements runs only when the runner asks for
 * the next command. Each such block first calls WaitFor on the echo of the preceding wait command,
 * so its file checks see what the earlier commands produced. Dialog answers are queued in
 * DialogAnswers in the order the script opens those dialogs, so adding or removing a dialog step
 * shifts every later answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.XWPF.UserModel;
using Xunit;
using static HMScanner.Tests.RecognitionTests;

namespace HMScanner.Tests
{
    /// <summary>Saving pages and exporting them to Word, read back with NPOI.</summary>
    public class ExportTests
    {
        static XWPFDocument Word(string path)
        {
            // The using block closes the stream as soon as the constructor returns, so reading the
            // document does not keep the file open.
            using (FileStream file = File.OpenRead(path)) return new XWPFDocument(file);
        }

        static List<string> Lines(XWPFDocument doc)
        {
            // Keeps only non-empty left-aligned paragraphs, in document order; the picture's
            // paragraph is centred, so it and empty paragraphs drop out, leaving the exported text
            // lines alone.
            return doc.Paragraphs.Where(p => p.Alignment == ParagraphAlignment.LEFT && p.Text.Length > 0).Select(p => p.Text).ToList();
        }

        [Fact]
        public void SaveWritesTheRecordAndTheResultOfThePage()
        {
            App app = new App();
            string slider = "Panel/MainPage/BottomPanel/Slider/stop";
            // The first Add takes the picture page and the later Add in Saving takes the one-line
            // page, in that order.
            app.DialogAnswers.Add(Pictures.PageWithPicture(app.Home, "s.png", "Title line", "Closing line"));
            app.DialogAnswers.Add(Pictures.Page(app.Home, "later.png", "Later"));
            string record = null, unrecognised = null;
            bool json = false, unrecognisedJson = true;
            IEnumerable<string> Saving()
            {
                // Runs when the first Saving command is requested, after the Add has been handed
                // out, and blocks up to 60 seconds for the quoted log line.
                app.WaitFor("进度条关闭=====", 60);
                yield return "type " + Text + " Title line edited\nClosing line";
                yield return "click Panel/MainPage/Tools/Save";
                yield return "wait 0.1";
                app.WaitFor("> wait 0.1\n");
                // Read only once the wait's echo has appeared, so the Save click has been
                // processed; Item0 is the first page.
                record = File.ReadAllText(Path.Combine(app.DataPath, "PutOut", "Item0.txt"));
                json = File.ReadAllText(Path.Combine(app.DataPath, "Item0", "Item0.json")).Contains("Title line edited");
                yield return "click Panel/MainPage/Tools/Add";
                // Pausing before the new page is recognised leaves Item1 with no recognised
                // blocks, which the textByte-only record and the missing JSON file check.
                yield return "click " + slider;
                yield return "click " + Pages + "/Item_1/Toggle";
                yield return "key LeftControl S";
                yield return "wait 0.2";
                app.WaitFor("> wait 0.2\n");
                unrecognised = File.ReadAllText(Path.Combine(app.DataPath, "PutOut", "Item1.txt"));
                unrecognisedJson = File.Exists(Path.Combine(app.DataPath, "Item1", "Item1.json"));
                yield return "quit";
            }
            app.Run(Then(Then(AccountTests.SignIn(app, "13400000001"), "click Panel/MainPage/Tools/Add"), Saving()));
            // The record lists block types, then textByte and the edited text, then SubTexture1
            // for the picture; splitting on SubTexture into two pieces means it occurs exactly
            // once.
            Assert.StartsWith("Character,Pictures,Character,textByteTitle line edited\nClosing lineSubTexture1,", record);
            Assert.Equal(2, record.Split(new[] { "SubTexture" }, StringSplitOptions.None).Length);
            Assert.True(json);
            Assert.Equal("textByte", unrecognised);
            Assert.False(unrecognisedJson);
        }

        /// <summary>Exports with the given answers, then lets the export finish before the script goes on.</summary>
        static IEnumerable<string> Export(App app, string list)
        {
            yield return "click Panel/MainPage/Tools/PutOut";
            yield return "click Panel/MainPage/List/putoutList/" + list;
            yield return "wait 1";
            yield return "show Panel/MainPage/Tools/PutOut";
            // Runs only when the caller asks for its next command, so code after the caller's
            // foreach runs after the one-second wait and the echoed show.
            app.WaitFor("> show Panel/MainPage/Tools/PutOut\n");
        }

        [Fact]
        public void ExportAllWritesEveryPageAndAsksBeforeOverwriting()
        {
            App app = new App();
            string word = Path.Combine(app.Home, "all.docx");
            // The first page is 1400 pixels wide, so its picture block is 1100 pixels wide, more
            // than the width the export scales to.
            string[] files = { Pictures.PageWithPicture(app.Home, "w.png", "Picture above", "Picture below", 1400), Pictures.Page(app.Home, "t.png", "Plain text"), Pictures.Page(app.Home, "e.png", "End page") };
            DateTime written = DateTime.MinValue, afterCancel = DateTime.MaxValue;
            IEnumerable<string> Exporting()
            {
                // A page added while recognition is paused, its text typed in: its record has no block types.
                yield return "click Panel/MainPage/Tools/Add";
                yield return "click Panel/MainPage/BottomPanel/Slider/stop";
                yield return "wait 0.2";
                yield return "click " + Pages + "/Item_3/Toggle";
                yield return "type " + Text + " Typed words";
                foreach (string line in Export(app, "all")) yield return line;
                written = File.GetLastWriteTimeUtc(word);
                // The one-second sleep means a rewrite by the next export would get a later write
                // time, so equal times show that declining the overwrite left the file alone.
                System.Threading.Thread.Sleep(1000);
                foreach (string line in Export(app, "all")) yield return line;
                afterCancel = File.GetLastWriteTimeUtc(word);
                // Replacing the file with plain text means the final read succeeds as a Word
                // document only if the third export overwrote it.
                File.WriteAllText(word, "old");
                foreach (string line in Export(app, "all")) yield return line;
                yield return "quit";
            }
            // Opened queues the three files at once, before the AddRange below, so they answer the
            // three Adds ahead of the paused page; then come the save path for each export, with
            // the 2 and the ok answering the overwrite question raised when the file already
            // exists.
            IEnumerable<string> opened = Opened(app, "13400000002", files);
            app.DialogAnswers.AddRange(new[] { Pictures.Page(app.Home, "p.png", "Paused page"), word, word, "2", word, "ok" });
            string output = app.Run(Then(opened, Exporting()));
            Assert.Equal(written, afterCancel);
            XWPFDocument doc = Word(word);
            // The paused page's typed text comes last, after the three recognised pages in their
            // order.
            Assert.Equal(new[] { "Picture above", "Picture below", "Plain text", "End page", "Typed words" }, Lines(doc));
            XWPFParagraph picture = doc.Paragraphs.Single(p => p.Runs.Any(r => r.GetEmbeddedPictures().Count > 0));
            Assert.Equal(ParagraphAlignment.CENTER, picture.Alignment);
            // The picture is wider than 986 pixels: it is scaled to that width with its proportions kept.
            XWPFPicture embedded = picture.Runs.Single().GetEmbeddedPictures().Single();
            // The height check allows 1% either way against the ratio of the embedded image's own
            // pixels.
            Assert.Equal(4930000, embedded.Width);
            using (System.Drawing.Image source = System.Drawing.Image.FromStream(new MemoryStream(embedded.GetPictureData().Data)))
                Assert.InRange((double)embedded.Height / embedded.Width, 0.99 * source.Height / source.Width, 1.01 * source.Height / source.Width);
            XWPFRun text = doc.Paragraphs.First(p => p.Text == "Plain text").Runs[0];
            // Text runs must carry exactly this font family and size 9.
            Assert.Equal("宋体", text.FontFamily);
            Assert.Equal(9, text.FontSize);
            Assert.Contains("Win32Exception", output);
        }

        [Fact]
        public void ExportThisPageNeedsAPageAndACancelWritesNothing()
        {
            App app = new App();
            string word = Path.Combine(app.Home, "single.docx");
            string putOut = "Panel/MainPage/List/putoutList/";
            // This single empty answer is queued for the first run, in which no page has been
            // opened.
            app.DialogAnswers.Add("");
            string output = app.Run("click Panel/MainPage/Tools/PutOut", "click " + putOut + "single", "click " + putOut + "all", "wait 0.5", "quit");
            Assert.Contains("请选择要导出的文件", output);
            IEnumerable<string> opened = Opened(app, "13400000003", Pictures.PageWithPicture(app.Home, "one.png", "Single above", "Single below"));
            // The empty answer goes to the first single export, which should write nothing; the
            // path goes to the second, made through the file menu.
            app.DialogAnswers.AddRange(new[] { "", word });
            bool cancelled = false;
            IEnumerable<string> Exporting()
            {
                foreach (string line in Export(app, "single")) yield return line;
                // Checked after Export's wait, so a missing file means the empty answer cancelled
                // the save.
                cancelled = !File.Exists(word);
                yield return "click Panel/MainPage/Top/fileBtn";
                yield return "click Panel/MainPage/List/FileList/bg/PutOut";
                yield return "click Panel/MainPage/List/FileList/putoutbg/single";
                yield return "wait 0.5";
                yield return "quit";
            }
            app.Run(Then(opened, Exporting()));
            Assert.True(cancelled);
            XWPFDocument doc = Word(word);
            Assert.Equal(new[] { "Single above", "Single below" }, Lines(doc));
            Assert.Single(doc.AllPictures);
            // Exactly three paragraphs hold text or a picture: the two lines and the picture's
            // paragraph, so no content is repeated.
            Assert.Equal(3, doc.Paragraphs.Count(p => p.Text.Length > 0 || p.Runs.Any(r => r.GetEmbeddedPictures().Count > 0)));
        }
    }
}
