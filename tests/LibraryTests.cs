/*
 * Tests library helpers one at a time against fixed inputs: barcode round trips, the order and
 * timestamp of a signed platform request string, how a request to a silent server ends, name
 * sorting, device-info XML, SHA-1 hex and API version lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using com.google.zxing;
using Xunit;
using Zalvorio.Common;
using Zalvorio.Net;
using Zalvorio.utils;

namespace print_acx.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void Qr_code_decodes_to_what_was_encoded()
        {
            string text = "https://pay.example/o/42";
            Assert.Equal(text, QrcodeManager.DecodeQrCode(QrcodeManager.Encode(text, BarcodeFormat.QR_CODE, QrcodeManager.QrcodeSize.Mid)));
        }

        [Fact]
        public void Ean13_barcode_decodes_to_what_was_encoded()
        {
            // Its last digit 2 checks the first twelve: their weighted sum is 128, and 130 − 128 =
            // 2.
            Assert.Equal("6901234567892", QrcodeManager.DecodeEAN13(QrcodeManager.Encode("6901234567892", BarcodeFormat.EAN_13, QrcodeManager.QrcodeSize.Max)));
        }

        [Fact]
        public void Request_string_has_parameters_in_ascending_name_order_and_sign_last()
        {
            // The null entry must be skipped; appkey, channel_id, deviceid, imei, imsi, nonce and
            // timestamp are expected to be added by the signer.
            List<RequestParam> list = new List<RequestParam> { new RequestParam("username", "shop1"), null, new RequestParam("method", "xd.merchant.auth.login") };

            string request = new Sha1Sign(0).GetRequestString(list);

            Assert.StartsWith("http://127.0.0.1:18080/platform/api?", request);
            string[] names = request.Substring(request.IndexOf('?') + 1).Split('&').Select(p => p.Split('=')[0]).ToArray();
            // Names follow ascending ordinal order, as the platform's Sign recomputes them, while
            // sign itself comes after all of them.
            Assert.Equal(new[] { "appkey", "channel_id", "deviceid", "imei", "imsi", "method", "nonce", "timestamp", "username", "sign" }, names);
        }

        [Fact]
        public void Request_timestamp_is_unix_seconds_whatever_the_time_zone()
        {
            // TZ plus ClearCachedData makes a runtime that honours TZ reread the local zone, so a
            // timestamp built from local time would be eight hours off.
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            try
            {
                string request = new Sha1Sign(0).GetRequestString(new List<RequestParam>());

                long timestamp = long.Parse(request.Split('&').Single(p => p.StartsWith("timestamp=")).Substring(10));
                Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - timestamp, 0, 5);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void Request_to_a_server_that_never_answers_gives_up_with_an_error()
        {
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            string errorFile = Path.Combine(Path.GetTempPath(), "Error_Info.txt");
            File.Delete(errorFile);
            // The listener on a free port never accepts or answers, so the request can only end by
            // giving up; the background thread cannot keep the process alive.
            Thread request = new Thread(() => PosChargeDataAccess.CurrentDataAccess.GetDataFromSyncNet(
                "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/platform/api?method=x")) { IsBackground = true };
            request.Start();
            try
            {
                // The error is shown in a message box; close it as the user would.
                for (int i = 0; i < 300 && Application.OpenForms.Count == 0; i++)
                    Thread.Sleep(100);
                // After waiting up to 300 × 100 ms, exactly one form, the error message box, must
                // be open.
                Form message = Assert.Single(Application.OpenForms.Cast<Form>());
                // Close runs on the form's own thread through Invoke; the request thread must then
                // finish within five seconds and have written the error file.
                message.Invoke((Action)message.Close);
                Assert.True(request.Join(5000));
                Assert.True(File.Exists(errorFile));
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void Reverser_orders_by_name_descending_for_Descending()
        {
            List<RequestParam> list = new List<RequestParam> { new RequestParam("b", "1"), new RequestParam("c", "2"), new RequestParam("a", "3") };
            // Descending sorts by name from c down to a, and each value stays with its name.
            list.Sort(new Reverser<RequestParam>(Direction.Descending));
            Assert.Equal("c=2&b=1&a=3", string.Join("&", list));
        }

        [Fact]
        public void Device_info_xml_holds_each_setting_in_its_element()
        {
            // ColorDepth and StartPage keep their defaults of 24 and 1, and MarginTop appears only
            // in the full XML, not in the image string.
            DeviceInfo info = new DeviceInfo { DpiX = 300, DpiY = 200, MarginTop = 5, OutputFormat = DeviceInfo.GDIOutputFormat.PNG };

            XElement xml = XElement.Parse(info.GetDeviceInfo());
            Assert.Equal("24", xml.Element("ColorDepth").Value);
            Assert.Equal("300", xml.Element("DpiX").Value);
            Assert.Equal("5", xml.Element("MarginTop").Value);
            Assert.Equal("PNG", xml.Element("OutputFormat").Value);
            Assert.Equal("1", xml.Element("StartPage").Value);
            Assert.Equal("<DeviceInfo><StartPage>1</StartPage><EndPage>1</EndPage><OutputFormat>PNG</OutputFormat><DpiX>300</DpiX><DpiY>200</DpiY></DeviceInfo>",
                info.GetDeviceInfoForImage());
        }

        [Fact]
        public void Sha1_password_is_lower_case_hex()
        {
            Assert.Equal("a9d6c8324dd7c13bf798e82164c14c0bfe27f39f", Encrypt.GetSha1Password2("abc"));
        }

        [Fact]
        public void Api_version_is_known_for_login_only()
        {
            Assert.Equal("1", ApiVersionDict.GetApiVersion("xd.merchant.auth.login"));
            Assert.Throws<KeyNotFoundException>(() => ApiVersionDict.GetApiVersion("xd.unknown"));
        }
    }
}
