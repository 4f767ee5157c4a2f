/*
 * Builds signed request URLs for the platform API. GetRequestString merges the caller's parameters
 * with the fixed set made in the constructor and a Unix timestamp. GetSha1Sign sorts them by name
 * and computes an HMAC-SHA1 over the escaped base URL plus the joined pairs, and the Base64 result
 * is added as the sign parameter. RequestParam holds one name/value pair: its ToString gives the
 * name=value text used for signing and for the query, and its CompareTo orders pairs by name. The
 * base URL chosen in the constructor feeds both the signed text and the returned URL.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Zalvorio.Common
{
    /// <summary>
    /// sha1参数
    /// </summary>
    public class Sha1Sign
    {
        /// <summary>
        /// Fixed at construction and appended to every request, after the caller's parameters and
        /// before the timestamp.
        /// </summary>
        private readonly List<RequestParam> _params = new List<RequestParam>();//请求参数

        private readonly string _strBaseUrl = "";
        private readonly DateTime _starttime = new DateTime(1970, 1, 1, 0, 0, 0, 0);//时间段

        public Sha1Sign(int netStatus)
        {
            _params.Add(new RequestParam("imsi", "573800027374894"));
            _params.Add(new RequestParam("imei","986948493872090"));
            // The nonce is drawn once here, so every request built by the same instance carries
            // the same nonce value.
            _params.Add(new RequestParam("nonce", Guid.NewGuid().ToString("N")));
            _params.Add(new RequestParam("appkey", "YOUR_APP_KEY"));
            _params.Add(new RequestParam("channel_id", "10001"));
            _params.Add(new RequestParam("deviceid","99D59480-04CD-4460-8929-EC27C4C19431"));

            // This base URL is part of the signed text. It must equal the address the request is
            // posted to, or the signature will not match. The platform_url setting replaces it.
            _strBaseUrl = ConfigurationManager.AppSettings["platform_url"] ?? ((netStatus == 1) ? ("https://api.pay.example/platform/api"):("http://203.0.113.36:8080/platform/api"));
        }

        private void Sort(int reverse, ref List<RequestParam> mParams)
        {
            var revers = new Reverser<RequestParam>(Convert.ToBoolean(reverse) ? Direction.Ascending : Direction.Descending);
            mParams.Sort(revers);
        }

        /// <summary>
        /// 获取签名
        /// </summary>
        /// <param name="mParams"></param>
        /// <returns></returns>
        public string GetSha1Sign(List<RequestParam> mParams)
        {
            // Passing 1 makes Convert.ToBoolean return true and selects Direction.Ascending.
            // Because List.Sort reorders in place, the caller's list (tList in GetRequestString)
            // keeps this order afterwards.
            Sort(1, ref mParams);
            var builder = new StringBuilder(128);
            foreach (RequestParam param in mParams)
            {
                if (builder.Length > 0)
                {
                    builder.Append("&");
                }
                builder.Append(param.ToString());
            }

            // Only spaces are percent-encoded at this point; every other character is left to
            // Uri.EscapeDataString below.
            builder = builder.Replace(" ", "%20");

            // The escaped base URL and escaped query are joined with no separator; for example,
            // a=1&b=2 is escaped to a%3D1%26b%3D2.
            string baseString = Uri.EscapeDataString(this._strBaseUrl) + Uri.EscapeDataString(builder.ToString());

            var sign = new HMACSHA1
            {
                Key = Encoding.UTF8.GetBytes("YOUR_HMAC_SECRET")
            };
            // The key and the text are both UTF-8 encoded, and the 20-byte digest becomes a
            // 28-character Base64 string.
            byte[] dataBuffer = Encoding.UTF8.GetBytes(baseString);
            byte[] hashBytes = sign.ComputeHash(dataBuffer);
            string encodeString = Convert.ToBase64String(hashBytes);
            return encodeString;
        }

        /// <summary>
        /// 获取请求数据签名
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public string GetRequestString(List<RequestParam> list)
        {
            // Null entries from the caller are dropped so that sorting and ToString never meet a
            // null.
            var tList = new List<RequestParam>();

            foreach (RequestParam param in list)
            {
                if (param != null)
                {
                    tList.Add(param);
                }
            }

            foreach (RequestParam param in this._params)
            {
                tList.Add(param);
            }

            // Whole seconds since the Unix epoch in UTC, rounded down: 90.7 elapsed seconds become
            // 90.
            TimeSpan ts = DateTime.UtcNow - _starttime;
            long timestamp = Convert.ToInt64(Math.Floor(ts.TotalSeconds));
            tList.Add(new RequestParam("timestamp", timestamp.ToString(CultureInfo.CurrentCulture)));

            string sign = GetSha1Sign(tList);
            // The sign is added after hashing, so it is not part of its own signed text. It is
            // escaped because Base64 output can contain +, / and =.
            tList.Add(new RequestParam("sign", Uri.EscapeDataString(sign)));

            var builder = new StringBuilder(194);

            foreach (RequestParam r in tList)
            {
                if (builder.Length > 0)
                {
                    builder.Append("&");
                }
                builder.Append(r.ToString());
            }

            // tList was sorted by GetSha1Sign, so the query lists the pairs in name order, with
            // sign last.
            return _strBaseUrl + "?" + builder;
        }
    }

    /// <summary>
    /// 请求参数
    /// </summary>
    public class RequestParam : IComparable<RequestParam>
    {
        private readonly string _name;
        private readonly string _value;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public RequestParam(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
        }

        ///<see cref="IComparable.CompareTo"/>
        public int CompareTo(RequestParam obj)
        {
            // Pairs are ordered by name alone, using ordinal comparison, so "Z" sorts before "a"
            // and values are ignored.
            return string.Compare(Name, obj.Name, StringComparison.Ordinal);
        }

        ///<see cref="object.Equals"/>
        public override bool Equals(object obj)
        {
            bool isEqually = false;

            if (obj != null && obj is RequestParam)
            {
                RequestParam tobj = obj as RequestParam;
                // Both name and value must match, which keeps Equals consistent with the
                // name=value hash below.
                if (_name.Equals(tobj._name) && _value.Equals(tobj._value))
                {
                    isEqually = true;
                }
            }
            return isEqually;
        }

        ///<see cref="object.GetHashCode"/>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        ///<see cref="object.ToString"/>
        public override string ToString()
        {
            // Name and value are joined without escaping; this same text is used for signing and
            // for the request string.
            return _name + "=" + _value;
        }
    }
}
