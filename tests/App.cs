using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HMScannerServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HMScanner.Tests
{
    /// <summary>Runs the program through its own start, in this process, as a user at the player's
    /// typed commands would, against the web service stand-in on a free local port.</summary>
    public class App
    {
        public static Server Service = StartService();
        public readonly string Home = Path.Combine(Path.GetTempPath(), "hmscanner-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>The dialogs' answers for the next run, in order.</summary>
        public readonly List<string> DialogAnswers = new List<string>();
        readonly StringBuilder output = new StringBuilder();

        static Server StartService()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server server = new Server { Port = port, MiniAppFolder = Path.Combine(Path.GetTempPath(), "hmscanner-miniapp-" + port), AccountsFile = Path.Combine(Path.GetTempPath(), "hmscanner-accounts-" + Guid.NewGuid().ToString("N") + ".json") };
            server.Start();
            return server;
        }

        public App()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HMSCANNER_HOME", Home);
        }

        public string Output { get { lock (output) return output.ToString(); } }
        public string DataPath { get { return Path.Combine(Home, "Data"); } }

        /// <summary>Starts the program and feeds it the script's commands; a script may wait on what
        /// the program has printed so far (Output). Answers the run's printed text.</summary>
        public string Run(IEnumerable<string> script, params string[] args)
        {
            string dialog = Path.Combine(Home, "dialog.txt");
            File.WriteAllLines(dialog, DialogAnswers);
            DialogAnswers.Clear();
            Environment.SetEnvironmentVariable("HMSCANNER_HOME", Home);
            Environment.SetEnvironmentVariable("HMSCANNER_DIALOG", dialog);
            CommonData.URL = Service.Base;
            CommonData.app_key = "hmscanner-pc";
            CommonData.app_secret = "hmscanner-pc-secret";
            // What a new process of the program starts with.
            InterceptKeys.GetQuickKeyDown = false;
            CountManager.userPhoneNum = null;
            UpdateManager.NotNetWork = false;
            lock (output) output.Clear();
            TextWriter console = Console.Out;
            TextReader input = Console.In;
            Console.SetOut(new Capture(output));
            Console.SetIn(new ScriptReader(script.GetEnumerator()));
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                Console.SetIn(input);
            }
            return Output;
        }

        public string Run(params string[] commands) { return Run((IEnumerable<string>)commands); }

        /// <summary>Waits until the program has printed text matching the pattern; answers the match.</summary>
        public string WaitFor(string pattern, int seconds = 30)
        {
            for (int i = 0; i < seconds * 20; i++)
            {
                var m = System.Text.RegularExpressions.Regex.Match(Output, pattern);
                if (m.Success) return m.Groups[m.Groups.Count - 1].Value;
                Thread.Sleep(50);
            }
            throw new TimeoutException("the program never printed " + pattern + "\n" + Output);
        }

        class Capture : TextWriter
        {
            readonly StringBuilder sb;
            public Capture(StringBuilder sb) { this.sb = sb; }
            public override Encoding Encoding { get { return Encoding.UTF8; } }
            public override void Write(char value) { lock (sb) sb.Append(value); }
            public override void Write(string value) { lock (sb) sb.Append(value); }
        }

        class ScriptReader : TextReader
        {
            readonly IEnumerator<string> lines;
            public ScriptReader(IEnumerator<string> lines) { this.lines = lines; }
            /// <summary>A script that gives up waiting ends the input, so the run ends and the test fails on what it saw.</summary>
            public override string ReadLine()
            {
                try { return lines.MoveNext() ? lines.Current : null; }
                catch (TimeoutException e)
                {
                    Console.WriteLine("script: " + e.Message);
                    return null;
                }
            }
        }
    }
}
