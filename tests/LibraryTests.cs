using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using com.google.zxing;
using Xunit;
using Zalvorio.Common;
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
            Assert.Equal("6901234567892", QrcodeManager.DecodeEAN13(QrcodeManager.Encode("6901234567892", BarcodeFormat.EAN_13, QrcodeManager.QrcodeSize.Max)));
        }

        [Fact]
        public void Request_string_has_parameters_in_ascending_name_order_and_sign_last()
        {
            List<RequestParam> list = new List<RequestParam> { new RequestParam("username", "shop1"), null, new RequestParam("method", "xd.merchant.auth.login") };

            string request = new Sha1Sign(0).GetRequestString(list);

            Assert.StartsWith("http://127.0.0.1:18080/platform/api?", request);
            string[] names = request.Substring(request.IndexOf('?') + 1).Split('&').Select(p => p.Split('=')[0]).ToArray();
            Assert.Equal(new[] { "appkey", "channel_id", "deviceid", "imei", "imsi", "method", "nonce", "timestamp", "username", "sign" }, names);
        }

        [Fact]
        public void Request_timestamp_is_unix_seconds_whatever_the_time_zone()
        {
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
        public void Reverser_orders_by_name_descending_for_Descending()
        {
            List<RequestParam> list = new List<RequestParam> { new RequestParam("b", "1"), new RequestParam("c", "2"), new RequestParam("a", "3") };
            list.Sort(new Reverser<RequestParam>(Direction.Descending));
            Assert.Equal("c=2&b=1&a=3", string.Join("&", list));
        }

        [Fact]
        public void Device_info_xml_holds_each_setting_in_its_element()
        {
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
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Encrypt.GetSha1Password2("abc"));
        }

        [Fact]
        public void Api_version_is_known_for_login_only()
        {
            Assert.Equal("1", ApiVersionDict.GetApiVersion("xd.merchant.auth.login"));
            Assert.Throws<KeyNotFoundException>(() => ApiVersionDict.GetApiVersion("xd.unknown"));
        }
    }
}
