/*
 * Builds and checks Modbus RTU frames for a meter and holds the meter's register table. A single
 * shared instance, fetched through S(), fills the table once in its constructor. Callers look a
 * register up by address string or by order index, build a request with modReadData, modWriteData
 * or modWriteDatas, and pass the reply to modBackData or checkCRC16. Every frame ends in a CRC
 * from CRC16. When a nonzero key is given, the whole frame including its CRC is run through
 * quarezoEncrypt and the key is appended as one trailing byte; replies are read with a key byte in
 * that same place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SolneZo
{
    internal class modBus
    {
        /// <summary>
        /// Shared instance, created on the first call to S() and reused by every later call.
        /// </summary>
        private static modBus _this = null;
        /// <summary>
        /// Count of entries added through AddRegItem. It is also the next OrderIndex to hand out
        /// and the upper bound for both lookups.
        /// </summary>
        private ushort _obisNum = 0;
        /// <summary>
        /// Device address written as the first byte of every request frame built here.
        /// </summary>
        public byte mAddress = 0;

        public static modBus S()
        {
            if (modBus._this == null)
            {
                modBus._this = new modBus();
            }
            return modBus._this;
        }

        public bool testMode = true;
        /// <summary>
        /// In the lookup by address string, true admits only entries whose OptType contains 1 or 2,
        /// and false admits only those with 3 or 4.
        /// </summary>
        public bool _meterType = true;
        /// <summary>
        /// Register entries in insertion order, filled by initRegList.
        /// </summary>
        public List<RegItem> _regList = new List<RegItem>();

        private modBus()
        {
            this.initRegList();
        }

        private void initRegList()
        {
            // Clearing the list and the counter together keeps OrderIndex starting at 0 and equal
            // to each entry's list position.
            _regList.Clear();
            _obisNum = 0;
          
            // Arguments are the description, the register address as four hex digits, the access
            // string, then values stored as ScaleNum, UnitName and DataLen. The digits in the
            // access string mark which meter types see the entry, and R or W marks read or write.
            AddRegItem("序列号", "0000", "12R/W", 0, "", 2);
            AddRegItem("Modbus地址", "0002", "12R/W", 0, "", 1);
            AddRegItem("Modbus波特率", "0003", "12R/W", 0, "",1);
            AddRegItem("软件版本", "0004", "12R", 0, "", 2);
            AddRegItem("硬件版本", "0006", "12R", 0, "", 2);
            AddRegItem("SO输出比率", "0009", "12R/W", 0, "", 2);
            AddRegItem("合成代码", "000B", "12R/W", 0, "",1);
            AddRegItem("假日周末费率", "000C", "1R/W", 0, "", 1);
            AddRegItem("LCD轮显时间", "000D", "12R/W", 0, "s", 1);
            AddRegItem("L1电压", "000E", "12R", 0, "V", 2);
            AddRegItem("L2电压", "0010", "12R", 0, "V", 2);
            AddRegItem("L3电压", "0012", "12R", 0, "V", 2);
            AddRegItem("频率", "0014", "12R", 0, "Hz", 2);
            AddRegItem("L1电流", "0016", "12R", 0, "A", 2);
            AddRegItem("L2电流", "0018", "12R", 0, "A", 2);
            AddRegItem("L3电流", "001A", "12R", 0, "A", 2);
            AddRegItem("总有功功率", "001C", "12R", 0, "kW", 2);
            AddRegItem("L1有功功率", "001E", "12R", 0, "kW", 2);
            AddRegItem("L2有功功率", "0020", "12R", 0, "kW", 2);
            AddRegItem("L3有功功率", "0022", "12R", 0, "kW", 2);
            AddRegItem("总无功功率", "0024", "12R", 0, "kvar", 2);
            AddRegItem("L1无功功率", "0026", "12R", 0, "kvar", 2);
            AddRegItem("L2无功功率", "0028", "12R", 0, "kvar", 2);
            AddRegItem("L3无功功率", "002A", "12R", 0, "kvar", 2);
            AddRegItem("总视在功率", "002C", "12R", 0, "kVA", 2);
            AddRegItem("L1视在功率", "002E", "12R", 0, "kVA", 2);
            AddRegItem("L2视在功率", "0030", "12R", 0, "kVA", 2);
            AddRegItem("L3视在功率", "0032", "12R", 0, "kVA", 2);
            AddRegItem("总功率因素", "0034", "12R", 0, "", 2);
            AddRegItem("L1功率因素", "0036", "12R", 0, "", 2);
            AddRegItem("L2功率因素", "0038", "12R", 0, "", 2);
            AddRegItem("L3功率因素", "003A", "12R", 0, "", 2);
            AddRegItem("时间日期", "003C", "12R/W", 0, "",4);
            AddRegItem("CRC code", "0041", "12R", 0, "",1);

            AddRegItem("总有功电量", "0100", "12R", 0, "kWh", 2);
            AddRegItem("L1有功电量", "0102", "12R", 0, "kWh", 2);
            AddRegItem("L2有功电量", "0104", "12R", 0, "kWh", 2);
            AddRegItem("L3有功电量", "0106", "12R", 0, "kWh", 2);
            AddRegItem("正向有功电量", "0108", "12R", 0, "kWh", 2);
            AddRegItem("L1正向有功电量", "010A", "12R", 0, "kWh", 2);
            AddRegItem("L2正向有功电量", "010C", "12R", 0, "kWh", 2);
            AddRegItem("L3正向有功电量", "010E", "12R", 0, "kWh", 2);
            AddRegItem("反向有功电量", "0110", "12R", 0, "kWh", 2);
            AddRegItem("L1反向有功电量", "0112", "12R", 0, "kWh", 2);
            AddRegItem("L2反向有功电量", "0114", "12R", 0, "kWh", 2);
            AddRegItem("L3反向有功电量", "0116", "12R", 0, "kWh", 2);
            AddRegItem("总无功电量", "0118", "12R", 0, "kvarh", 2);
            AddRegItem("L1无功电量", "011A", "12R", 0, "kvarh", 2);
            AddRegItem("L2无功电量", "011C", "12R", 0, "kvarh", 2);
            AddRegItem("L3无功电量", "011E", "12R", 0, "kvarh", 2);
            AddRegItem("正向无功电量", "0120", "12R", 0, "kvarh", 2);
            AddRegItem("L1正向无功电量", "0122", "12R", 0, "kvarh", 2);
            AddRegItem("L2正向无功电量", "0124", "12R", 0, "kvarh", 2);
            AddRegItem("L3正向无功电量", "0126", "12R", 0, "kvarh", 2);
            AddRegItem("反向无功电量", "0128", "12R", 0, "kvarh", 2);
            AddRegItem("L1反向无功电量", "012A", "12R", 0, "kvarh", 2);
            AddRegItem("L2反向无功电量", "012C", "12R", 0, "kvarh", 2);
            AddRegItem("L3反向无功电量", "012E", "12R", 0, "kvarh", 2);

            AddRegItem("T1总有功电量", "0130", "12R", 0, "kWh", 2);
            AddRegItem("T1正向有功电量", "0132", "12R", 0, "kWh", 2);
            AddRegItem("T1反向有功电量", "0134", "12R", 0, "kWh", 2);
            AddRegItem("T1总无功电量", "0136", "12R", 0, "kvarh", 2);
            AddRegItem("T1正向无功电量", "0138", "12R", 0, "kvarh", 2);
            AddRegItem("T1反向无功电量", "013A", "12R", 0, "kvarh", 2);

            AddRegItem("T2总有功电量", "013C", "12R", 0, "kWh", 2);
            AddRegItem("T2正向有功电量", "013E", "12R", 0, "kWh", 2);
            AddRegItem("T2反向有功电量", "0140", "12R", 0, "kWh", 2);
            AddRegItem("T2总无功电量", "0142", "12R", 0, "kvarh", 2);
            AddRegItem("T2正向无功电量", "0144", "12R", 0, "kvarh", 2);
            AddRegItem("T2反向无功电量", "0146", "12R", 0, "kvarh", 2);

            AddRegItem("T3总有功电量", "0148", "12R", 0, "kWh", 2);
            AddRegItem("T3正向有功电量", "014A", "12R", 0, "kWh", 2);
            AddRegItem("T3反向有功电量", "014C", "12R", 0, "kWh", 2);
            AddRegItem("T3总无功电量", "014E", "12R", 0, "kvarh", 2);
            AddRegItem("T3正向无功电量", "0150", "12R", 0, "kvarh", 2);
            AddRegItem("T3反向无功电量", "0152", "12R", 0, "kvarh", 2);

            AddRegItem("T4总有功电量", "0154", "12R", 0, "kWh", 2);
            AddRegItem("T4正向有功电量", "0156", "12R", 0, "kWh", 2);
            AddRegItem("T4反向有功电量", "0158", "12R", 0, "kWh", 2);
            AddRegItem("T4总无功电量", "015A", "12R", 0, "kvarh", 2);
            AddRegItem("T4正向无功电量", "015C", "12R", 0, "kvarh", 2);
            AddRegItem("T4反向无功电量", "015E", "12R", 0, "kvarh", 2);

            AddRegItem("时段表1", "0300", "1R/W", 0, "",12);
            AddRegItem("时段表2", "030C", "1R/W", 0, "", 12);
            AddRegItem("时段表3", "0318", "1R/W", 0, "", 12);
            AddRegItem("时段表4", "0324", "1R/W", 0, "", 12);
            AddRegItem("时段表5", "0330", "1R/W", 0, "", 12);
            AddRegItem("时段表6", "033C", "1R/W", 0, "", 12);
            AddRegItem("时段表7", "0348", "1R/W", 0, "", 12);
            AddRegItem("时段表8", "0354", "1R/W", 0, "", 12);
            AddRegItem("时区表", "0360", "1R/W", 0, "", 12);

            // Entries from here on carry only 3 or 4 in their access string, so a lookup by
            // address finds them only when _meterType is false. Several of their addresses, such
            // as 0110, 0114 and 0130, also appear above with 1 or 2, and the meter type filter is
            // what keeps the two apart.
            AddRegItem("Modbus地址", "0110", "34R/W", 0, "",1);
            AddRegItem("费率使能", "0114", "34W", 0, "", 1);
            AddRegItem("Modbus波特率", "0111", "34R/W", 0, "", 1);
            AddRegItem("LCD显示内容", "0112", "34R/W", 0, "", 3);
            AddRegItem("普通费率", "8100", "3R/W", 0, "", 16);
            AddRegItem("周末费率", "8110", "3R/W", 0, "", 16);
            AddRegItem("假日费率", "8130", "3R/W", 0, "", 16);
            AddRegItem("假日", "8140", "3R/W", 0, "", 100);
            AddRegItem("时间日期", "8120", "3R/W", 0, "", 4);

            AddRegItem("频率", "0130", "34R", 2, "Hz", 1);
            AddRegItem("电压", "0131", "34R", 2, "V", 1);

            AddRegItem("电流", "0139", "34R", 3, "A", 2);

            AddRegItem("有功功率", "0140", "34R", 3, "kW", 2);

            AddRegItem("无功功率", "0148", "34R", 3, "kvar", 2);

            AddRegItem("视在功率", "0150", "34R", 3, "kVA", 2);

            AddRegItem("功率因素", "0158", "34R", 3, "", 1);
            AddRegItem("有功电量", "A000", "34R", 0, "", 10);
            AddRegItem("无功电量", "A01E", "34R", 0, "", 10);
            AddRegItem("历史需量", "A030", "3R", 0, "", 60);
            AddRegItem("清电量", "FFF0", "34W", 0, "", 10);
        }

        /// <summary>
        /// A description longer than 50 characters drops the entry without advancing the counter,
        /// so OrderIndex still matches list position. DataLen is 255 when the caller omits it.
        /// </summary>
        private void AddRegItem(string strExplain, string strReg, string OptType, byte ScaleNum, string UnitName,byte DataLen=255)
        {
            if (strExplain.Length > 50)
            {
                return;
            }
            RegItem item = new RegItem();
            item.strExplain = strExplain;
            item.OptType = OptType;
            item.DataLen = DataLen;
            item.strReg = strReg;
            item.byteReg = new byte[2];
            // strReg must begin with four hex digits, or Convert or Substring throws. "003C"
            // becomes 0x00 then 0x3C, high byte first as Modbus sends addresses.
            item.byteReg[0] = Convert.ToByte(strReg.Substring(0, 2), 16);
            item.byteReg[1] = Convert.ToByte(strReg.Substring(2, 2), 16);
            item.ScaleNum = ScaleNum;
            item.UnitName = UnitName;
            item.OrderIndex = this._obisNum;
            this._obisNum += 1;
            this._regList.Add(item);
        }

        /// <summary>
        /// Returns the first entry visible for the current meter type whose strReg equals OBIS. The
        /// comparison is ordinal and case-sensitive, so "000b" does not match "000B". On null or no
        /// match it returns false and leaves OBISInfo unchanged.
        /// </summary>
        public bool GetOBISItemInfo(string OBIS, ref RegItem OBISInfo)
        {
            bool result = false;
            if(OBIS==null)
                return result;
                // Only the first _obisNum entries are scanned, which is the whole list when it was
                // filled only through AddRegItem.
                for (int i = 0; i < this._obisNum; i++)
            {
                if (_meterType)
                {
                    if (_regList[i].OptType.Contains("1") == false &&
                        _regList[i].OptType.Contains("2") == false)
                    {
                        continue;
                    }                   
                }
                else
                {
                    if (_regList[i].OptType.Contains("3") == false &&
                        _regList[i].OptType.Contains("4") == false)
                    {
                        continue;
                    }

                }
                if (this._regList[i].strReg == OBIS)
                {
                    OBISInfo = this._regList[i];
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the entry at that position without applying the meter type filter. An index at
        /// or past _obisNum returns false and leaves item unchanged.
        /// </summary>
        public bool GetOBISItemInfo(ushort nOrderIndex, ref RegItem item)
        {
            bool result = false;
            if (nOrderIndex < 0 || nOrderIndex >= this._obisNum)
            {
                return result;
            }
            item = this._regList[nOrderIndex];
            result = true;
            return result;
        }

        //write寄存器，不能为负数
        public byte[] modWriteDatas(ModbusCmdType Opt, byte[] Reg, int Len, byte[] Datas, byte key = 0)
        {
            // Frame layout: address, function code, two register bytes, register count, byte
            // count, data, CRC.
            List<byte> packet = new List<byte>();

            packet.Add(this.mAddress);

            packet.Add((byte)Opt);

            packet.AddRange(Reg);

            // The register count goes high byte first, and the byte count after it is twice the
            // low byte. For Len 2 that gives 0x00 0x02 0x04.
            packet.Add((byte)(Len / 256));
            packet.Add((byte)(Len % 256));
            packet.Add((byte)((Len % 256) * 2));
            packet.AddRange(Datas);
            // The CRC covers every byte added so far and is appended low byte first.
            packet.AddRange(CRC16(packet.ToArray(), 0, packet.Count));
            // With key 0 the plain frame is returned. Otherwise the frame, CRC included, is
            // encrypted into a buffer of equal length, and the key is added after it, where
            // modBackData and checkCRC16 read it back.
            if (key == 0)
                return packet.ToArray();
            byte[] ret = packet.ToArray();
            byte[] result_str = new byte[packet.Count];
            quarezoEncrypt.S().QUAREZO_Encrypt(ref ret, ref result_str, key, (byte)(packet.Count));
            packet.Clear();
            packet.AddRange(result_str);
            packet.Add(key);
            return packet.ToArray();
        }

        //write 单个寄存器
        public byte[] modWriteData(ModbusCmdType Opt, byte[] Reg, byte[] Datas, byte key=0)
        {
            // No count or byte-count field is inserted, so Datas must already hold the value bytes
            // in wire order, right after the register bytes.
            List<byte> packet = new List<byte>();

            packet.Add(this.mAddress);
            
            packet.Add((byte)Opt);

            packet.AddRange(Reg);

            packet.AddRange(Datas);

            packet.AddRange(CRC16(packet.ToArray(), 0, packet.Count));
            if (key == 0)
                return packet.ToArray();
            byte[] ret = packet.ToArray();
            byte[] result_str = new byte[packet.Count];
            quarezoEncrypt.S().QUAREZO_Encrypt(ref ret, ref result_str, key, (byte)(packet.Count));
            packet.Clear();
            packet.AddRange(result_str);
            packet.Add(key);
            return packet.ToArray();
        }

        /// <summary>
        /// Frame layout: address, function code, two register bytes, a two-byte register count,
        /// then CRC. Key handling matches the write builders.
        /// </summary>
        public byte[] modReadData(ModbusCmdType Opt, byte[] Reg, int Len, byte key=0)
        {
            List<byte> data_packet = new List<byte>();

            data_packet.Add(this.mAddress);

            data_packet.Add((byte)Opt);

            data_packet.AddRange(Reg);

            // The count goes high byte first, so Len 10 gives 0x00 0x0A.
            data_packet.Add((byte)(Len / 256));
            data_packet.Add((byte)(Len % 256));

            data_packet.AddRange(CRC16(data_packet.ToArray(), 0, data_packet.Count));
            if (key == 0)
                return data_packet.ToArray();
            byte[] ret = data_packet.ToArray();
            byte[] result_str = new byte[data_packet.Count];
            quarezoEncrypt.S().QUAREZO_Encrypt(ref ret, ref result_str, key, (byte)(data_packet.Count));
            data_packet.Clear();
            data_packet.AddRange(result_str);
            data_packet.Add(key);
            return data_packet.ToArray();
        }

        /// <summary>
        /// Strips and applies the trailing key, checks the CRC and the echoed function code, and
        /// copies the payload into realdata for reads and for writes to register 0x00 'N'. It
        /// returns true only when the CRC matches and the function code matches Opt.
        /// </summary>
        public bool modBackData(byte[] data, ModbusCmdType Opt, byte[] Reg, ref byte[] realdata)
        {
            if (data.Length < 4) return false;
            byte[] decrypt = new byte[data.Length-1];
            // The last byte is always taken as the key, even for unencrypted replies. With key 0
            // nothing is decrypted and nResult_Str is the same array as decrypt.
            byte key = data[data.Length - 1];
            Array.Copy(data, 0, decrypt, 0, data.Length - 1);
            byte[] nResult_Str = decrypt;
            if (key != 0)
            {
                quarezoEncrypt.S().QUAREZO_Decrypt(ref decrypt, ref nResult_Str, key, (byte)(data.Length - 1));
            }
            int Len = nResult_Str.Length;
            // The CRC is recomputed over all but the last two bytes and compared with them, low
            // byte first.
            byte[] crc = CRC16(nResult_Str, 0, Len - 2);
            if (crc[0] == nResult_Str[Len - 2] && crc[1] == nResult_Str[Len - 1])
            {
                if (Opt == ModbusCmdType._write || Opt == ModbusCmdType._writeBlock)
                {
                    // Byte 1 of the reply must echo the request's function code.
                    if ((Opt == ModbusCmdType._write && nResult_Str[1] == (byte)ModbusCmdType._write) ||
                        (Opt == ModbusCmdType._writeBlock && nResult_Str[1] == (byte)ModbusCmdType._writeBlock)
                        )
                    {
                        // Only for register bytes 0x00 and 'N' is a write reply's payload copied
                        // out. Any other accepted write reply returns true and leaves realdata as
                        // passed in.
                        if(Reg[0]==0&&Reg[1]==(byte)'N')
                        {
                            List<byte> nDataList = new List<byte>();
                            // Byte 2 holds the payload length and the payload starts at byte 3. A
                            // length of 4 copies bytes 3 to 6.
                            for (int i = 3; i < nResult_Str[2] + 3; i++)
                            {
                                nDataList.Add(nResult_Str[i]);
                            }
                            realdata = nDataList.ToArray();
                        }
                        return true;
                    }
                    // A write reply whose function code does not match returns false without
                    // touching realdata.
                    return false;
                }
                else if (Opt == ModbusCmdType._read && nResult_Str[1] == (byte)ModbusCmdType._read)
                {
                    List<byte> nDataList = new List<byte>();
                    for (int i = 3; i < nResult_Str[2] + 3; i++)
                    {
                        nDataList.Add(nResult_Str[i]);
                    }
                    realdata = nDataList.ToArray();
                    return true;
                }
                else
                {
                    // A valid CRC with a function code that fits neither branch sets realdata to
                    // the single byte 1 and returns false.
                    realdata = new byte[] { 1 };
                }
            }
            else
            {
                // A CRC mismatch also sets realdata to the single byte 1 and returns false.
                realdata = new byte[] { 1 };
            }
            return false;
        }

        /// <summary>
        /// Modbus CRC-16. It starts at 0xFFFF and xors each byte in. It then shifts eight times,
        /// xoring 0xA001 after each shift whose dropped bit was 1. The result is returned low byte
        /// first, the order a Modbus frame carries it.
        /// </summary>
        public byte[] CRC16(byte[] tempCmd, int index, int len)
        {
            ushort crc_modbus = 0xFFFF;
            // len is used as an end position rather than a count. Every call here passes index 0,
            // where the two mean the same.
            for (int i = index; i < len; i++)
            {
                crc_modbus ^= tempCmd[i];

                for (int j = 0; j < 8; j++)
                {
                    if ((crc_modbus & 0x01) != 0)
                    {
                        crc_modbus >>= 1;
                        crc_modbus ^= 0xA001;
                    }
                    else
                    {
                        crc_modbus >>= 1;
                    }
                }
            }
            return new byte[] { (byte)(crc_modbus % 256), (byte)(crc_modbus / 256) };
        }

        /// <summary>
        /// Uses the same key handling as modBackData but checks only the CRC. The Len argument is
        /// discarded and replaced by the frame length once the key byte is removed.
        /// </summary>
        public bool checkCRC16(byte[] data, int Len)
        {
            byte[] ret = new byte[data.Length - 1];
            byte key = data[data.Length - 1];
            Array.Copy(data, 0, ret, 0, data.Length - 1);
            byte[] nResult_Str = ret;
            if (key != 0)
            {
                quarezoEncrypt.S().QUAREZO_Decrypt(ref ret, ref nResult_Str, key, (byte)(data.Length - 1));
                // A decrypted frame is passed to the onMonitor callback, when one is set, before
                // it is checked.
                if (quarezoCumClass.S().onMonitor != null)
                    quarezoCumClass.S().onMonitor(nResult_Str, Color.Brown,false);
            }
            Len = nResult_Str.Length;
            // A frame shorter than two bytes after the key is removed is rejected here. With
            // exactly two bytes, the CRC of zero bytes, 0xFF 0xFF, is what has to match.
            if (Len - 2 < 0) return false;
            byte[] crc = CRC16(nResult_Str, 0, Len - 2);
            if (crc[0] == nResult_Str[Len - 2] && crc[1] == nResult_Str[Len - 1])
                return true;
            return false;
        }

        /// <summary>
        /// Maps "R", "W" and "WB" to read, write and block write. Any other string, null included,
        /// falls back to read.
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
                    break;
            }
            return ModbusCmdType._read;
        }
    }
}
