/*
 * Drives print_server as a browser and page script would: IObjectSafety negotiation and a call,
 * then ZPL printing to a named and to the default printer, checked against the spool folder and
 * the log.
 */
using System;
using System.IO;
using System.Text;
using print_acx;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace print_acx.Tests
{
    public class ControlTests
    {
        const int S_OK = 0;
        /// <summary>
        /// unchecked lets 0x80004002 wrap to the negative int that HRESULTs use.
        /// </summary>
        const int E_NOINTERFACE = unchecked((int)0x80004002);

        [Fact]
        public void Browser_negotiates_safety_then_calls_GetStr()
        {
            print_server control = new print_server();
            IObjectSafety safety = control;
            int supported = 0, enabled = 0;

            Guid iid = new Guid("00020400-0000-0000-C000-000000000046");
            Assert.Equal(S_OK, safety.GetInterfaceSafetyOptions(ref iid, ref supported, ref enabled));
            // 3 is both safety bits; for IDispatch only bit 1, safe for untrusted callers, is
            // enabled.
            Assert.Equal(3, supported);
            Assert.Equal(1, enabled);
            Assert.Equal(S_OK, safety.SetInterfaceSafetyOptions(ref iid, 1, 1));

            // For IPersistStream only bit 2, safe for untrusted data, is enabled, so enabling
            // scripting safety on it must fail.
            iid = new Guid("00000109-0000-0000-C000-000000000046");
            Assert.Equal(S_OK, safety.GetInterfaceSafetyOptions(ref iid, ref supported, ref enabled));
            Assert.Equal(2, enabled);
            Assert.NotEqual(S_OK, safety.SetInterfaceSafetyOptions(ref iid, 1, 1));

            iid = Guid.NewGuid();
            Assert.Equal(E_NOINTERFACE, safety.GetInterfaceSafetyOptions(ref iid, ref supported, ref enabled));
            Assert.Equal(E_NOINTERFACE, safety.SetInterfaceSafetyOptions(ref iid, 1, 1));

            Assert.Equal("这是从ActiveX传过来的值", control.GetStr());
        }

        [Fact]
        public void Zpl_label_is_spooled_byte_for_byte_on_the_named_printer_and_logged()
        {
            string spool = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(spool, "zebra"));
            Directory.CreateDirectory(Path.Combine(spool, "office"));
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", spool);
            Environment.SetEnvironmentVariable("WINSPOOL_DEFAULT", "zebra");
            string zpl = "^XA^FO50,50^A0N,40,40^FD价格 " + Guid.NewGuid() + "^FS^XZ";

            // A result starting "0|" means success and "1|" failure; the job must land as doc1.prn
            // in office's folder with the exact Encoding.Default bytes.
            Assert.StartsWith("0|", new print_server().zpl_print("office", zpl));
            Assert.Equal(Encoding.Default.GetBytes(zpl), File.ReadAllBytes(Path.Combine(spool, "office", "doc1.prn")));
            // An empty name falls back to WINSPOOL_DEFAULT, here zebra.
            Assert.StartsWith("0|", new print_server().zpl_print("", zpl));
            Assert.Single(Directory.GetFiles(Path.Combine(spool, "zebra")));
            string log = Path.Combine(Path.GetDirectoryName(typeof(print_server).Assembly.Location), "Log", "Print_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains(zpl, File.ReadAllText(log));

            Environment.SetEnvironmentVariable("WINSPOOL_DEFAULT", null);
            // With no default printer the same call fails and zebra's folder still holds one file.
            Assert.StartsWith("1|", new print_server().zpl_print("", zpl));
            Assert.Single(Directory.GetFiles(Path.Combine(spool, "zebra")));
        }
    }
}
