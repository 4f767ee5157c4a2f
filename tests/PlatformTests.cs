using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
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
            // Lines arrive on another thread, so appends and Log reads share the lock.
            process.OutputDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // The log so far is the failure message, showing what the platform printed before
            // giving up.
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

        /// <summary>What the receipt printer at 127.0.0.1:9100 receives in one connection while send runs.</summary>
        static string Print(Action send)
        {
            // Port 9100 is fixed and listening starts before send, so a print triggered by send
            // finds it ready.
            TcpListener printer = new TcpListener(IPAddress.Loopback, 9100);
            printer.Start();
            try
            {
                send();
                // Takes one connection and reads until the sender closes it, so the result is all
                // that connection carried.
                var accept = printer.AcceptTcpClientAsync();
                Assert.True(accept.Wait(20000), "nothing was printed");
                using (TcpClient client = accept.Result)
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.Default))
                    return reader.ReadToEnd();
            }
            finally
            {
                printer.Stop();
            }
        }

        [Fact]
        public void Login_keeps_the_merchants_ticket_settings_and_sends_heartbeats()
        {
            new print_server().login("shop1", "pass1");

            Dictionary<string, object> setting = (Dictionary<string, object>)Assert.Single(print_server.ticket_setting_list);
            Assert.Equal("127.0.0.1", setting["printer_ip"]);
            // The value must be a boxed int: a boxed long 1 would not compare equal to 1.
            Assert.Equal(1, setting["renew_times"]);
            Assert.True(platform.WaitFor("heartbeat 10001_"), platform.Log);
        }

        [Fact]
        public void Login_with_a_wrong_password_is_refused_and_opens_no_socket()
        {
            // The log is shared by every test in the class, so only connections after this point
            // count.
            int connected = Regex.Matches(platform.Log, "terminal connected").Count;

            new print_server().login("shop2", "wrong");

            Assert.True(platform.WaitFor("refused: wrong username or password"), platform.Log);
            // The extra 2.5 s gives a late socket time to show up as a new terminal connected
            // line.
            Thread.Sleep(2500);
            Assert.Equal(connected, Regex.Matches(platform.Log, "terminal connected").Count);
        }

        [Fact]
        public void Pushed_job_is_printed_renew_times_on_each_named_printer()
        {
            new print_server().login("shop2", "pass2");

            string received = Print(() =>
            {
                // Written outside the merchant folder then moved in, so the platform's 500 ms scan
                // never reads half a job.
                string job = Path.Combine(platform.JobsDir, "job.tmp");
                File.WriteAllText(job, "[{\"print_type\":1,\"renew_times\":2,\"ready_print\":{\"\":[\"nowhere\"],\"127.0.0.1\":[\"Receipt 42\",\"Total 9.90\"]}}]");
                Directory.CreateDirectory(Path.Combine(platform.JobsDir, "10002"));
                File.Move(job, Path.Combine(platform.JobsDir, "10002", "job1.json"));
            });

            Assert.Equal("Receipt 42\nTotal 9.90\nReceipt 42\nTotal 9.90\n", received);
        }

        [Fact]
        public void Cashier_report_is_printed_on_the_printer_at_ip_address()
        {
            Func<bool> printCashier = () => new print_server().print_cashier(1, "127.0.0.1", "Main Street", null,
                new JArray("card 12.00", "cash 3.50"), "no remark", new JObject { { "cashier", "Li" } }, "shift 1", "2026-12-18", "total 15.50");
            string received = Print(() => Assert.True(printCashier()));

            // Expected order: address, date, the JSON object indented, shift, each array line,
            // remark, total; CRLF is turned into \n first.
            Assert.Equal("Main Street\n2026-12-18\n{\n  \"cashier\": \"Li\"\n}\nshift 1\ncard 12.00\ncash 3.50\nno remark\ntotal 15.50\n",
                received.Replace("\r\n", "\n"));
            // Print has stopped the listener, so the same call must now report false.
            Assert.False(printCashier(), "no printer is listening");
        }
    }
}
