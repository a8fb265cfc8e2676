/*
 * Builds and checks frames for an upgrade exchange through one lazily created shared instance.
 * upgradeByte wraps a payload between fixed lead and trail bytes and appends a checksum from sum,
 * and str2bytes turns a hex string into payload bytes. checkBack judges a reply by which register
 * codes the reg string contains: it either tests fixed lengths and bytes or hands the reply to the
 * parsing methods of quarezoBus.S().
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SolneZo
{
    internal class quarezoUpgrade
    {
        public int upgradeCount = 0;
        public int upgradeIndex = 0;

        private static quarezoUpgrade _this = null;
        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static quarezoUpgrade S()
        {
            if (_this == null)
                _this = new quarezoUpgrade();
            return _this;
        }

        //升级的数据
        public byte[] upgradeByte(byte[] Datas)
        {
            List<byte> ret = new List<byte>();
            // A frame is these two lead bytes, then the payload, then three trail bytes, then one
            // checksum byte, so it is six bytes longer than Datas.
            ret.AddRange(new byte[] { 0x2f, 0x3f });
            ret.AddRange(Datas);
            ret.AddRange(new byte[] { 0x21, 0x0D, 0x0A });
            // Example: for Datas {0x01}, the bytes 3F 01 21 0D 0A after the first byte add up to
            // 120, so 0x78 is appended.
            ret.Add(sum(ret.ToArray()));
            return ret.ToArray();
        }

        private byte sum(byte[] bytes)
        {
            int bsum = 0;
            // Starts at index 1, so the first lead byte is left out; an array of zero or one bytes
            // gives 0.
            for (int i = 1; i < bytes.Length; i++ )
            {
                bsum += bytes[i];
            }
            return (byte)(bsum % 256);
        }

        //将字符串转为byte数组
        public byte[] str2bytes(string str)
        {
            // An odd-length string returns a one-byte array holding 0 rather than throwing an
            // exception.
            if (str.Length % 2 != 0)
                return new byte[1];
            int num = str.Length / 2;
            List<byte> byteArr = new List<byte>();
            for (int i = 0; i < num; i++)
            {
                string strByte = str.Substring(i * 2, 2);
                // Each pair of characters is read as hex, so "0A1F" gives {0x0A, 0x1F}; a non-hex
                // pair throws a FormatException.
                byteArr.Add(Convert.ToByte(strByte, 16));
            }
            return byteArr.ToArray();
        }

        //返回确认信息
        public bool checkBack(byte[] pData, int nDataLen, string reg)
        {
            // The blocks are checked in order, and a failed block falls through to the next one,
            // so a reg containing several codes gets several tests; Contains is case-sensitive.
            if (reg.Contains("F0F0"))
            {
                if ((nDataLen == 9) && (pData[1] == 0x10))
                    return true;
            }
            if (reg.Contains("0001"))
            {
                if ((nDataLen == 2) && (pData[0] == 0x0A))
                    return true;
            }
            if (reg.Contains("0002"))
            {
                if ((nDataLen == 2) && (pData[0] == 0x06))
                    return true;
            }
            if (reg.Contains("0003"))
            {
                if ((nDataLen == 2) && (pData[0] == 0x06))
                    return true;
            }
            if (reg.Contains("03F2"))
            {
                // The length is cast to byte, so a value above 255 wraps modulo 256. If the check
                // fails, a message is shown and checking continues.
                if (quarezoBus.S().WriteBackFuncation(pData, (byte)nDataLen))
                    return true;
                MessageBox.Show("type is wrong");
            }
            if(reg.Contains("05F1"))
            {
               if (quarezoBus.S().WriteBackFuncation(pData, (byte)nDataLen))
                    return true;
               MessageBox.Show("hardVersion is wrong");
            }
            if (reg.Contains("03F0"))
            {
                // The sense is inverted here: a successful parse shows a message and does not
                // accept the reply, while a failed parse returns true.
                if (quarezoBus.S().WriteBackFuncation(pData, (byte)nDataLen))
                    MessageBox.Show("softwareVersion is the newest");
                else
                    return true;
            }
            if (reg.Contains("01F3"))
            {
                // Keeps 0x01 if the read fails, and 0x01 / 16 is 0, so it rejects; 0xA3 / 16 is
                // 10, so it accepts. Only values from 0xA0 to 0xAF pass.
                byte PMOD = 0x01;
                ReadValue value = new ReadValue();
                if (quarezoBus.S().ReadBackFuncation(pData, nDataLen, ref value))
                    PMOD = value.byteReg[0];
                if (PMOD / 16 == 0x0A)
                    return true; 
            }
            if (reg.Contains("01FA"))
            {
                if (quarezoBus.S().WriteBackFuncation(pData, (byte)nDataLen))
                    return true;
            }
            if (reg.Contains("5678"))
            {
                if (quarezoBus.S().WriteBackFuncation(pData, (byte)nDataLen))
                    return true;
            }
            if (reg.Contains("01FB"))
            {
                if (quarezoBus.S().WriteBackFuncation(pData, (byte)nDataLen))
                    return true;
            }
            return false;
        }
    }
}
