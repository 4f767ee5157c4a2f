/*
 * Exposes an ActiveX printing object that script can call to send ZPL to a named printer or, after
 * login, to receive print jobs pushed by a server. login signs its request parameters and hands
 * them to the data-access layer. On success, OnLoginDataLoadCompleted stores merchant_id and the
 * ticket settings and starts the one background thread that runs startSocket. That thread
 * reconnects in a loop, and each connection runs communicate: it starts send_data to write a
 * heartbeat every three seconds while it reads '@'-terminated messages. Each message is parsed as
 * a JSON array of jobs, and print sends each job's lines to the printer address given by its JSON
 * key.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Collections;
using System.Configuration;
using Zalvorio.Net;
using Zalvorio.Common;
using Zalvorio.utils;

namespace print_acx
{
    /// <summary>
    /// The fixed GUID gives the class a stable COM class identity for registration.
    /// </summary>
    [GuidAttribute("0b6ed426-9e67-4cf3-99da-8a346a98e5c6")]
    public class print_server : IObjectSafety
    {
        /// <summary>
        /// The single connection thread; it is started only while this is null, so repeated logins
        /// never start a second reconnect loop.
        /// </summary>
        private Thread t;
        private Dictionary<string, object> dic;
        /// <summary>
        /// Set at the first successful login from the socket_ip app setting, or from
        /// PosChargeApi.Socket_Ip_Pro when that setting is absent.
        /// </summary>
        private IPAddress ip;
        /// <summary>
        /// Replaced on every reconnect in startSocket and shared by communicate, Receive and the
        /// send_data thread.
        /// </summary>
        private Socket clientSocket;
        /// <summary>
        /// Static, so it is shared by every instance; it holds data.ticket_setting_list from the
        /// login response, or null when that entry is not an ArrayList.
        /// </summary>
        public static ArrayList ticket_setting_list;
        #region  IObjectSafety实现
        //自定义接口GUID
        private const string _IID_IDispatch = "{00020400-0000-0000-c000-000000000046}";
        private const string _IID_IDispatchEx = "{a6ef9860-c720-11d0-9337-00a0c90dcaa9}";
        private const string _IID_IPersistStorage = "{0000010a-0000-0000-c000-000000000046}";
        private const string _IID_IPersistStream = "{00000109-0000-0000-c000-000000000046}";
        private const string _IID_IPersistPropertyBag = "{37d84f60-42cb-11ce-8135-00aa004bb851}";
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        private const Int32 S_OK = 0;
        private const Int32 E_FAIL = unchecked((Int32)0x80004005);
        private const Int32 E_NOINTERFACE = unchecked((Int32)0x80004002);
        /// <summary>
        /// Neither flag is changed anywhere here, so every supported interface reports its safety
        /// option as enabled.
        /// </summary>
        private bool _fSafeForScripting = true;
        private bool _fSafeForInitializing = true;
        /// <summary>
        /// Reports both flags as supported for any interface, then enables the caller flag for the
        /// dispatch interfaces and the data flag for the persistence interfaces. riid is matched as
        /// a braced lowercase string, the same format as the constants.
        /// </summary>
        public int GetInterfaceSafetyOptions(ref Guid riid,
                                        ref int pdwSupportedOptions,
                                        ref int pdwEnabledOptions)
        {
            int Rslt = E_FAIL;

            string strGUID = riid.ToString("B");
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER |
                                  INTERFACESAFE_FOR_UNTRUSTED_DATA;
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;

                    if (_fSafeForScripting == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;

                    break;

                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;

                    if (_fSafeForInitializing == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                    break;

                default:
                    // For unknown interfaces pdwEnabledOptions is left as it was passed in.
                    Rslt = E_NOINTERFACE;
                    break;
            }

            return Rslt;
        }

        /// <summary>
        /// Accepts only when the masked options equal exactly the one flag allowed for that
        /// interface group. For example, a mask of 3 with options of 3 gives 3, not 1, so IDispatch
        /// gets E_FAIL.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid,
                                            int dwOptionSetMask,
                                            int dwEnabledOptions)
        {
            int Rslt = E_FAIL;
            string strGUID = riid.ToString("B");

            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) &&
                                  (_fSafeForScripting == true))
                        Rslt = S_OK;
                    break;

                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA) &&
                                  (_fSafeForInitializing == true))
                        Rslt = S_OK;
                    break;

                default:
                    Rslt = E_NOINTERFACE;
                    break;
            }

            return Rslt;
        }

        #endregion IObjectSafety

        /// <summary>
        /// Empty until a successful login sets it, so the first login call sends an empty
        /// merchant_id; send_data also reads it for each heartbeat.
        /// </summary>
        private string merchant_id = string.Empty;
        private string user_id = string.Empty;
        #region 对外接口开放
        /// <summary>
        /// 测试接口
        /// </summary>
        public string GetStr()
        {
            return "这是从ActiveX传过来的值";
        }
        /// <summary>
        /// 打印ZPL格式的
        /// </summary>
        public string zpl_print(object printerName, object inParams)
        {
            // Returns "0|…" followed by the printer name and payload on success, "1|…" on failure,
            // or the exception message if anything in the try throws.
            string returnstr = string.Empty;
            string title = string.Empty;
            // Logging is fixed on, so every call writes start, payload, result and end entries to
            // the print log.
            bool isWriteLog = true;
            bool result = false;
            // Convert.ToString turns null into an empty string, so a null or empty printerName
            // falls back to the default printer.
            string prnName = string.IsNullOrEmpty(Convert.ToString(printerName)) ? ZebraPrinterHelper.GetDefaultPrinter() : printerName.ToString();

            string that_param = inParams.ToString();

            try
            {

                // Only the log entries depend on the payload being non-empty; printing is
                // attempted either way.
                if (!string.IsNullOrEmpty(that_param))
                {
                    if (isWriteLog)
                    {
                        ZebraPrinterHelper.WriteLog("New Printer Task Starting..................." + prnName, LogType.Print);
                        ZebraPrinterHelper.WriteLog("PrinterName=" + prnName, LogType.Print);
                        ZebraPrinterHelper.WriteLog(that_param, LogType.Print);
                    }
                }
                result = ZebraPrinterHelper.PrintWithDRV(that_param, prnName, isWriteLog);

                if (result)
                    returnstr = "0|打印指令发送成功！！！！\r\n" + prnName + "\r\n" + that_param;
                else
                    returnstr = "1|打印指令发送失败********";

                if (isWriteLog)
                {
                    ZebraPrinterHelper.WriteLog(returnstr, LogType.Print);
                }
            }
            catch (Exception ex)
            {
                returnstr = ex.Message;
            }
            finally
            {
                if (isWriteLog)
                {
                    ZebraPrinterHelper.WriteLog("New Printer Task End!!!!!!!!!!!!!!!!!!!!!", LogType.Print);
                }
            }
            return returnstr;

        }
        /// <summary>
        /// 启动Socket连接
        /// </summary>
        private void startSocket()
        {
            // Runs for the life of the thread. Each pass builds a new socket, waits a second and
            // connects. A failed connect closes that socket and retries, while a successful one
            // blocks in communicate until the connection ends.
            while (true)
            {
                try
                {
                    clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // With ten-second timeouts, a silent server surfaces as an exception in
                    // Receive or Send, which ends communicate and leads to a reconnect.
                    clientSocket.ReceiveTimeout = 10 * 1000;
                    clientSocket.SendTimeout = 10 * 1000;
                    // The one-second pause also throttles reconnect attempts while the server is
                    // unreachable.
                    Thread.Sleep(1000);
                    clientSocket.Connect(new IPEndPoint(ip, PosChargeApi.Socket_Port));
                }
                catch (Exception)
                {
                    clientSocket.Close();
                    continue;
                }
                communicate();
            }
        }
        /// <summary>
        /// 接收服务端数据
        /// </summary>
        private String Receive()
        {
            // Reads 1024-byte chunks until a read returns 0 bytes, or until a chunk shorter than
            // the buffer leaves the text ending in '@'. A full 1024-byte chunk always triggers
            // another read, even when it ends in '@'.
            string result = string.Empty;
            byte[] buffer;
            int len;
            do
            {
                buffer = new byte[1024];
                len = clientSocket.Receive(buffer, buffer.Length, System.Net.Sockets.SocketFlags.None);
                if (len > 0)
                {
                    // Bytes are decoded with Encoding.Default, the same encoding print uses to
                    // turn job lines back into bytes.
                    string msg = System.Text.Encoding.Default.GetString(buffer, 0, len);
                    result += msg;
                }
            } while (len > 0 && (len >= buffer.Length || !result.EndsWith("@")));
            return result;
        }
        /// <summary>
        /// 与服务端通讯
        /// </summary>
        private void communicate()
        {
            // Starts the heartbeat sender, then loops reading messages. An empty read, or any
            // parse or socket error, aborts the sender and closes the socket, and returning lets
            // startSocket reconnect.
            Thread ctThread = null;
            try
            {
                ctThread = new Thread(send_data);
                ctThread.Start();
            }
            catch (Exception)
            {
                ctThread.Abort();
                clientSocket.Shutdown(SocketShutdown.Both);
                clientSocket.Close();
                return;
            }

            while (true)
            {
                try
                {
                    string recMsg = Receive();
                    // Receive returns an empty string only when its first read gets 0 bytes,
                    // meaning the server closed the connection.
                    if (recMsg.Length < 1)
                    {
                        ctThread.Abort();
                        clientSocket.Shutdown(SocketShutdown.Both);
                        clientSocket.Close();
                        break;
                    }
                    // One read can hold several messages. Splitting "A@B@" yields "A", "B" and a
                    // trailing empty string, and the empty string is skipped along with the
                    // keep-alive marker.
                    foreach (string str in recMsg.Split('@'))
                    {
                        if (str != "SOCKET_CONNECTION_KEEP" && str != string.Empty)
                        {
                            // Each message must be a JSON array whose items carry print_type,
                            // renew_times and ready_print; a missing or non-numeric field throws
                            // and drops the connection.
                            JArray recData = JArray.Parse(str);
                            for (int i = 0; i < recData.Count; i++)
                            {
                                print((int)recData[i]["print_type"], (int)recData[i]["renew_times"], recData[i]["ready_print"]);
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    ctThread.Abort();
                    clientSocket.Shutdown(SocketShutdown.Both);
                    clientSocket.Close();
                    break;
                }
            }
        }
        /// <summary>
        /// 发送连接信息
        /// </summary>
        public void send_data()
        {
            try
            {
                while (true)
                {
                    // The first heartbeat goes out only after the first three-second sleep. Any
                    // send failure ends this loop without a log entry.
                    Thread.Sleep(3000);
                    // The heartbeat text is "<merchant_id>_<current time>@". ASCII encoding
                    // replaces any non-ASCII character in it with '?'.
                    string sendStr = string.Format("{0}_{1}@", merchant_id, DateTime.Now);
                    clientSocket.Send(ASCIIEncoding.ASCII.GetBytes(sendStr));
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 打印入口
        /// </summary>
        public void print(int print_type, int renew_times, JToken readyPrint)
        {
            // readyPrint is read as an object that maps a printer address to an array of text
            // lines. Each non-empty key gets its lines joined with "\n" and sent renew_times times
            // over one connection. For example, lines ["A","B"] with renew_times 2 send
            // "A\nB\nA\nB\n".
            JObject readyObj = readyPrint as JObject;
            var e = readyObj.GetEnumerator();
            while (e.MoveNext())
            {
                var readyItems = e.Current;
                if (readyItems.Key != string.Empty)
                {
                    var items = readyItems.Value;
                    StringBuilder lines = new StringBuilder();
                    foreach (JToken line in items)
                    {
                        lines.Append((string)line).Append("\n");
                    }
                    // SendSocketMsg catches its own errors and returns false, so one unreachable
                    // printer does not stop the remaining keys.
                    api_util.SendSocketMsg(readyItems.Key, 9100, renew_times, Encoding.Default.GetBytes(lines.ToString()));
                }
            }
        }

        /// <summary>
        /// 打印入口，收银员报表格式
        /// </summary>
        public bool print_cashier(int print_type, string ip_address, string back_name, JToken readyPrint, JArray work_cashier_info, JToken payment_remark, JToken cashier_info, JToken work_info, string work_date, string print_content)
        {
            // Builds a fixed report layout, one entry per line: back_name, work_date,
            // cashier_info, work_info, each work_cashier_info item, payment_remark, then
            // print_content. It sends the report once and returns whether the send succeeded.
            StringBuilder lines = new StringBuilder();
            lines.Append(back_name).Append("\n").Append(work_date).Append("\n");
            lines.Append(cashier_info).Append("\n").Append(work_info).Append("\n");
            foreach (JToken item in work_cashier_info)
            {
                lines.Append(item).Append("\n");
            }
            lines.Append(payment_remark).Append("\n").Append(print_content).Append("\n");
            return api_util.SendSocketMsg(ip_address, 9100, 1, Encoding.Default.GetBytes(lines.ToString()));
        }

        /// <summary>
        /// Signs the login parameters into a request string with Sha1Sign. It registers
        /// OnLoginDataLoadCompleted before calling GetDataFromSyncNet, so the handler is in place
        /// when data arrives; assigning it replaces any earlier callback on the shared
        /// CurrentDataAccess.
        /// </summary>
        public void login(string userid, string userpw)
        {

            PosChargeDataAccess mda = PosChargeDataAccess.CurrentDataAccess;
            List<RequestParam> paramList = new List<RequestParam>();
            paramList.Add(new RequestParam("method", "xd.merchant.auth.login"));
            paramList.Add(new RequestParam("merchant_id", merchant_id));
            paramList.Add(new RequestParam("username", userid));
            paramList.Add(new RequestParam("password", userpw));
            // The version comes from ApiVersionDict, so this method name must exist as a key there
            // or the lookup throws.
            paramList.Add(new RequestParam("api_version", ApiVersionDict.GetApiVersion("xd.merchant.auth.login")));
            Sha1Sign sign = new Sha1Sign(0);
            string sNetCalUrl = sign.GetRequestString(paramList);
            mda.OnDataLoadCompleted = new PosChargeDataAccess.DataLoadCompleted(OnLoginDataLoadCompleted);
            mda.GetDataFromSyncNet(sNetCalUrl);
        }

        private void OnLoginDataLoadCompleted(string result)
        {
            // A null or empty result is ignored. A return_code of 0 stores the data fields and
            // starts the connection thread once, and any other code leaves all state unchanged.
            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    dic = JsonToDictionary(result);
                    int status = int.Parse(dic["return_code"].ToString());

                    if (status == 0)
                    {
                        // The cast throws if data is not a nested object, and that exception is
                        // rethrown below with only its message.
                        Dictionary<string, object> dataDic = (Dictionary<string, object>)dic["data"];
                        ticket_setting_list = dataDic["ticket_setting_list"] as ArrayList;
                        merchant_id = dataDic["merchant_id"].ToString();

                        // After the first start, later successful logins only refresh merchant_id
                        // and the ticket settings, and the running heartbeat picks up the new
                        // merchant_id on its next send.
                        if (t == null)
                        {
                            // The ?? applies only when the setting is missing; an empty value
                            // reaches IPAddress.Parse and throws.
                            ip = IPAddress.Parse(ConfigurationManager.AppSettings["socket_ip"] ?? PosChargeApi.Socket_Ip_Pro);
                            t = new Thread(startSocket);
                            t.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }
        /// <summary>
        /// 将Json转成词典
        /// </summary>
        static Dictionary<string, object> JsonToDictionary(string jsonData)
        {
            // Any deserialization failure is rethrown as a new Exception that carries only the
            // original message.
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            try
            {
                return jsSerializer.Deserialize<Dictionary<string, object>>(jsonData);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        #endregion 对外接口开放
    }
}
