/*
 * Hashes a password with SHA-1 over its UTF-8 bytes and returns the 20-byte digest as a lowercase
 * hex string.
 */
using System.Security.Cryptography;
using System.Text;

namespace Zalvorio.Common
{
    public class Encrypt
    {
        public static string GetSha1Password2(string strOriginalPwd)
        {
            // Sha1算法的密文长度为20字节（40个十六进制字符）
            // 第一遍进行Sha1运算
            SHA1 sha1 = new SHA1Managed();
            byte[] p1 = Encoding.UTF8.GetBytes(strOriginalPwd);
            byte[] result = sha1.ComputeHash(p1);
            // 第二遍将第一遍得到的密文进行Base64编码（此处用16进制进行编码）
            StringBuilder sb = new StringBuilder();
            foreach (byte t in result)
            {
                // X2 writes each byte as two uppercase digits, so 0x0A gives "0A", and the final
                // ToLower turns that into "0a".
                sb.AppendFormat("{0:X2}", t);
            }
            return sb.ToString().ToLower();
        }
    }
}
