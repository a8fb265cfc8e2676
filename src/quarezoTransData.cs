/*
 * Converts meter data between bytes and text or numbers. It reads a big-endian IEEE-754 float,
 * writes bytes as two-character hex or decimal strings in either byte order, and parses a hex
 * string back into bytes. Each instance holds no state; S returns one shared instance.
 */
using System;

namespace SolneZo
{
    //数据转换
    class quarezoTransData
    {
        private static quarezoTransData _this = null;
        public static quarezoTransData S()
        {
            if (_this == null)
            {
                _this = new quarezoTransData();
            }
            return _this;
        }

        //IEEE-754 32位浮点数,高字节在前
        public float ByteToFloat(byte[] buf)
        {
            // BitConverter reads in machine order, little-endian on x86 and x64, so the four bytes
            // are reversed. Example: 42 F6 E6 66 gives 123.45f. Only buf[0] to buf[3] are read.
            return BitConverter.ToSingle(new byte[] { buf[3], buf[2], buf[1], buf[0] }, 0);
        }

        //每字节两位十六进制; bHighFirst为false时从最后一个字节倒读(低字节在前,如003C时间日期)
        public string BytestoStr_X2(byte[] buf, int start, int len, bool bHighFirst)
        {
            return BytestoStr(buf, start, len, bHighFirst, "X2");
        }

        //每字节两位十进制
        public string BytestoStr_00(byte[] buf, int start, int len, bool bHighFirst)
        {
            return BytestoStr(buf, start, len, bHighFirst, "00");
        }

        private string BytestoStr(byte[] buf, int start, int len, bool bHighFirst, string format)
        {
            string str = "";
            for (int i = 0; i < len; i++)
            {
                // Example: buf {0x12, 0x34}, start 0, len 2 gives "1234" high-first and "3412"
                // otherwise. With format "00", 0x12 gives "18", but a byte of 100 or more gives
                // three digits, e.g. 200 gives "200".
                str += buf[bHighFirst ? start + i : start + len - 1 - i].ToString(format);
            }
            return str;
        }

        //两位十六进制一个字节
        public byte[] StrtoBytesX2(string str)
        {
            // Example: "0A1B" gives {0x0A, 0x1B}. With an odd length the last character is
            // ignored, and a pair that is not hex makes Convert.ToByte throw FormatException.
            byte[] buf = new byte[str.Length / 2];
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }
            return buf;
        }
    }
}
