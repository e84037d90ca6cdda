/*
 * Value wrappers for encoded strings. OctetString keeps hex text alongside its bytes, and
 * VisibleString keeps ASCII text alongside its bytes. BitString keeps a text of '0' and '1'
 * characters and converts it to and from a byte form: a length header followed by the bits packed
 * eight per byte. Conversions between text and bytes go through Helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UIShell.CommonService;

namespace UIShell.ALService
{
    public class OctetString
    {
        /// <summary>
        /// The text is taken as hex; null or empty leaves ByteVals null.
        /// </summary>
        public OctetString(string pString)
        {
            mValue = pString;
            if (!String.IsNullOrEmpty(pString))
            {
                mByteVals = Helper.HexToBytes(pString);
            }
        }

        public OctetString(byte[] pBytes)
        {
            mValue = Helper.BytesToHex(pBytes);
            mByteVals = pBytes;
        }

        /// <summary>
        /// With pIsASCII set, Value holds the bytes decoded as ASCII instead of hex, while ByteVals
        /// keeps the raw bytes.
        /// </summary>
        public OctetString(byte[] pBytes, bool pIsASCII)
        {
            mIsASCII = pIsASCII;
            mValue = Helper.BytesToHex(pBytes);
            mByteVals = pBytes;
            if (mIsASCII)
            {
                mValue = Encoding.ASCII.GetString(pBytes);
            }
        }

        /// <summary>
        /// Setting Value leaves ByteVals unchanged, and setting ByteVals leaves Value unchanged.
        /// </summary>
        public String Value
        {
            get
            {
                return this.mValue;
            }
            set
            {
                mValue = value;
            }
        }

        public byte[] ByteVals
        {
            get { return mByteVals; }
            set { mByteVals = value; }
        }

        public override String ToString()
        {
            return this.mValue;
        }

        /// <summary>
        /// Reads Value as hex and replaces it with its ASCII text. It does nothing for an instance
        /// built as ASCII, and ByteVals stays as it is.
        /// </summary>
        public void ConvertToASCII()
        {
            if (!mIsASCII)
            {
                byte[] bytes = Helper.HexToBytes(mValue);
                mValue = Encoding.ASCII.GetString(bytes);
            }
        }

        /// <summary>
        /// 重定义从string到OctetString类型的转换，当发生转换时，返回一个OctetString类型
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static implicit operator OctetString(String s)
        {
            // Assigning a string builds an OctetString the same way as the string constructor,
            // treating the string as hex.
            return new OctetString(s);
        }

        /// <summary>
        /// 重定义从OctetString到string类型的转换，当发生转换时，字段Value的值被返回
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static implicit operator String(OctetString ms)
        {
            return ms.Value;
        }

        protected String mValue;
        protected bool mIsASCII;
        protected byte[] mByteVals = null;
    }

    public class VisibleString
    {
        private string mValue;
        private byte[] mValueBytes;

        /// <summary>
        /// The argument is hex, not text: the bytes are decoded as ASCII to give Value.
        /// </summary>
        public VisibleString(string pHexString)
        {
            mValueBytes = Helper.HexToBytes(pHexString);
            mValue = Encoding.ASCII.GetString(mValueBytes);
        }

        public VisibleString(byte[] pBytes)
        {
            mValueBytes = pBytes;
            mValue = Encoding.ASCII.GetString(mValueBytes);
        }

        public String Value
        {
            get { return mValue; }
            set
            {
                // Null or empty input is ignored and the old value stays; otherwise text and bytes
                // are updated together.
                if (!String.IsNullOrEmpty(value))
                {
                    mValue = value;
                    mValueBytes = Encoding.ASCII.GetBytes(value);
                }
            }
        }

        public byte[] ValueBytes
        {
            get { return mValueBytes; }
        }

        public override string ToString()
        {
            return mValue;
        }
    }

    public class BitString
    {
        public BitString() { }

        public BitString(string pBitString)
        {
            mValue = pBitString;
        }

        public String BitStringValue
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public byte[] BitStringBytes
        {
            get
            {
                List<byte> list = new List<byte>();
                if (!String.IsNullOrEmpty(mValue))
                {
                    int len = mValue.Length;
                    // Padding example: "10110" has 5 bits, is padded to "10110000" and packs into
                    // the byte 0xB0, so the short form gives {0x05, 0xB0}.
                    string strReal = len % 8 == 0 ? mValue : mValue.PadRight((len / 8 + 1) * 8, '0');
                    // The length is written in bits of the value, without the padding; from 128
                    // padded bits up a long form is used: 0x80 plus the count of length bytes, then
                    // those bytes.
                    if (strReal.Length >= 128)
                    {
                        // The form is chosen on the padded length, so 121 bits, padded to 128,
                        // already take the long form. 130 bits pad to 136, giving 17 data bytes.
                        byte[] bts = Helper.Xint2Byte(len);
                        byte header = (byte)bts.Length;
                        header |= 0x80;
                        list.Add(header);
                        list.AddRange(bts);

                        for (int i = 0; i < strReal.Length / 8; i++)
                        {
                            list.Add(Convert.ToByte(strReal.Substring(i * 8, 8), 2));
                        }
                    }
                    else
                    {
                        // Short form: one byte holding the bit count, e.g. 3 for "101", followed by
                        // the data bytes.
                        list.Add((byte)len);
                        for (int i = 0; i < strReal.Length / 8; i++)
                        {
                            list.Add(Convert.ToByte(strReal.Substring(i * 8, 8), 2));
                        }
                    }
                }
                // A null or empty value gives an empty array, with no length byte.
                return list.ToArray();
            }
            set
            {
                // Input shorter than two bytes, or too short for the length it declares, leaves
                // the current value unchanged.
                if (value != null && value.Length >= 2)
                {
                    if ((value[0] & 0x80) == 0x80)
                    {
                        byte lenOfLen = (byte)(value[0] & 0x7f);
                        if (value.Length < 1 + lenOfLen) return;
                        byte[] lenOfByte = new byte[lenOfLen];
                        Array.Copy(value, 1, lenOfByte, 0, lenOfLen);
                        List<byte> list = new List<byte>();
                        list.AddRange(lenOfByte);
                        // The length bytes are joined as hex and parsed base 16 as one number.
                        int len = Convert.ToInt32(Helper.BytesToHex(list.ToArray()), 16);
                        // The bit count is rounded up to whole bytes, so 130 bits need 17 bytes.
                        int len8 = len % 8 == 0 ? len / 8 : len / 8 + 1;
                        if (value.Length >= len8 + lenOfLen + 1)
                        {
                            lenOfByte = new byte[len8];
                            Array.Copy(value, 1 + lenOfLen, lenOfByte, 0, len8);
                            string realStr = string.Empty;
                            for (int i = 0; i < len8; i++)
                            {
                                realStr += Convert.ToString(lenOfByte[i], 2).PadLeft(8, '0');
                            }
                            // Substring drops the padding bits at the end, keeping exactly len
                            // bits.
                            mValue = realStr.Substring(0, len);
                        }
                    }
                    else
                    {
                        // Short form: the first byte is the bit count. For example, {0x05, 0xB0}
                        // gives one data byte, "10110000", cut to "10110".
                        byte len1 = value[0];
                        int len8 = len1 % 8 == 0 ? len1 / 8 : len1 / 8 + 1;
                        if (value.Length >= 1 + len8)
                        {
                            byte[] valueBytes = new byte[len8];
                            Array.Copy(value, 1, valueBytes, 0, len8);
                            string realStr = string.Empty;
                            for (int i = 0; i < len8; i++)
                            {
                                realStr += Convert.ToString(valueBytes[i], 2).PadLeft(8, '0');
                            }
                            mValue = realStr.Substring(0, len1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Predicts the size of BitStringBytes without building it: one header byte, the length
        /// bytes in long form, then the data bytes. "10110" gives 2, and empty gives 0.
        /// </summary>
        public int ValueCodeBytesLength
        {
            get
            {
                if (!String.IsNullOrEmpty(mValue) && mValue.Length > 0)
                {
                    int len8 = mValue.Length % 8 == 0 ? mValue.Length / 8 : mValue.Length / 8 + 1;
                    // Long form from 128 padded bits, as in the getter.
                    return len8 * 8 >= 128 ? 1 + Helper.Xint2Byte((uint)mValue.Length).Length + len8 : 1 + len8;
                }

                return 0;
            }
        }

        /// <summary>
        /// Each character must be '0' or '1', since the base-2 conversion of the packed groups
        /// fails on anything else.
        /// </summary>
        private string mValue;
    }
}
