/*
 * Opens recognised pages with RecognitionTests.Opened, runs an editing script through App.Run and
 * cuts the output with Parts, so each check sees the printout of one echoed command, in order. The
 * rotate, delete and zoom tests check the page list, the thumbnails and the shown page; the others
 * check the text box or the clipboard. The delete test's script is an iterator that waits for the
 * page list to print and then checks app.DataPath on disk before going on. Every test uses its own
 * App and its own phone number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static HMScanner.Tests.RecognitionTests;

namespace HMScanner.Tests
{
    /// <summary>Working on recognised pages: rotate, delete, undo and redo, find and replace,
    /// proofreading, zoom and preview, cut, copy and paste.</summary>
    public class EditingTests
    {
        /// <summary>
        /// Path prefixes of the text panel's top bar, the left tool bar, the edit menu and the
        /// shown page's scroll content.
        /// </summary>
        const string Top = "Panel/MainPage/Middle/RightPanel_NotChange/top/";
        const string ToolsLeft = "Panel/MainPage/Middle/Tools_left/";
        const string Edit = "Panel/MainPage/List/EditList/";
        const string View = "Panel/MainPage/Middle/SmallPanel/Scroll View/Viewport/Content";

        /// <summary>
        /// The output is split at each echo "&gt; command" plus a new line; the first piece is
        /// dropped and each other piece is cut at the next prompt line. For "x\n&gt; show
        /// A\nA\n&gt; quit" this gives ["A"], so parts[i] is the printout of the command's (i+1)th
        /// run.
        /// </summary>
        static string[] Parts(string output, string command)
        {
            return output.Split(new[] { "> " + command + "\n" }, StringSplitOptions.None).Skip(1)
                .Select(p => p.Contains("\n>") ? p.Substring(0, p.IndexOf("\n>")) : p).ToArray();
        }

        [Fact]
        public void RotatingTurnsTheThumbnailAndThePageAQuarterEachTime()
        {
            App app = new App();
            string thumb = "show " + Pages + "/Item_0/Toggle/Image";
            // Counted in quarter turns from the start: one right, one left, one right from the
            // context menu, then three more rights, so the totals are 1, 0, 1 and 4, and the
            // thumbnail moves between 24x80 and 80x24.
            string output = app.Run(Then(Opened(app, "13500000001", Pictures.Page(app.Home, "r.png", "Turn"), Pictures.Page(app.Home, "o.png", "Other")),
                "click " + ToolsLeft + "RotateRight", thumb, "show " + View,
                "click Panel/MainPage/Top/editBtn", "click " + Edit + "leftRotate", thumb,
                "rightclick " + Pages + "/Item_0", "wait 0.1", "click Panel/MainPage/RightMouseButtonList(Clone)/rightRotateBtn", thumb,
                "click " + ToolsLeft + "RotateRight", "click " + ToolsLeft + "RotateRight", "click " + ToolsLeft + "RotateRight", thumb, "show " + View,
                "show Panel/MainPage/RightMouseButtonList(Clone)",
                "rightclick " + Pages + "/Item_1", "wait 0.1", "click Panel/MainPage/RightMouseButtonList(Clone)/rightRotateBtn",
                "show " + Pages + "/Item_1/Toggle/Image", "show " + View, "show " + Text, "quit"));
            string[] thumbs = Parts(output, thumb);
            Assert.Contains("[image 24x80]", thumbs[0]);
            Assert.Contains("[image 80x24]", thumbs[1]);
            Assert.Contains("[image 24x80]", thumbs[2]);
            Assert.Contains("[image 80x24]", thumbs[3]);
            string[] views = Parts(output, "show " + View);
            // views[0] follows one turn and views[1] a full turn; views[2] follows the turn of
            // Item_1, which leaves the shown page as it was.
            Assert.Contains("Image [image 180x600]", views[0]);
            Assert.Contains("Image [image 600x180]", views[1]);
            // The context menu no longer exists after its button was clicked.
            Assert.Contains("no object at Panel/MainPage/RightMouseButtonList(Clone)", output);
            // Another page turned from its menu: its thumbnail turns, the shown page and text stay.
            Assert.Contains("[image 24x80]", Parts(output, "show " + Pages + "/Item_1/Toggle/Image")[0]);
            Assert.Contains("Image [image 600x180]", views[2]);
            Assert.Contains("Turn", Parts(output, "show " + Text)[0]);
        }

        [Fact]
        public void DeleteRemovesTheTickedPagesWithTheirFiles()
        {
            App app = new App();
            // Three pages, so deleting one of them still leaves two to check.
            string[] files = { Pictures.Page(app.Home, "d0.png", "Zero"), Pictures.Page(app.Home, "d1.png", "One"), Pictures.Page(app.Home, "d2.png", "Two") };
            string delete = "Panel/MainPage/Middle/PagePanel/deletePanel/Image/";
            bool folderKept = true;
            IEnumerable<string> Deleting()
            {
                yield return "click " + ToolsLeft + "Delete";
                yield return "show Panel/MainPage/Middle/LeftPanel/title";
                // In delete mode Item_0 is clicked once and Item_1 twice, so only Item_0 is marked
                // delete_select and removed.
                yield return "click " + Pages + "/Item_0/Toggle";
                yield return "click " + Pages + "/Item_1/Toggle";
                yield return "click " + Pages + "/Item_1/Toggle";
                yield return "show " + Pages + "/Item_0/Toggle";
                yield return "click " + delete + "delete";
                yield return "show " + Pages;
                // WaitFor takes a regular expression, so the literal echo is escaped; the check
                // below runs only after the page list following the delete has printed.
                app.WaitFor(System.Text.RegularExpressions.Regex.Escape("> show " + Pages + "\n"));
                // Item0 under the Data folder belongs to the first page; the test expects it to be
                // gone.
                folderKept = Directory.Exists(Path.Combine(app.DataPath, "Item0"));
                yield return "click " + ToolsLeft + "Delete";
                yield return "click Panel/MainPage/Middle/LeftPanel/title/deleteCloseBtn";
                yield return "show Panel/MainPage/Middle/LeftPanel/title";
                // deleteAllBtn from the context menu empties the page list and clears the file
                // name.
                yield return "rightclick " + Pages + "/Item_1";
                yield return "wait 0.1";
                yield return "click Panel/MainPage/RightMouseButtonList(Clone)/deleteAllBtn";
                yield return "wait 0.1";
                yield return "show " + Pages;
                yield return "show Panel/MainPage/BottomPanel/fileName";
                yield return "quit";
            }
            string output = app.Run(Then(Opened(app, "13500000002", files), Deleting()));
            Assert.Contains("titleText \"移除模式\"", output);
            Assert.Contains("delete_select", Parts(output, "show " + Pages + "/Item_0/Toggle")[0]);
            string[] pages = Parts(output, "show " + Pages);
            Assert.DoesNotContain("Item_0", pages[0]);
            // Item_1 stays, with its toggle on, and Item_2 stays too.
            Assert.Matches(@"Item_1\n\s+Toggle \[toggle on\]", pages[0]);
            Assert.Contains("Item_2", pages[0]);
            Assert.False(folderKept);
            Assert.Contains("titleText \"页面\"", Parts(output, "show Panel/MainPage/Middle/LeftPanel/title")[1]);
            // After deleteAll the page list prints only the Content line.
            Assert.Equal("Content", pages[1].Trim());
            Assert.Contains("fileName \"\"", output);
        }

        [Fact]
        public void UndoAndRedoWalkTheTypedEdits()
        {
            App app = new App();
            string text = "show " + Text;
            // "Hello world" then "Hello world!" are typed; revoke gives "Hello world", Ctrl+Z
            // gives "Hello" and turns revoke off, Ctrl+Y gives "Hello world", Restore gives "Hello
            // world!" and turns restore off, and revoke gives "Hello world" again.
            string output = app.Run(Then(Opened(app, "13500000003", Pictures.Page(app.Home, "u.png", "Hello")),
                "key LeftControl Z", "key LeftControl Y", "type " + Text + " Hello world", "type " + Text + " Hello world!",
                "click " + Top + "revoke", text, "key LeftControl Z", text, "show " + Top + "revoke",
                "key LeftControl Y", text, "click Panel/MainPage/Top/editBtn", "click " + Edit + "Restore", text, "show " + Top + "restore",
                "click " + Top + "revoke", text, "quit"));
            string[] texts = Parts(output, text);
            Assert.Contains("\"Hello world\"", texts[0]);
            Assert.Contains("\"Hello\"", texts[1]);
            Assert.Contains("revoke [button, off]", output);
            Assert.Contains("\"Hello world\"", texts[2]);
            Assert.Contains("\"Hello world!\"", texts[3]);
            Assert.Contains("restore [button, off]", output);
            Assert.Contains("\"Hello world\"", texts[4]);
        }

        [Fact]
        public void FindMarksWalksAndReplacesHits()
        {
            App app = new App();
            string search = "Panel/MainPage/search/searchPanel/";
            string text = "show " + Text;
            // "cat dog cat": findAll marks both hits in red, and replace with cow then changes
            // both. Find cow and findNext mark the first, replace with pig changes only it, the
            // next findNext marks the second cow, and one more findNext shows the finish toast. A
            // search for bird shows the not-found toast, and closing the panel removes the marks.
            string output = app.Run(Then(Opened(app, "13500000004", Pictures.Page(app.Home, "f.png", "Find")),
                "type " + Text + " cat dog cat", "click " + Top + "Find", "type " + search + "InputFind cat",
                "click " + search + "findAll", text, "type " + search + "InputReplace cow", "click " + search + "replace", text,
                "type " + search + "InputFind cow", "click " + search + "findNext", text, "type " + search + "InputReplace pig",
                "click " + search + "replace", text, "click " + search + "findNext", text, "click " + search + "findNext", "show Panel/FindFinishToast",
                "click Panel/FindFinishToast/sure", "type " + search + "InputFind bird", "click " + search + "findAll", "show Panel/FindFinishToast",
                "click Panel/FindFinishToast/sure", "click " + search + "close", text, "quit"));
            string[] texts = Parts(output, text);
            // Hits are marked by wrapping them in color=red rich-text tags inside the field's
            // text.
            Assert.Contains("\"<color=red>cat</color> dog <color=red>cat</color>\"", texts[0]);
            Assert.Contains("\"cow dog cow\"", texts[1]);
            Assert.Contains("\"<color=red>cow</color> dog cow\"", texts[2]);
            Assert.Contains("\"pig dog cow\"", texts[3]);
            Assert.Contains("\"pig dog <color=red>cow</color>\"", texts[4]);
            Assert.Contains("msg \"已完成对文本的查找\"", output);
            Assert.Contains("msg \"未找到指定文本\"", output);
            Assert.Contains("\"pig dog cow\"", texts[5]);
        }

        [Fact]
        public void ProofreadingShowsEachGroupOfLinesWithItsCrop()
        {
            App app = new App();
            string panel = "Panel/proofreadingPanel/bg/";
            string box = "show " + panel + "InputField";
            // The first page has three lines, and the blank second page makes proofreading log a
            // problem message.
            string output = app.Run(Then(Opened(app, "13500000005", Pictures.Page(app.Home, "p.png", "First line", "Second line", "Third line"),
                    Pictures.Page(app.Home, "blank.png")),
                "click " + Top + "proofreading", box, "show " + panel + "Image_bg", "click " + panel + "next", box,
                "click " + panel + "next", box, "show " + panel + "next", "click " + panel + "last", box,
                "type " + panel + "inputLine 5", "show " + panel + "inputLine", box,
                "type " + panel + "InputField Fixed lines", "click " + panel + "replace", "show " + Text,
                "click " + panel + "closeBtn", "show " + Text, "click " + Pages + "/Item_1/Toggle", "click " + Top + "proofreading", "quit"));
            // Next and next walk the three lines and turn next off at the last; last steps back to
            // "Second line". Asking for 5 lines shows 3, the page's line count, and the box then
            // holds all three lines.
            string[] boxes = Parts(output, box);
            Assert.Contains("\"First line\"", boxes[0]);
            Assert.Matches(@"Image \[image \d+x\d+\]", Parts(output, "show " + panel + "Image_bg")[0]);
            Assert.Contains("\"Second line\"", boxes[1]);
            Assert.Contains("\"Third line\"", boxes[2]);
            Assert.Contains("next [button, off]", output);
            Assert.Contains("\"Second line\"", boxes[3]);
            Assert.Contains("inputLine [input \"3\"]", output);
            Assert.Contains("\"First line\\nSecond line\\nThird line\"", boxes[4].Replace("\n", "\\n"));
            // Text replaced from proofreading is marked in red in the text box until the panel is
            // closed.
            Assert.Contains("<color=red>Fixed lines</color>", Parts(output, "show " + Text)[0]);
            Assert.DoesNotContain("<color=", Parts(output, "show " + Text)[1]);
            Assert.Contains("逐行校对数据有问题", output);
        }

        [Fact]
        public void ZoomPackAndPreview()
        {
            App app = new App();
            string small = "Panel/MainPage/Middle/SmallPanel/top/";
            string preview = "Panel/MainPage/PreviewPanel";
            IEnumerable<string> Zooming()
            {
                // Twenty clicks reach the largest zoom and turn amplify off; one scroll step down
                // turns it back on, and twenty scale clicks reach the smallest zoom.
                for (int i = 0; i < 20; i++) yield return "click " + small + "amplify";
                yield return "show " + small;
                yield return "scroll -1";
                yield return "wait 0.1";
                yield return "show " + small;
                for (int i = 0; i < 20; i++) yield return "click " + small + "scale";
                yield return "show " + small;
                // pack shows the Retract button, and clicking it hides it again.
                yield return "click " + small + "pack";
                yield return "show Panel/MainPage/Middle/Retract";
                yield return "click Panel/MainPage/Middle/Retract";
                yield return "show Panel/MainPage/Middle/Retract";
                yield return "click Panel/MainPage/Tools/Preview";
                yield return "show " + preview;
                yield return "click " + preview + "/bg/CloseBtn";
                yield return "wait 0.1";
                yield return "show " + preview;
                yield return "quit";
            }
            string output = app.Run(Then(Opened(app, "13500000006", Pictures.PageWithPicture(app.Home, "z.png", "Above the picture", "Below the picture")), Zooming()));
            string[] tops = Parts(output, "show " + small);
            Assert.Contains("amplify [button, off]", tops[0]);
            Assert.Contains("amplify [button]", tops[1]);
            Assert.Contains("scale [button, off]", tops[2]);
            Assert.Contains("Retract [button]", output);
            Assert.Contains("Panel/MainPage/Middle/Retract (not shown)", output);
            // The preview shows an 800x900 page with both lines in TEXDraw and the page's picture
            // as a sized image.
            string shown = Parts(output, "show " + preview)[0];
            Assert.Contains("Image [image 800x900]", shown);
            Assert.Contains("TEXDraw \"Above the picture\nBelow the picture\"", shown);
            Assert.Matches(@"New Game Object \[image \d+x\d+\]", shown);
            Assert.Contains(preview + " (not shown)", output);
        }

        [Fact]
        public void CutCopyAndPasteUseTheClipboard()
        {
            App app = new App();
            string text = "show " + Text;
            // In "one two three", selecting 4 to 7 cuts "two" and leaves "one  three", 10
            // characters long. Selecting 0 to 3 copies "one", and pasting at caret 10, the end,
            // gives "one  threeone".
            string output = app.Run(Then(Opened(app, "13500000007", Pictures.Page(app.Home, "c.png", "Clip")),
                "type " + Text + " one two three", "select " + Text + " 4 7", "click Panel/MainPage/Top/editBtn", "click " + Edit + "cut", text,
                "select " + Text + " 0 3", "click Panel/MainPage/Top/editBtn", "click " + Edit + "copy",
                "select " + Text + " 10 10", "click Panel/MainPage/Top/editBtn", "click " + Edit + "paste", text, "quit"));
            string[] texts = Parts(output, text);
            Assert.Contains("\"one  three\"", texts[0]);
            Assert.Contains("\"one  threeone\"", texts[1]);
            // The clipboard holds "one", since the copy came after the cut.
            Assert.Equal("one", UnityEngine.GUIUtility.systemCopyBuffer);
        }
    }
}
