/*
 * Builds and checks Modbus RTU-style frames for meters, and keeps a table of known registers with
 * their description, address, type string, scale, unit and length. The singleton fills the table
 * once, in its private constructor. Lookup by address string filters entries by the meter-type
 * flag, while lookup by order index reads the list position directly. The three frame builders
 * start with mAddress and the function code and append a CRC-16. When given a non-zero key they
 * encrypt the whole frame and append the key byte. modBackData and checkCRC16 reverse this, always
 * treating the last received byte as the key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SolneZo
{
    class quarezoModBus
    {
        /// <summary>
        /// Created on the first S() call; the private constructor builds the register table, so no
        /// separate init call is needed.
        /// </summary>
        private static quarezoModBus _this = null;
        public static quarezoModBus S()
        {
            if (_this == null)
            {
                _this = new quarezoModBus();
            }
            return _this;
        }

        /// <summary>
        /// Station address written as the first byte of every built frame. It is 0 until set, so
        /// set it before building requests.
        /// </summary>
        public byte mAddress;

        public bool testMode = true;
        /// <summary>
        /// Counts the entries added by AddRegItem. It bounds both lookups and supplies the next
        /// OrderIndex, so after initRegList it equals _regList.Count.
        /// </summary>
        private ushort _obisNum = 0;

        /// <summary>
        /// Decides which entries the address lookup can see: true admits OptType strings containing
        /// 1 or 2, false those containing 3 or 4.
        /// </summary>
        public bool _meterType = true; //true is single phase, false is three phase
        public List<RegItem> _regList = new List<RegItem>();

        private quarezoModBus()
        {
            initRegList();
        }

        /// <summary>
        /// Clearing the list and resetting the counter keeps OrderIndex equal to list position if
        /// this runs again. Addresses repeat across meter types: "0110" is both 反向有功电量 (12R) and
        /// Modbus地址 (34R/W), and the meter-type filter decides which one a lookup returns.
        /// </summary>
        private void initRegList()
        {
            _regList.Clear();
            _obisNum = 0;

            AddRegItem("序列号", "0000", "12R/W", 0, "", 2);
            AddRegItem("Modbus地址", "0002", "12R/W", 0, "", 1);
            AddRegItem("Modbus波特率", "0003", "12R/W", 0, "", 1);
            AddRegItem("软件版本", "0004", "12R", 0, "", 2);
            AddRegItem("硬件版本", "0006", "12R", 0, "", 2);
            AddRegItem("SO输出比率", "0009", "12R/W", 0, "", 2);
            AddRegItem("合成代码", "000B", "12R/W", 0, "", 1);
            AddRegItem("假日周末费率", "000C", "1R/W", 0, "", 1);
            AddRegItem("LCD轮显时间", "000D", "12R/W", 0, "s", 1);
            AddRegItem("电压", "000E", "12R", 0, "V", 2);
            AddRegItem("频率", "0014", "12R", 0, "Hz", 2);
            AddRegItem("电流", "0016", "12R", 0, "A", 2);
            AddRegItem("有功功率", "001E", "12R", 0, "kW", 2);
            AddRegItem("无功功率", "0026", "12R", 0, "kvar", 2);
            AddRegItem("视在功率", "002E", "12R", 0, "kVA", 2);
            AddRegItem("功率因素", "0036", "12R", 0, "", 2);
            AddRegItem("时间日期", "003C", "12R/W", 0, "", 4);
            AddRegItem("CRC code", "0041", "12R", 0, "", 1);
            AddRegItem("有功电量", "0100", "12R", 0, "kWh", 2);
            AddRegItem("正向有功电量", "0108", "12R", 0, "kWh", 2);
            AddRegItem("反向有功电量", "0110", "12R", 0, "kWh", 2);
            AddRegItem("总无功电量", "0118", "12R", 0, "kvarh", 2);
            AddRegItem("正向无功电量", "0120", "12R", 0, "kvarh", 2);
            AddRegItem("反向无功电量", "0128", "12R", 0, "kvarh", 2);

            AddRegItem("Modbus地址", "0110", "34R/W", 0, "", 1);
            AddRegItem("费率使能", "0114", "34W", 0, "", 1);
            AddRegItem("序列号", "0115", "34W", 0, "", 3);
            // "1234W" contains all four digits, so this entry is visible under either meter-type
            // setting.
            AddRegItem("广播使能", "0160", "1234W", 0, "", 1);
            AddRegItem("Modbus波特率", "0111", "34R/W", 0, "", 1);
            AddRegItem("LCD显示内容", "0112", "34R/W", 0, "", 3);


            AddRegItem("CT比率", "0008", "12W", 0, "", 1);
            AddRegItem("modbus校验", "0042", "12W", 0, "", 1);

            AddRegItem("普通费率", "8100", "3R/W", 0, "", 16);
            AddRegItem("周末费率", "8110", "3R/W", 0, "", 16);
            AddRegItem("假日费率", "8130", "3R/W", 0, "", 16);
            AddRegItem("假日", "8140", "3R/W", 0, "", 100);
            AddRegItem("时间日期", "8120", "3R/W", 0, "", 4);

            AddRegItem("频率", "0130", "34R", 2, "Hz",1);
            AddRegItem("电压", "0131", "34R", 2, "V",1);
            AddRegItem("电流", "0139", "34R", 3, "A", 2);
            AddRegItem("有功功率", "0140", "34R", 3, "kW", 2);
            AddRegItem("无功(反向有功)功率", "0148", "34R", 3, "kvar", 2);
            AddRegItem("视在功率", "0150", "34R", 3, "kVA", 2);
            AddRegItem("功率因素", "0158", "34R", 3, "",1);
            AddRegItem("有功电量", "A000", "34R", 0, "",10);
            AddRegItem("无功(反向有功)电量", "A01E", "34R", 0, "", 10);
            AddRegItem("历史需量", "A030", "3R", 0, "", 60);
            AddRegItem("清电量", "FFF0", "34W", 0, "", 10);

        }
        /// <summary>
        /// Descriptions longer than 50 characters are dropped silently and use up no OrderIndex.
        /// strReg needs at least four hex digits: the first two become the high byte and the next
        /// two the low byte, so "A01E" becomes {0xA0, 0x1E}. Non-hex text makes Convert.ToByte
        /// throw.
        /// </summary>
        private void AddRegItem(string strExplain, string strReg, string OptType, byte ScaleNum, string UnitName,byte DataLen = 0xff)
        {
            if (strExplain.Length > 50) { return; }

            RegItem obisItem = new RegItem();
            obisItem.strExplain = strExplain;
            obisItem.OptType = OptType;
            obisItem.DataLen = DataLen;
            obisItem.strReg = strReg;
            obisItem.byteReg = new byte[2];
            obisItem.byteReg[0] = Convert.ToByte(strReg.Substring(0, 2), 16);
            obisItem.byteReg[1] = Convert.ToByte(strReg.Substring(2, 2), 16);
            obisItem.ScaleNum = ScaleNum;
            obisItem.UnitName = UnitName;
            // Post-increment, so the first entry gets 0.
            obisItem.OrderIndex = _obisNum++;
            _regList.Add(obisItem);
        }

        /// <summary>
        /// Returns the first entry, in table order, whose address string matches exactly among
        /// those admitted by _meterType. The match is case-sensitive, so "000E" is found but "000e"
        /// is not. With _meterType true, "003C" finds 时间日期 while the three-phase "8120" entry is
        /// skipped. OBISInfo is left untouched when nothing matches.
        /// </summary>
        public bool GetOBISItemInfo(string OBIS, ref RegItem OBISInfo)
        {
            bool bRet = false;

            if (OBIS == null)
                return false;

            for (int i = 0; i < _obisNum; i++)
            {
                if (_meterType)
                {
                    if (!_regList[i].OptType.Contains("1") && !_regList[i].OptType.Contains("2"))
                    {
                        continue;
                    }
                    bRet = false;
                }
                else
                {
                    if (!_regList[i].OptType.Contains("3") && !_regList[i].OptType.Contains("4"))
                    {
                        continue;
                    }
                    bRet = false;
                }
                if (_regList[i].strReg == OBIS)
                {
                    OBISInfo = _regList[i];
                    bRet = true;
                    break;
                }
            }
            return bRet;

        }

        /// <summary>
        /// Indexes the list directly because OrderIndex equals list position. No meter-type filter
        /// applies here, and an index at or past _obisNum returns false with item unchanged.
        /// </summary>
        public bool GetOBISItemInfo(ushort nOrderIndex, ref RegItem item)
        {
            bool bRet = false;

            if (nOrderIndex < 0 || nOrderIndex >= _obisNum)
            {
                return bRet;
            }

            item = _regList[nOrderIndex];
            bRet = true;
            return bRet;
        }
        /// <summary>
        /// Multi-register write: address, function code, register, quantity high and low, byte
        /// count, data, then CRC. For Len 2 the header ends 00 02 04. The byte count is (Len % 256)
        /// * 2 cast to byte, so it equals twice the quantity only while Len is below 128. Datas is
        /// appended as given, without being checked against that count.
        /// </summary>
        public byte[] modWriteDatas(ModbusCmdType Opt, byte[] Reg, int Len, byte[] Datas, byte key = 0)
        {
            List<byte> Cmds = new List<byte>();
            Cmds.Add(mAddress);
            Cmds.Add((byte)Opt);
            Cmds.AddRange(Reg);
            Cmds.Add((byte)(Len / 256));
            Cmds.Add((byte)(Len % 256));
            Cmds.Add((byte)((Len % 256) * 2));
            Cmds.AddRange(Datas);

            // The CRC covers every byte before it and is appended low byte first.
            Cmds.AddRange(CRC16(Cmds.ToArray(), 0, Cmds.Count));
            // Key 0 gives a plain frame with no trailing key byte.
            if (key == 0)
            {
                return Cmds.ToArray();
            }
            else
            {
                byte[] srcBytes = Cmds.ToArray();
                byte[] encBytes = new byte[Cmds.Count];
                // The whole frame, CRC included, is encrypted; its length is passed as a byte.
                SolneZo.quarezoEncrypt.S().QUAREZO_Encrypt(ref srcBytes, ref encBytes, key, (byte)Cmds.Count);
                Cmds.Clear();
                Cmds.AddRange(encBytes);
                // The key goes last and unencrypted so the receiver can read it from the end
                // before decrypting.
                Cmds.Add(key);
                return Cmds.ToArray();
            }
        }

        /// <summary>
        /// Has no quantity or byte-count fields; Datas follows the register bytes directly, so the
        /// caller supplies the value bytes in the layout the function code expects.
        /// </summary>
        public byte[] modWriteData(ModbusCmdType Opt, byte[] Reg, byte[] Datas, byte key = 0)
        {
            List<byte> Cmds = new List<byte>();
            Cmds.Add(mAddress);
            Cmds.Add((byte)Opt);
            Cmds.AddRange(Reg);
            Cmds.AddRange(Datas);

            Cmds.AddRange(CRC16(Cmds.ToArray(), 0, Cmds.Count));
            if (key == 0)
            {
                return Cmds.ToArray();
            }
            else
            {
                byte[] srcBytes = Cmds.ToArray();
                byte[] encBytes = new byte[Cmds.Count];
                SolneZo.quarezoEncrypt.S().QUAREZO_Encrypt(ref srcBytes, ref encBytes, key, (byte)Cmds.Count);
                Cmds.Clear();
                Cmds.AddRange(encBytes);
                Cmds.Add(key);
                return Cmds.ToArray();
            }
        }

        /// <summary>
        /// Read request: address, function code, register, quantity high and low, CRC. With
        /// mAddress 1, register {0x00, 0x0E} and Len 2, the bytes before the CRC are 01, the read
        /// code, 00 0E 00 02.
        /// </summary>
        public byte[] modReadData(ModbusCmdType Opt, byte[] Reg, int Len,byte key = 0)
        {
            List<byte> Cmds = new List<byte>();
            Cmds.Add(mAddress);
            Cmds.Add((byte)Opt);
            Cmds.AddRange(Reg);
            Cmds.Add((byte)(Len / 256));
            Cmds.Add((byte)(Len % 256));

            Cmds.AddRange(CRC16(Cmds.ToArray(), 0, Cmds.Count));

            if (key == 0)
            {
                return Cmds.ToArray();
            }
            else
            {
                byte[] srcBytes = Cmds.ToArray();
                byte[] encBytes = new byte[Cmds.Count];
                SolneZo.quarezoEncrypt.S().QUAREZO_Encrypt(ref srcBytes, ref encBytes, key, (byte)Cmds.Count);
                Cmds.Clear();
                Cmds.AddRange(encBytes);
                Cmds.Add(key);
                return Cmds.ToArray();
            }
        }
        /// <summary>
        /// The last byte is always taken as the key, even when it is 0, so replies are expected to
        /// carry a key byte whether or not they are encrypted. After optional decryption, the CRC
        /// over all but the last two bytes must match. For reads, the payload is copied from index
        /// 3 for the number of bytes given in byte 2.
        /// </summary>
        public bool modBackData(byte[] data, ModbusCmdType Opt, byte[] Reg, ref byte[] realdata)
        {
            // Fewer than four bytes cannot hold a key byte, a function code and a CRC.
            if (data.Length < 4) return false;

            byte key = data[data.Length - 1];
            byte[] srcBytes = new byte[data.Length - 1];
            Array.Copy(data, 0, srcBytes, 0, data.Length - 1);
            // With key 0, decBytes is simply the plain bytes, taken without decryption.
            byte[] decBytes = srcBytes;

            if (key != 0)
            {
                SolneZo.quarezoEncrypt.S().QUAREZO_Decrypt(ref srcBytes, ref decBytes, key, (byte)(data.Length - 1));
            }

            int iLen = decBytes.Length;
            byte[] crc = CRC16(decBytes, 0, iLen - 2);
            if (crc[0] == decBytes[iLen - 2] && crc[1] == decBytes[iLen - 1])
            {
                if (Opt == ModbusCmdType._write || Opt == ModbusCmdType._writeBlock)
                {
                    if ((Opt == ModbusCmdType._write && decBytes[1] == (byte)ModbusCmdType._write) || (Opt == ModbusCmdType._writeBlock && decBytes[1] == (byte)ModbusCmdType._writeBlock))
                    {

                        // Only writes to register 0x004E return payload bytes; any other
                        // successful write leaves realdata as it was.
                        if (Reg[0] == 0x00 && Reg[1] == 0x4e)
                        {
                            List<byte> tempList = new List<byte>();
                            for (int i = 3; i < decBytes[2] + 3; i++)
                            {
                                tempList.Add(decBytes[i]);
                            }
                            realdata = tempList.ToArray();
                        }
                        return true;
                    }
                    return false;
                }
                else if (Opt == ModbusCmdType._read && decBytes[1] == (byte)ModbusCmdType._read)
                {
                    List<byte> tempList = new List<byte>();
                    // Byte 2 is the byte count, so a reply whose byte 2 is 4 yields bytes 3 to 6
                    // as realdata.
                    for (int i = 3; i < decBytes[2] + 3; i++)
                    {
                        tempList.Add(decBytes[i]);
                    }
                    realdata = tempList.ToArray();
                    return true;
                }
                else
                {
                    // Function code did not match the request: realdata becomes the single byte
                    // 0x01 and false is returned.
                    realdata = new byte[] { 0x01 };
                }
            }
            else
            {
                // A CRC mismatch reports the same {0x01} marker.
                realdata = new byte[] { 0x01 };
            }
            return false;
        }

        /// <summary>
        /// Modbus CRC-16: start at 0xFFFF and XOR in each byte, then shift right eight times,
        /// XORing in 0xA001 whenever the bit shifted out is 1. len is an exclusive end position
        /// rather than a count; it matches the length only when index is 0, as in every call here.
        /// The result is low byte first, the order compared against a frame's last two bytes.
        /// </summary>
        public byte[] CRC16(byte[] tempCmd, int index, int len)
        {
            ushort wCrc = 0XFFFF;
            for (int i = index; i < len; ++i)
            {
                wCrc ^= tempCmd[i];
                for (int j = 0; j < 8; ++j)
                {
                    if ((wCrc & 0X0001) != 0)
                    {
                        wCrc >>= 1;
                        wCrc ^= 0XA001;
                    }
                    else
                    {
                        wCrc >>= 1;
                    }
                }
            }
            return new byte[] { (byte)(wCrc % 256), (byte)(wCrc / 256) };
        }

        /// <summary>
        /// Unwraps the frame the same way as modBackData: strip the trailing key byte, decrypt when
        /// it is non-zero, then compare the CRC.
        /// </summary>
        public bool checkCRC16(byte[] data, int Len)
        {
            byte key = data[data.Length - 1];
            byte[] srcBytes = new byte[data.Length - 1];
            Array.Copy(data, 0, srcBytes, 0, data.Length - 1);
            byte[] decBytes = srcBytes;

            if (key != 0)
            {
                SolneZo.quarezoEncrypt.S().QUAREZO_Decrypt(ref srcBytes, ref decBytes, key, (byte)(data.Length - 1));
                // Decrypted frames are also passed to the onMonitor callback, in brown, when one
                // is attached; unencrypted frames are not reported here.
                if (SolneZo.quarezoCumClass.S().onMonitor != null)
                {
                    SolneZo.quarezoCumClass.S().onMonitor(decBytes, Color.Brown, false);
                }
            }
            Len = decBytes.Length;
            // Rejects frames too short to hold a CRC once the key byte is removed.
            if (Len - 2 < 0) return false;
            byte[] crc = CRC16(decBytes, 0, Len - 2);
            if (crc[0] == decBytes[Len - 2] && crc[1] == decBytes[Len - 1])
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Maps "R", "W" and "WB" to their command types; any other text, such as "R/W", falls back
        /// to a read.
        /// </summary>
        public ModbusCmdType getModType(string str)
        {
            switch (str)
            {
                case "R":
                    return ModbusCmdType._read;
                case "W":
                    return ModbusCmdType._write;
                case "WB":
                    return ModbusCmdType._writeBlock;
                default:
                    return ModbusCmdType._read;
            }
        }

    }
}
