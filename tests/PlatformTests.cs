using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace print_acx.Tests
{
    /// <summary>Starts the platform stand-in (stubs/platform) in a folder of its own.</summary>
    public class PlatformFixture : IDisposable
    {
        public readonly string JobsDir;
        private readonly Process process;
        private readonly StringBuilder log = new StringBuilder();

        public PlatformFixture()
        {
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            JobsDir = Path.Combine(work, "jobs");
            Directory.CreateDirectory(JobsDir);
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.exe"))
            {
                WorkingDirectory = work,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            Assert.True(WaitFor("platform listening"), Log);
        }

        public string Log
        {
            get { lock (log) return log.ToString(); }
        }

        public bool WaitFor(string text)
        {
            for (int i = 0; i < 150 && !Log.Contains(text); i++)
                Thread.Sleep(100);
            return Log.Contains(text);
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public class PlatformTests : IClassFixture<PlatformFixture>
    {
        private readonly PlatformFixture platform;

        public PlatformTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        [Fact]
        public void Login_keeps_the_merchants_ticket_settings_and_sends_heartbeats()
        {
            new print_server().login("shop1", "pass1");

            Assert.Equal(1, print_server.ticket_setting_list.Count);
            Dictionary<string, object> setting = (Dictionary<string, object>)print_server.ticket_setting_list[0];
            Assert.Equal("127.0.0.1", setting["printer_ip"]);
            Assert.Equal(1, setting["renew_times"]);
            Assert.True(platform.WaitFor("heartbeat 10001_"), platform.Log);
        }

        [Fact]
        public void Login_with_a_wrong_password_is_refused_and_opens_no_socket()
        {
            int connected = Regex.Matches(platform.Log, "terminal connected").Count;

            new print_server().login("shop2", "wrong");

            Assert.True(platform.WaitFor("refused: wrong username or password"), platform.Log);
            Thread.Sleep(2500);
            Assert.Equal(connected, Regex.Matches(platform.Log, "terminal connected").Count);
        }
    }
}
