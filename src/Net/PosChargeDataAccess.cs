/*
 * Posts a signed request string to the platform and passes the response text to a subscriber.
 * Callers get the single shared instance through CurrentDataAccess, set OnDataLoadCompleted, then
 * call GetDataFromSyncNet with a full URL; the URL's query part becomes the form-encoded POST
 * body. The call is synchronous, so the delegate runs on the calling thread before the method
 * returns. Errors are shown in a message box and written to a temp file rather than thrown.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Zalvorio.Common;

namespace Zalvorio.Net
{
    /// <summary>
    /// 一码付数据访问类_1.0.0
    /// </summary>
    public class PosChargeDataAccess
    {
        /// <summary>
        /// 同步并返回
        /// </summary>
        /// <param name="resultData"></param>
        public delegate void DataLoadCompleted(string resultData);
        /// <summary>
        /// 订阅通知
        /// </summary>
        public DataLoadCompleted OnDataLoadCompleted;

        /// <summary>
        /// Holds the request only during one call and is cleared after a response has been read.
        /// </summary>
        private HttpWebRequest _wr;

        public ManualResetEvent AllDone = new ManualResetEvent(false);

        private PosChargeDataAccess()
        {
        }

        static PosChargeDataAccess _instance = null;

        /// <summary>
        /// 请求的Url PosChargeApi对象字符串
        /// </summary>
        private string _postData = "";

        /// <summary>
        /// 1.0.0 当前数据读取操作实例类
        /// </summary>
        public static PosChargeDataAccess CurrentDataAccess
        {
            get
            {
                // Created on first access and reused after that for the life of the process.
                if (_instance == null)
                {
                    _instance = new PosChargeDataAccess();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 从数据同步接口获取数据，数据加载完成后需调用回调方法
        /// </summary>
        /// <param name="postData"></param>
        public void GetDataFromSyncNet(string postData)
        {
            // Null or empty input returns at once, without touching the cursor or calling the
            // subscriber.
            if (string.IsNullOrEmpty(postData))
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            //数据不为空 获取数据同步接口返回数据
            try
            {
                _postData = postData;

                // Everything after the first '?' is sent as the ASCII body. Without a '?', IndexOf
                // returns -1, the whole string becomes the body, and the Substring(0, -1) below
                // throws; the general catch then reports it.
                byte[] bs = Encoding.ASCII.GetBytes(_postData.Substring(_postData.IndexOf("?") + 1));

                // Only https URLs install the certificate callback and use HTTP/1.0. The callback
                // is set process-wide, so it also applies to later HTTPS requests.
                if (_postData.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    //证书校验
                    ServicePointManager.ServerCertificateValidationCallback =
                                new RemoteCertificateValidationCallback(CheckValidationResult);

                    _wr =
                        WebRequest.Create(_postData.Substring(0, _postData.IndexOf("?"))) as HttpWebRequest;

                    _wr.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    _wr =
                        WebRequest.Create(_postData.Substring(0, _postData.IndexOf("?"))) as HttpWebRequest;
                }

                _wr.Method = "POST";
                // Must equal the number of bytes written to the request stream below.
                _wr.ContentLength = bs.Length;
                _wr.ContentType = "application/x-www-form-urlencoded";
                // The call blocks the UI thread until the server replies or 10 s have passed.
                _wr.Timeout = 10 * 1000;
                _wr.KeepAlive = false;
                _wr.Accept = @"image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
                _wr.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727)";

                using (Stream reqStream = _wr.GetRequestStream())
                {
                    reqStream.Write(bs, 0, bs.Length);
                    reqStream.Close();//关闭请求流
                }

                using (HttpWebResponse response = _wr.GetResponse() as HttpWebResponse)
                {
                    // Only a 200 reply is read and other statuses are closed silently; GetResponse
                    // itself throws WebException for most error statuses, which lands in the first
                    // catch.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream respStream = response.GetResponseStream())
                        {
                            using (StreamReader stReader = new StreamReader(respStream, Encoding.UTF8))
                            {
                                string res = stReader.ReadToEnd();

                                // The subscriber is called only for a non-empty body, so an empty
                                // 200 reply produces no callback.
                                if (!string.IsNullOrEmpty(res) && OnDataLoadCompleted != null)
                                {
                                    OnDataLoadCompleted(res);
                                }

                                stReader.Close();
                            }
                        }
                    }

                    response.Close();
                    _wr = null;
                }
            }
            catch (WebException ex)
            {
                // Each failure shows the message and stack trace, then overwrites Error_Info.txt
                // in the temp folder, so only the latest error is kept.
                MessageBox.Show(string.Format("{0}-{1}", ex.Message, ex.StackTrace));
                string path = Path.Combine(Path.GetTempPath(), "Error_Info.txt");
                File.WriteAllText(path, string.Format("{0}-{1}", ex.Message, ex.StackTrace), Encoding.Default);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}-{1}", ex.Message, ex.StackTrace));
                string path = Path.Combine(Path.GetTempPath(), "Error_Info.txt");
                File.WriteAllText(path, string.Format("{0}-{1}", ex.Message, ex.StackTrace), Encoding.Default);
            }
            finally
            {
                // Restores the normal cursor on every path after the wait cursor was set,
                // including failures.
                Cursor.Current = Cursors.Default;
            }
        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate,
                                                  X509Chain chain, SslPolicyErrors errors)
        {
            // A server certificate is accepted only when no chain, name or availability error was
            // reported.
            return errors == SslPolicyErrors.None;
        }
    }
}
