/*
 * Drives the program end to end through App.Run scripts of typed commands and checks the printed
 * widget tree, the home folder's files and what the shared App.Service recorded. Every test builds
 * its own App, so each gets a fresh home folder, while App.Service is one server for all of them;
 * the update test therefore restores the service's Version, CommonData.MUSTUPDATE and the current
 * directory in finally. SignedIn puts AccountTests.SignIn's lines before a test's commands.
 * Several tests run the program more than once on the same App to check what a later run still
 * finds in that home folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace HMScanner.Tests
{
    /// <summary>Recent files, the mini-app sync, feedback, updates, help and the boot guide.</summary>
    public class AppCentreTests
    {
        /// <summary>
        /// Path prefixes of the file list and the help list; a command appends a child name to
        /// reach one button, as in FileList + "bg/histories".
        /// </summary>
        const string FileList = "Panel/MainPage/List/FileList/";
        const string Help = "Panel/MainPage/List/HelpList/";

        /// <summary>
        /// An iterator, so AccountTests.SignIn is only called when App.Run's reader asks for the
        /// first line; the sign-in lines come out first, then the commands unchanged.
        /// </summary>
        static IEnumerable<string> SignedIn(App app, string phone, params string[] commands)
        {
            foreach (string line in AccountTests.SignIn(app, phone)) yield return line;
            foreach (string line in commands) yield return line;
        }

        [Fact]
        public void RecentFilesKeepWhatWasOpenedAndOpenItAgain()
        {
            App app = new App();
            string first = Pictures.Page(app.Home, "first.png", "one");
            string second = Pictures.Page(app.Home, "second.png", "two");
            // Run writes DialogAnswers to the dialog file and clears the list, so each run's Add
            // click gets the answer queued just before it: first.png in the first run, second.png
            // in the second.
            app.DialogAnswers.Add(first);
            app.Run(SignedIn(app, "13700000001", "click Panel/MainPage/Tools/Add", "wait 0.5", "quit"));
            app.DialogAnswers.Add(second);
            // The second run does not sign in again; it adds second.png, opens the history list,
            // refreshes it and clicks file1, which is the newer of the two entries because the
            // rows list newest first.
            string output = app.Run("wait 0.5", "click Panel/MainPage/Tools/Add", "wait 0.5", "click Panel/MainPage/Top/fileBtn",
                "click " + FileList + "bg/histories", "click " + FileList + "histories_bg/RefreshBtn", "wait 0.3",
                "show " + FileList + "histories_bg/histories", "click " + FileList + "histories_bg/histories/file1", "wait 1",
                "show Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content", "quit");
            // Only the text from the history listing onward is searched, so earlier output cannot
            // satisfy the order and name checks.
            string rows = output.Substring(output.IndexOf("> show " + FileList));
            Assert.True(rows.IndexOf("file1") < rows.IndexOf("file0"), "newest first");
            Assert.Contains("Text \"second.png\"", rows);
            // After the Add and the reopened entry, the page list printed last holds a second
            // page, Item_1.
            Assert.Contains("Item_1", rows.Substring(rows.IndexOf("> show Panel/MainPage/Middle")));
        }

        [Fact]
        public void MiniAppSyncQueuesNewImagesOnceAndKeepsAHistory()
        {
            App app = new App();
            // The Guid keeps the image's name unique, because the folder is named by the service's
            // port and is the same for every test in the run.
            Directory.CreateDirectory(App.Service.MiniAppFolder);
            string phone = "13700000002";
            string image = Pictures.Page(App.Service.MiniAppFolder, "phone-" + Guid.NewGuid().ToString("N") + ".png", "sync");
            string output = app.Run(SignedIn(app, phone, "click Panel/MainPage/Tools/loadImageFromWX", "show Panel/WXQRcode",
                "click Panel/WXQRcode/sure", "wait 1.5", "show Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content",
                "click Panel/MainPage/Tools/loadImageFromWX", "wait 0.5", "show Panel/WXPanel",
                "click Panel/MainPage/count/phoneBtn", "click Panel/phoneList/top/wxhistoryBtn", "show Panel/phoneList/history/bg/grid",
                "click Panel/phoneList/history/bg/title_bg/selectAll", "click Panel/phoneList/history/bg/title_bg/delete", "wait 0.2",
                "show Panel/phoneList/history/bg/grid", "quit"));
            // The first sync click shows the QR code panel, which has a sure button.
            Assert.Contains("sure [button]", output.Substring(output.IndexOf("> show Panel/WXQRcode")));
            Assert.Contains("新增" + App.Service.Base, output);
            Assert.Contains("Item_0", output);
            // A hidden panel prints with a " (not shown)" suffix, so "WXPanel" followed straight
            // by a newline means it is shown; removing \r lets the check hold with either line
            // ending.
            Assert.Contains("WXPanel\n", output.Substring(output.IndexOf("> show Panel/WXPanel")).Replace("\r", ""));
            // Splitting at the grid's show echo gives grids[1] as the history before the delete
            // and grids[2] as the history after it, cut at the next prompt so later output cannot
            // match.
            string[] grids = output.Split(new[] { "> show Panel/phoneList/history/bg/grid" }, StringSplitOptions.None);
            Assert.Contains(Path.GetFileName(image), grids[1]);
            Assert.DoesNotContain("file0", grids[2].Substring(0, grids[2].IndexOf("> ")));
            // Deleting every selected entry leaves the phone's history file in the home folder
            // empty.
            Assert.Empty(File.ReadAllText(Path.Combine(app.Home, phone + "_HISTORY.txt")).Trim());

            // Synced again, then another account signs in: the history stays with the first one.
            app.Run(RecognitionTests.Then(new[] { "wait 0.5", "click Panel/MainPage/Tools/loadImageFromWX", "wait 1.5",
                "click Panel/MainPage/count/phoneBtn", "click Panel/phoneList/top/exitBtn" }, SignedIn(app, "13700000006", "wait 1", "quit")));
            // Histories are kept in files named by phone number, so each account's file is read
            // directly.
            Assert.Contains(Path.GetFileName(image), File.ReadAllText(Path.Combine(app.Home, phone + "_HISTORY.txt")));
            Assert.DoesNotContain(Path.GetFileName(image), File.ReadAllText(Path.Combine(app.Home, "13700000006_HISTORY.txt")));
        }

        [Fact]
        public void FeedbackChecksItsFieldsAndReachesTheService()
        {
            // The panel path prefix is reused for every field and button of the feedback form.
            App app = new App();
            string panel = "Panel/feedbackPanel/bg/";
            string output = app.Run(SignedIn(app, "13700000003", "click Panel/MainPage/Top/helpBtn", "click " + Help + "FeedBack",
                "click " + panel + "Submit", "show Panel/SuccessToast", "wait 1.1",
                "type " + panel + "InputAdvice A & B = C", "type " + panel + "EmailAddress bad", "show " + panel + "InputAdvice/count",
                "click " + panel + "Submit", "show Panel/SuccessToast", "wait 1.1",
                "type " + panel + "EmailAddress user@example.com", "click " + panel + "Submit", "wait 0.5",
                "show Panel/SuccessToast", "show Panel/feedbackPanel", "quit"));
            // Submitting with no advice gives the first message; a bad address gives the second;
            // only the third submit, with a valid address, succeeds and hides the panel.
            Assert.Contains("请输入反馈内容！", output);
            // "A & B = C" has 9 characters (5 symbols and 4 spaces), so the counter reads 9/200.
            Assert.Contains("count \"9/200\"", output);
            Assert.Contains("请检查邮箱格式是否正确！", output);
            Assert.Contains("您的反馈已经发送成功！", output);
            Assert.Contains("Panel/feedbackPanel (not shown)", output);
            // The service keeps each feedback it got; the advice with & and = must arrive
            // unchanged, followed by a new line and the address.
            Assert.Contains(App.Service.Feedback, f => f.EndsWith(" A & B = C\n来自user@example.com"));
        }

        [Fact]
        public void UpdatesAreOfferedDownloadedAndUnpacked()
        {
            App app = new App();
            string updateFolder = Path.Combine(app.Home, "update");
            // The update folder holds a single note file whose whole text is the version, 1.3.0.
            Directory.CreateDirectory(updateFolder);
            File.WriteAllText(Path.Combine(updateFolder, "update-note-" + Guid.NewGuid().ToString("N") + ".txt"), "1.3.0");
            // The program's folder is the one the launcher starts it from; its BaseDirectory is another.
            string programFolder = Path.Combine(app.Home, "program");
            Directory.CreateDirectory(programFolder);
            string testFolder = Environment.CurrentDirectory;
            // The folder was just created with one file, so GetFiles returns only it; unpacked is
            // that same file name under programFolder.
            string unpacked = Path.Combine(programFolder, Directory.GetFiles(updateFolder)[0].Substring(updateFolder.Length + 1));
            // The service still reports its default version here, so Help → Update shows the
            // up-to-date toast.
            string output = app.Run(SignedIn(app, "13700000004", "click Panel/MainPage/Top/helpBtn", "click " + Help + "Update", "wait 0.5", "show Panel/SuccessToast", "quit"));
            Assert.Contains("已是最新版本！", output);
            // App.Service is shared by every test, so these settings are put back in finally.
            App.Service.Version = "1.3.0";
            App.Service.UpdateFolder = updateFolder;
            try
            {
                // After login the start-up check offers it once; within 7 days not again; Help → Update does.
                output = app.Run("wait 0.5", "show Panel/updatePanel", "click Panel/updatePanel/update/close", "quit");
                Assert.Contains("versionText \"检测到最新版本 , 点击立即更新\"", output);
                Assert.Contains("updateContent \"版本1.3.0", output);
                output = app.Run("wait 0.5", "show Panel/updatePanel", "quit");
                Assert.Contains("Panel/updatePanel (not shown)", output);
                // MUSTUPDATE changes the panel's wording and removes its close button; the current
                // directory becomes the folder the update is unpacked into.
                CommonData.MUSTUPDATE = true;
                Environment.CurrentDirectory = programFolder;
                output = app.Run("wait 0.5", "click Panel/MainPage/Top/helpBtn", "click " + Help + "Update", "wait 0.5",
                    "show Panel/updatePanel", "click Panel/updatePanel/update/update", "wait 1", "quit");
                Assert.Contains("versionText \"当前版本不支持识别功能 , 请立即更新\"", output);
                Assert.DoesNotContain("close [button]", output);
                // Clicking update unpacks the note file into programFolder, and PlayerPrefs keeps
                // the new version under oldVersion.
                Assert.Equal("1.3.0", File.ReadAllText(unpacked));
                Assert.Equal("1.3.0", UnityEngine.PlayerPrefs.GetString("oldVersion"));
            }
            finally
            {
                // These restores run even when an assertion fails, so later tests see the default
                // version, no forced update and the test's own directory.
                App.Service.Version = CommonData.Version;
                CommonData.MUSTUPDATE = false;
                Environment.CurrentDirectory = testFolder;
            }
        }

        [Fact]
        public void HelpAboutAndTheBootGuideOpenAndClose()
        {
            App app = new App();
            string output = app.Run("show Panel/BootPage", "click Panel/BootPage/boot1/nextBtn", "show Panel/BootPage",
                "click Panel/BootPage/boot2/startBtn", "show Panel/BootPage",
                "click Panel/MainPage/Top/helpBtn", "click " + Help + "Help", "show Panel/helpPanel", "click Panel/helpPanel/help/close",
                "click Panel/MainPage/Top/helpBtn", "click " + Help + "About", "show Panel/aboutPanel", "click Panel/aboutPanel/about/close",
                "show Panel/helpPanel", "show Panel/aboutPanel", "quit");
            // boot[1] is the first show, with boot1; boot[2] follows nextBtn and holds only boot2;
            // boot[3] follows startBtn, where the guide is hidden.
            string[] boot = output.Split(new[] { "> show Panel/BootPage" }, StringSplitOptions.None);
            Assert.Contains("boot1", boot[1]);
            Assert.Contains("boot2", boot[2]);
            Assert.DoesNotContain("boot1", boot[2]);
            Assert.Contains("Panel/BootPage (not shown)", boot[3]);
            // The help panel lists only a close button under help, four spaces in.
            Assert.Contains("help\n    close [button]", output.Replace("\r", ""));
            Assert.Contains("version \"主程序版本：V1.2.0\"", output);
            Assert.Contains("Panel/helpPanel (not shown)", output);
            Assert.Contains("Panel/aboutPanel (not shown)", output);
            // A second run on the same home folder does not show the guide again.
            Assert.Contains("Panel/BootPage (not shown)", app.Run("show Panel/BootPage", "quit"));
        }

        [Fact]
        public void UsageEventsReachTheServiceOnlyWhenSignedIn()
        {
            App app = new App();
            // Actions is the shared service's list for the whole test run, so the count taken
            // before is compared instead of an empty list.
            int before = App.Service.Actions.Count;
            app.Run("click Panel/MainPage/Top/helpBtn", "click " + Help + "Help", "wait 0.5", "quit");
            Assert.Equal(before, App.Service.Actions.Count);
            app.Run(SignedIn(app, "13700000005", "click Panel/MainPage/Top/helpBtn", "click " + Help + "Help", "wait 0.5", "quit"));
            // A signed-in action is recorded as the phone number, a space and the action name.
            Assert.Contains("13700000005 Help", App.Service.Actions);
        }
    }
}
