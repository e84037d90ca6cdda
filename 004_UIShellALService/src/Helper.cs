using System;
using System.Collections.Generic;
using System.Text;

namespace UIShell.CommonService
{
    /// <summary>
    /// Conversions between hex text, bytes and big-endian integers used by the protocol data types.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// "01A0FF" gives 0x01 0xA0 0xFF.
        /// </summary>
        public static byte[] HexToBytes(string pHex)
        {
            byte[] result = new byte[pHex.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToByte(pHex.Substring(i * 2, 2), 16);
            }
            return result;
        }

        /// <summary>
        /// Upper-case hex with no separators, so Convert.ToInt32(hex, 16) reads it back.
        /// </summary>
        public static string BytesToHex(byte[] pBytes)
        {
            StringBuilder builder = new StringBuilder(pBytes.Length * 2);
            foreach (byte b in pBytes)
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        public static byte[] Xint2Byte(int pValue)
        {
            return Xint2Byte((uint)pValue);
        }

        /// <summary>
        /// The value's big-endian bytes, as few as it needs: 256 gives 0x01 0x00.
        /// </summary>
        public static byte[] Xint2Byte(uint pValue)
        {
            List<byte> list = new List<byte>();
            do
            {
                list.Insert(0, (byte)(pValue & 0xFF));
                pValue >>= 8;
            } while (pValue != 0);
            return list.ToArray();
        }
    }
}
