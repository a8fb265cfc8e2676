/*
 * Holds the fixed table of IEC 62056-21 register codes the infrared read screen can ask for, and
 * builds the read command frame for one of them. The single instance is made on the first call to
 * S(), whose constructor fills the table once. Lookups then go either by code string or by
 * position, and StrCommand turns a code and an operation letter into the bytes to send.
 */
using System.Collections.Generic;
using System.Text;

namespace SolneZo
{
    //IEC 1107 (IEC 62056-21) 红外读表
    class quarezo1107
    {
        private static quarezo1107 _this = null;
        /// <summary>
        /// Counts the entries added through AddOBISItem, so it gives each new entry its OrderIndex;
        /// both lookups take it as the table size.
        /// </summary>
        private ushort _obisNum = 0;

        public static quarezo1107 S()
        {
            if (quarezo1107._this == null)
            {
                quarezo1107._this = new quarezo1107();
            }
            return quarezo1107._this;
        }

        public List<OBISItem> _obisList = new List<OBISItem>();

        private quarezo1107()
        {
            this.initObisList();
        }

        //编码中 ':' ';' '<' '=' '>' 即十六进制的 A-E
        private void initObisList()
        {
            // Resetting the list and the counter together keeps each entry's OrderIndex equal to
            // its position in the list, which GetOBISItemInfo(ushort) relies on.
            _obisList.Clear();
            _obisNum = 0;

            // Thirty-two entries in all, numbered 0 to 31 in the order written here; each code is
            // kept both as text and as its raw ASCII bytes.
            AddOBISItem("表号", "0030", "1234R", "");
            AddOBISItem("版本", "0100", "1234R", "");
            AddOBISItem("时间日期", "01>0", "1234R", "");
            AddOBISItem("Modbus波特率", "0131", "1234R", "");
            AddOBISItem("合成代码", "00=0", "1234R", "");
            AddOBISItem("CRC code", "0270", "1234R", "");
            AddOBISItem("LCD显示内容", "0120", "1234R", "");

            AddOBISItem("有功状态字", "0150", "34R", "");
            AddOBISItem("电压", "0070", "34R", "V");
            AddOBISItem("电流", "0080", "34R", "A");
            AddOBISItem("有功功率", "0090", "34R", "kW");
            AddOBISItem("无功功率", "00:0", "34R", "kvar");
            AddOBISItem("视在功率", "00;0", "34R", "kVA");

            AddOBISItem("有功电量", "0050", "13R", "kWh");
            AddOBISItem("总无功电量", "0060", "13R", "kvarh");
            AddOBISItem("正向有功电量", "0051", "13R", "kWh");
            AddOBISItem("反向有功电量", "0052", "13R", "kWh");
            AddOBISItem("正向无功电量", "0061", "13R", "kvarh");
            AddOBISItem("反向无功电量", "0062", "13R", "kvarh");

            AddOBISItem("L1有功电量", "0053", "3R", "kWh");
            AddOBISItem("L2有功电量", "0054", "3R", "kWh");
            AddOBISItem("L3有功电量", "0055", "3R", "kWh");
            AddOBISItem("L1无功电量", "0063", "3R", "kvarh");
            AddOBISItem("L2无功电量", "0064", "3R", "kvarh");
            AddOBISItem("L3无功电量", "0065", "3R", "kvarh");

            AddOBISItem("最大需量", "01<0", "13R", "kW");
            AddOBISItem("需量时间", "01=0", "13R", "");
            AddOBISItem("时段表1-4,时区表", "0210", "13R", "");
            AddOBISItem("时段表5-8,时区表", "0221", "13R", "");
            AddOBISItem("假日周末费率", "0230", "13R", "");
            AddOBISItem("假日", "0240", "13R", "");
            AddOBISItem("时令开关", "0250", "13R", "");
        }

        private void AddOBISItem(string szOBISName, string strOBIS, string OptType, string UnitName)
        {
            OBISItem item = new OBISItem();
            item.strExplain = szOBISName;
            item.strOBIS = strOBIS;
            // In ASCII, ':' through '>' are the single bytes right after '9', so every code here
            // is exactly four bytes.
            item.szOBIS = Encoding.ASCII.GetBytes(strOBIS);
            item.OptType = OptType;
            item.UnitName = UnitName;
            item.OrderIndex = this._obisNum;
            this._obisNum += 1;
            this._obisList.Add(item);
        }

        public bool GetOBISItemInfo(string strOBIS, ref OBISItem OBISInfo)
        {
            // Linear scan where the first entry with an exactly equal code wins; when none
            // matches, the ref argument keeps the value passed in and false is returned.
            for (int i = 0; i < this._obisNum; i++)
            {
                if (this._obisList[i].strOBIS == strOBIS)
                {
                    OBISInfo = this._obisList[i];
                    return true;
                }
            }
            return false;
        }

        public bool GetOBISItemInfo(ushort nOrderIndex, ref OBISItem item)
        {
            // With the table built here, an index of 32 or more returns false and leaves item as
            // it was.
            if (nOrderIndex >= this._obisNum)
            {
                return false;
            }
            item = this._obisList[nOrderIndex];
            return true;
        }

        //命令: SOH opt '1' STX 编码 '(' 数据 ')' ETX BCC, BCC为SOH之后至ETX的异或
        public byte[] StrCommand(string strOBIS, string opt, string data)
        {
            // Example for StrCommand("01>0", "R", ""): SOH, 'R', '1', STX, '0', '1', '>', '0',
            // '(', ')', ETX, then the BCC.
            List<byte> packet = new List<byte>();
            packet.Add(0x01);
            packet.AddRange(Encoding.ASCII.GetBytes(opt + "1"));
            packet.Add(0x02);
            packet.AddRange(Encoding.ASCII.GetBytes(strOBIS + "(" + data + ")"));
            packet.Add(0x03);

            byte bcc = 0;
            // Starting at 1 leaves SOH out of the XOR while STX and ETX are included; for the
            // frame above the running XOR ends at 0x6C.
            for (int i = 1; i < packet.Count; i++)
            {
                bcc ^= packet[i];
            }
            packet.Add(bcc);
            return packet.ToArray();
        }
    }
}
