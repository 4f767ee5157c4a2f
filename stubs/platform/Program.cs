// Stand-in for the payment platform that print_acx logs in to; not the platform itself.
// HTTP at the platform_url setting: checks appkey and sign of the form POST, answers
// xd.merchant.auth.login from merchants.json. TCP on 127.0.0.1:21580: answers each terminal's
// heartbeat "<merchant_id>_<time>@" with "SOCKET_CONNECTION_KEEP@", and pushes every file put
// into <jobs_dir>/<merchant_id>/ to that merchant's terminals as its text followed by '@',
// then removes the file. Everything it receives is logged to the console.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace platform
{
    class Program
    {
        static readonly string Url = ConfigurationManager.AppSettings["platform_url"];
        static readonly string AppKey = ConfigurationManager.AppSettings["appkey"];
        static readonly string Secret = ConfigurationManager.AppSettings["secret"];
        static readonly string JobsDir = ConfigurationManager.AppSettings["jobs_dir"];
        static readonly Dictionary<Socket, string> terminals = new Dictionary<Socket, string>();

        static void Main()
        {
            HttpListener http = new HttpListener();
            http.Prefixes.Add(Url.TrimEnd('/') + "/");
            http.Start();
            TcpListener push = new TcpListener(IPAddress.Loopback, 21580);
            push.Start();
            Start(() =>
            {
                while (true)
                {
                    Socket terminal = push.AcceptSocket();
                    Start(() => Terminal(terminal));
                }
            });
            Start(PushJobs);
            Console.WriteLine("platform listening at {0} and 127.0.0.1:21580", Url);

            while (true)
            {
                HttpListenerContext context = http.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.ASCII).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(Answer(body).ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        static void Start(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        /// <summary>Always answered with HTTP 200: refusals are told by return_code.</summary>
        static JObject Answer(string body)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (string pair in body.Split('&').Where(pair => pair.IndexOf('=') > 0))
                p[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
            string method = Value(p, "method"), username = Value(p, "username");
            Console.WriteLine("request {0} username={1}", method, username);

            if (Value(p, "appkey") != AppKey || Uri.UnescapeDataString(Value(p, "sign")) != Sign(p))
                return Refuse(1001, "invalid appkey or sign");
            if (method != "xd.merchant.auth.login")
                return Refuse(1002, "unknown method " + method);
            JObject merchant = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "merchants.json")))
                .OfType<JObject>().FirstOrDefault(m => (string)m["username"] == username && (string)m["password"] == Value(p, "password"));
            if (merchant == null)
                return Refuse(1003, "wrong username or password");
            Console.WriteLine("login ok: merchant_id={0}", merchant["merchant_id"]);
            return new JObject
            {
                { "return_code", 0 },
                { "data", new JObject { { "merchant_id", merchant["merchant_id"] }, { "ticket_setting_list", merchant["ticket_setting_list"] } } }
            };
        }

        static string Value(Dictionary<string, string> p, string name)
        {
            string value;
            return p.TryGetValue(name, out value) ? value : string.Empty;
        }

        static JObject Refuse(int code, string message)
        {
            Console.WriteLine("refused: {0}", message);
            return new JObject { { "return_code", code }, { "return_msg", message } };
        }

        /// <summary>
        /// The signed text: every parameter but sign in ascending ordinal name order, name=value
        /// joined by '&', spaces as %20; the escaped base URL followed by that text escaped.
        /// </summary>
        static string Sign(Dictionary<string, string> p)
        {
            string text = string.Join("&", p.Where(kv => kv.Key != "sign").OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => kv.Key + "=" + kv.Value)).Replace(" ", "%20");
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(Uri.EscapeDataString(Url) + Uri.EscapeDataString(text))));
        }

        static void Terminal(Socket terminal)
        {
            Console.WriteLine("terminal connected from {0}", terminal.RemoteEndPoint);
            byte[] buffer = new byte[1024];
            string pending = string.Empty;
            int len;
            try
            {
                while ((len = terminal.Receive(buffer)) > 0)
                {
                    pending += Encoding.ASCII.GetString(buffer, 0, len);
                    for (int end; (end = pending.IndexOf('@')) >= 0; pending = pending.Substring(end + 1))
                    {
                        string heartbeat = pending.Substring(0, end);
                        Console.WriteLine("heartbeat {0}", heartbeat);
                        lock (terminals)
                            terminals[terminal] = heartbeat.Split('_')[0];
                        Send(terminal, "SOCKET_CONNECTION_KEEP@");
                    }
                }
            }
            catch (SocketException)
            {
            }
            lock (terminals)
                terminals.Remove(terminal);
            terminal.Close();
            Console.WriteLine("terminal disconnected");
        }

        static void Send(Socket terminal, string text)
        {
            try
            {
                lock (terminal)
                    terminal.Send(Encoding.Default.GetBytes(text));
            }
            catch (Exception)
            {
            }
        }

        static void PushJobs()
        {
            while (true)
            {
                Thread.Sleep(500);
                KeyValuePair<Socket, string>[] connected;
                lock (terminals)
                    connected = terminals.ToArray();
                foreach (string merchantId in connected.Select(kv => kv.Value).Where(id => id != string.Empty).Distinct())
                {
                    string dir = Path.Combine(JobsDir, merchantId);
                    if (!Directory.Exists(dir))
                        continue;
                    foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string job = File.ReadAllText(file);
                        foreach (KeyValuePair<Socket, string> kv in connected.Where(kv => kv.Value == merchantId))
                            Send(kv.Key, job + "@");
                        File.Delete(file);
                        Console.WriteLine("pushed {0} to merchant_id={1}", Path.GetFileName(file), merchantId);
                    }
                }
            }
        }
    }
}
