/*
 * Joins byte arrays end to end: one pass sums their lengths to size the result, a second copies
 * each at a running offset, so {1,2} then {3} give {1,2,3}.
 */
using System;

namespace Zalvorio.utils
{
    public class PrinterCmdUtils
    {
        /// <summary>
        /// 将多个字节数组首尾相连合并为一个
        /// </summary>
        public static byte[] byteMerger(byte[][] byteList)
        {
            int length = 0;
            foreach (byte[] bytes in byteList)
            {
                length += bytes.Length;
            }
            byte[] result = new byte[length];
            int offset = 0;
            foreach (byte[] bytes in byteList)
            {
                Array.Copy(bytes, 0, result, offset, bytes.Length);
                offset += bytes.Length;
            }
            return result;
        }
    }
}
