/*
 * Sends one block of bytes, repeated times copies, over a fresh TCP connection to the given IPv4
 * address and port. It returns true after the send, or logs the error and returns false on any
 * exception.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zalvorio.utils
{
    class api_util
    {
        public static bool SendSocketMsg(string ip, Int32 port, Int32 times, byte[] data)
        {
            try
            {
                byte[] sendData;

                // With times of 1 the data is copied as is; otherwise byteMerger concatenates the
                // copies, so 10 bytes with times 3 give 30 bytes.
                if (times == 1)
                {
                    sendData = new byte[data.Length];
                    Array.Copy(data, 0, sendData, 0, data.Length);
                }
                else
                {
                    sendData = new byte[data.Length * times];
                    byte[][] timesData = new byte[times][];

                    for (int i = 0; i < times; i++)
                    {
                        timesData[i] = data;
                    }
                    Array.Copy(PrinterCmdUtils.byteMerger(timesData), 0, sendData, 0, PrinterCmdUtils.byteMerger(timesData).Length);
                }

                //声明一个Socket  
                using (Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    //得到打印机的EndPoint  
                    IPAddress serverIP = IPAddress.Parse(ip);
                    IPEndPoint endPoint = new IPEndPoint(serverIP, port);

                    //操作Socket  
                    clientSocket.Connect(endPoint);
                    clientSocket.Send(sendData);
                    clientSocket.Close();
                }
                // true only means Send returned without an exception, not that the device
                // processed the bytes.
                return true;
            }
            catch (Exception ex)
            {
                ZebraPrinterHelper.WriteLog("打印指令发送失败 " + ip + ":" + port + " " + ex.Message, LogType.Print);
                return false;
            }
        }
    }
}
