using System.Collections.Generic;
using System.IO;
using HMScannerServer;
using Xunit;

namespace HMScanner.Tests
{
    /// <summary>SMS login, the account panel and the recent files, against the service stand-in.</summary>
    public class AccountTests
    {
        const string Login = "Panel/MainPage/loginPanel/bg/";

        /// <summary>A user signing in: the code is the one the SMS stand-in prints.</summary>
        public static IEnumerable<string> SignIn(App app, string phone, string invite = null)
        {
            yield return "type " + Login + "phoneNum " + phone;
            yield return "click " + Login + "getcodeBtn";
            string code = app.WaitFor(@"\[SMS\] " + phone + @": (\d{4})");
            yield return "type " + Login + "password " + code;
            if (invite != null) yield return "type " + Login + "inviteCode " + invite;
            yield return "click " + Login + "loginBtn";
            // Keeps the iterator from finishing, and the next script step from running, until the
            // sign-in has shown the use count in the output.
            app.WaitFor("TotalUseCount:");
        }

        /// <summary>
        /// Chains the parts lazily, so any waits inside SignIn still run at their place among the
        /// other steps.
        /// </summary>
        static IEnumerable<string> Concat(params IEnumerable<string>[] parts)
        {
            foreach (IEnumerable<string> part in parts)
                foreach (string line in part) yield return line;
        }

        [Fact]
        public void SmsLoginStoresTheTokenAndARestartSkipsTheLoginPage()
        {
            App app = new App();
            string output = app.Run(Concat(new[]
            {
                "type " + Login + "phoneNum 12345", "click " + Login + "getcodeBtn", "show Panel/SuccessToast",
                "type " + Login + "phoneNum 13800000001", "click " + Login + "getcodeBtn", "wait 1.2", "show " + Login + "getcodeBtn",
                "type " + Login + "password 123", "click " + Login + "loginBtn", "show Panel/SuccessToast", "wait 1.6",
                "type " + Login + "password 0000", "click " + Login + "loginBtn", "wait 0.5", "show Panel/SuccessToast", "wait 1.6",
            }, SignIn(app, "13800000001"), new[] { "show Panel/MainPage/loginPanel", "quit" }));
            Assert.Contains("请检查手机号是否正确！", output);
            // The countdown label after the 1.2 s wait; either 58 or 59 is accepted to allow for
            // timing.
            Assert.Matches(@"getcodeBtn \[button, off\] ""5[89]s""", output);
            // Splitting on the message gives one more piece than there are occurrences, so this
            // asserts exactly two wrong-code messages, one for "123" and one for "0000".
            Assert.Equal(2, output.Split(new[] { "验证码错误！" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("Panel/MainPage/loginPanel (not shown)", output);

            // The stored token signs the user in at the next start, also with the service stand-in
            // restarted as ./start.sh does (it keeps its accounts in its file); the exit button signs out.
            Server old = App.Service;
            old.Stop();
            // Reuses the same port, folder and accounts file, so Start reloads the saved users and
            // tokens. SMS codes and uploads held only in memory are lost.
            App.Service = new Server { Port = old.Port, MiniAppFolder = old.MiniAppFolder, AccountsFile = old.AccountsFile };
            App.Service.Start();
            output = app.Run("wait 0.5", "show Panel/MainPage/loginPanel", "show Panel/MainPage/count", "click Panel/MainPage/count/phoneBtn",
                "click Panel/phoneList/top/exitBtn", "show Panel/MainPage/loginPanel/bg/phoneNum", "quit");
            Assert.Contains("Panel/MainPage/loginPanel (not shown)", output);
            Assert.Contains("phoneBtn [button] \"账号：13800000001\"", output);
            // The use count is now 2, because the earlier sign-in and this token-based start each
            // count one use.
            Assert.Contains("TotalUseCount:2", output);
            Assert.Contains("phoneNum [input \"\"]", output);
            // A fresh run still shows the login field empty, so the sign-out done with exitBtn
            // lasts beyond a restart.
            output = app.Run("show Panel/MainPage/loginPanel/bg/phoneNum", "quit");
            Assert.Contains("phoneNum [input \"\"]", output);
        }

        [Fact]
        public void AnUnknownTokenShowsTheLoginPage()
        {
            App app = new App();
            // A token the service does not know, so its calls find no user and get the "please log
            // in" answer.
            UnityEngine.PlayerPrefs.SetString("token", "not-a-token");
            string output = app.Run("wait 0.5", "show Panel/MainPage/loginPanel/bg/phoneNum", "quit");
            Assert.Contains("phoneNum [input \"\"]", output);
        }

        [Fact]
        public void AccountPanelShowsCountsAndTheInviteCode()
        {
            App inviter = new App();
            string output = inviter.Run(Concat(SignIn(inviter, "13900000002"), new[]
            {
                "click Panel/MainPage/count/phoneBtn", "click Panel/phoneList/bottom_bg/invite_bg/getInviteCode", "wait 0.5",
                "show Panel/phoneList/bottom_bg/invite_bg/InviteCode", "quit",
            }));
            // Reads the invite code digits from the Text line printed under the InviteCode node.
            string code = System.Text.RegularExpressions.Regex.Match(output, @"InviteCode\n\s+Text ""(\d+)""").Groups[1].Value;
            Assert.NotEmpty(code);

            App invited = new App();
            // Signing in with the inviter's code makes the service record the inviter's phone on
            // the new user.
            invited.Run(Concat(SignIn(invited, "13900000003", code), new[] { "quit" }));

            output = inviter.Run("wait 0.5", "click Panel/MainPage/count/phoneBtn", "wait 0.5", "show Panel/phoneList/bottom_bg",
                "click Panel/phoneList/bottom_bg/invite_bg/getInviteCode", "wait 0.5", "click Panel/phoneList/bottom_bg/invite_bg/getInviteCode",
                "click Panel/phoneList/bottom_bg/mathpix_bg/buyMathpix", "show Panel/phoneList/Panel",
                "click Panel/phoneList/Panel/buyPanel/sure", "show Panel/phoneList/Panel", "click Panel/phoneList/top/back", "show Panel/phoneList", "quit");
            Assert.Contains("monthLast1 \"10\"", output);
            // One invited user is listed, the account signed in above.
            Assert.Matches(@"inviteCount\n\s+Text ""1""", output);
            Assert.Matches(@"inviteTimes\n\s+Text ""10""", output);
            // Clicking getInviteCode copies the code to the system clipboard.
            Assert.Equal(code, UnityEngine.GUIUtility.systemCopyBuffer);
            Assert.Contains("Panel/phoneList/Panel (not shown)", output);
            Assert.Contains("Panel/phoneList (not shown)", output);
        }
    }
}
