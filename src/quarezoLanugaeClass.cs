/*
 * Keeps a fixed table that pairs Chinese UI texts with English ones and translates a Chinese text
 * into the currently selected language. The singleton is created and filled on the first call to
 * S(). After that, CurrentLanuage decides what GetTranslateNameByChinese returns. With Chinese
 * selected the input passes straight through. With another supported language the text is looked
 * up by exact Chinese match, and a text missing from the table comes back unchanged. Only Init
 * adds to the table, so entry positions stay fixed once S() has returned.
 */
using System.Collections.Generic;

namespace SolneZo
{
    class quarezoLanugaeClass
    {
        /// <summary>
        /// Lazily created single instance; S() creates and fills it in one step, so any caller that
        /// goes through S() sees a populated table.
        /// </summary>
        private static quarezoLanugaeClass _this = null;
        public static quarezoLanugaeClass S()
        {
            if (_this == null)
            {
                _this = new quarezoLanugaeClass();
                // Init runs only on this first call, right after construction, so the table is
                // filled once per process.
                _this.Init();
            }
            return _this;
        }

        /// <summary>
        /// Starts at the zero value of LANUAGESUPPORT until CurrentLanuage is set.
        /// </summary>
        LANUAGESUPPORT _CurLanuage;
        /// <summary>
        /// The setter does no validation; an out-of-range value is only caught later, when
        /// GetTranslateNameByChinese checks the range.
        /// </summary>
        public LANUAGESUPPORT CurrentLanuage
        {
            set { _CurLanuage = value; }
            get { return _CurLanuage; }
        }

        /// <summary>
        /// Entries are kept in insertion order. Each entry's nKeyIndex equals its position in this
        /// list, because AddLanuageItem reads Count before adding.
        /// </summary>
        private List<SLanuageItem> m_ItemLanuageList = new List<SLanuageItem>();

        /// <summary>
        /// One translation entry. Name holds one text per language, indexed by casting a
        /// LANUAGESUPPORT value to int.
        /// </summary>
        public struct SLanuageItem
        {
            public int nKeyIndex;
            public string[] Name;
        }

        /// <summary>
        /// Order matters for lookup, since the scan returns the first entry whose Chinese text
        /// matches. Duplicate Chinese keys are accepted without complaint.
        /// </summary>
        private void Init()
        {
            AddLanuageItem("上位机","PC Software");
            AddLanuageItem("通讯方式","Communication");
            AddLanuageItem("串口","Serial ports");
            AddLanuageItem("网络","Wlan");
            AddLanuageItem("文档格式不正确!", "Document format is not correct!");
            AddLanuageItem("单节表", "Single-phase Meter");
            AddLanuageItem("三相表", "Three-phase Meter");
            AddLanuageItem("普通表", "Normal type");
            AddLanuageItem("费率表", "Tariff type");
            // The leading space in the English text is stored and returned as is; the Chinese key
            // has none. The same holds for " Successfully" below.
            AddLanuageItem("值错误", " value is wrong");
            AddLanuageItem("费率", "Tariff");
            AddLanuageItem("导出", "Export");
            AddLanuageItem("导入", "Import");

            // The colon is part of the Chinese key, so "串口:" and "串口" are separate entries giving
            // "Port:" and "Serial ports". Some English texts here keep the colon and others, such
            // as "DataBits", drop it.
            AddLanuageItem("串口:", "Port:");
            AddLanuageItem("波特率:", "Baudrate:");
            AddLanuageItem("校验位:", "Parity:");
            AddLanuageItem("数据位:", "DataBits");
            AddLanuageItem("停止位:", "StopBits");
            AddLanuageItem("取消", "Cancel");

            
            AddLanuageItem("集中器", "Concentrator");
            AddLanuageItem("电表", "Meter");
            
            AddLanuageItem("表号", "Meter Number");
            AddLanuageItem("密码", "Password");
            AddLanuageItem("通讯ID", "Meter ID");

            AddLanuageItem("召读", "Read");
            AddLanuageItem("设置", "Write");
            AddLanuageItem("序号", "Serial number");
            AddLanuageItem("项目", "Items");
            AddLanuageItem("寄存器", "Register");
            AddLanuageItem("选择读取项", "Choose Items");
            // "召读", "读" and "读取" are distinct keys that all translate to "Read".
            AddLanuageItem("读", "Read");
            AddLanuageItem("读取", "Read");
            AddLanuageItem("错误", "Error");
            AddLanuageItem("超时", "Time out");
            AddLanuageItem("清", "Clear ");
            AddLanuageItem("成功", " Successfully");
            AddLanuageItem("设置端口", "Port1");
            AddLanuageItem("透传端口", "Port2");
            AddLanuageItem("集中器列表", "Concentrator List");
            AddLanuageItem("电表列表", "Meter List");
            AddLanuageItem("监视", "Monitor Form");
            AddLanuageItem("打开", "On");
            AddLanuageItem("关闭", "Off");
            AddLanuageItem("此命令需要较长时间，请等待", "this command needs a long time，please wait for a moment");
            AddLanuageItem("全选", "ALL");
            AddLanuageItem("反选", "Invert");
            AddLanuageItem("清除", "Clear");
            AddLanuageItem("参数", "Parameter");
            AddLanuageItem("序列号", "Serial number");
            // These keys are the same Chinese texts used as register descriptions in the
            // quarezoModBus table.
            AddLanuageItem("Modbus地址", "Modbus ID");
            AddLanuageItem("Modbus波特率", "Modbus Baudrate");
            AddLanuageItem("版本", "Version");
            AddLanuageItem("软件版本", "Software Version");
            AddLanuageItem("硬件版本", "Hardware Version");
            AddLanuageItem("SO输出比率", "SO output rate ");
            AddLanuageItem("合成代码", "Combined Code");
            AddLanuageItem("假日周末费率", "HOLIDAY-WEEKEND Tariff");
            AddLanuageItem("假日", "HOLIDAY");
            AddLanuageItem("费率使能", "Tariff Enable");
            AddLanuageItem("周末", "WEEKEND");
            AddLanuageItem("普通费率", "WEEKDAY Tariff");
            AddLanuageItem("假日费率", "HOLIDAY Tariff");
            AddLanuageItem("周末费率", "WEEKEND Tariff");
            AddLanuageItem("LCD轮显时间", "LCD Cycle time");
            AddLanuageItem("电压", "Voltage");
            AddLanuageItem("L1电压", "L1 Voltage");
            AddLanuageItem("L2电压", "L2 Voltage");
            AddLanuageItem("L3电压", "L3 Voltage");
            AddLanuageItem("频率", "Grid Frequency");
            AddLanuageItem("电流", "Current");
            AddLanuageItem("L1电流", "L1 Current");
            AddLanuageItem("L2电流", "L2 Current");
            AddLanuageItem("L3电流", "L3 Current");
            AddLanuageItem("有功功率", "Active Power");
            AddLanuageItem("无功(反向有功)功率", "Reactive(active reverse)Power");	
            AddLanuageItem("无功功率", "Reactive Power");
            // Short keys such as "总" match only that exact text; a longer label that contains it
            // is not translated piece by piece.
            AddLanuageItem("总", "Total");

            AddLanuageItem("总有功功率", "Total Active Power");
            AddLanuageItem("L1有功功率", "L1 Active Power");
            AddLanuageItem("L2有功功率", "L2 Active Power");
            AddLanuageItem("L3有功功率", "L3 Active Power");

            AddLanuageItem("总无功功率", "Total reactive power");
            AddLanuageItem("L1无功功率", "L1 reactive power");
            AddLanuageItem("L2无功功率", "L2 reactive power");
            AddLanuageItem("L3无功功率", "L3 reactive power");

            AddLanuageItem("总视在功率", "Total Apparent Power");
            AddLanuageItem("视在功率", "Apparent Power");
            AddLanuageItem("L1视在功率", "L1 Apparent Power");
            AddLanuageItem("L2视在功率", "L2 Apparent Power");
            AddLanuageItem("L3视在功率", "L3 Apparent Power");

            AddLanuageItem("总功率因素", "Total Power Factor");
            AddLanuageItem("功率因素", "Power Factor");
            AddLanuageItem("L1功率因素", "L1 Power Factor");
            AddLanuageItem("L2功率因素", "L2 Power Factor");
            AddLanuageItem("L3功率因素", "L3 Power Factor");

            AddLanuageItem("时间日期", "DateTime");
            AddLanuageItem("日期", "Date");
            AddLanuageItem("系统时间", "System Time");

            AddLanuageItem("总有功电量", "Total Active Energy");
            AddLanuageItem("有功电量", "Active Energy");
            AddLanuageItem("L1有功电量", "L1 Total Active Energy");
            AddLanuageItem("L2有功电量", "L2 Total Active Energy");
            AddLanuageItem("L3有功电量", "L3 Total Active Energy");
            AddLanuageItem("正向有功电量", "Forward Active Energy");	
			AddLanuageItem("正向","Forward");	
            AddLanuageItem("L1正向有功电量", "L1 Forward Active Energy");
            AddLanuageItem("L2正向有功电量", "L2 Forward Active Energy");
            AddLanuageItem("L3正向有功电量", "L3 Forward Active Energy");
            AddLanuageItem("反向有功电量", "Reverse Active Energy");
			AddLanuageItem("反向","Reverse");
            AddLanuageItem("L1反向有功电量", "L1 Reverse Active Energy");
            AddLanuageItem("L2反向有功电量", "L2 Reverse Active Energy");
            AddLanuageItem("L3反向有功电量", "L3 Reverse Active Energy");

            AddLanuageItem("总无功电量", "Total Reactive Energy");
            AddLanuageItem("无功(反向有功)电量", "Reactive(active reverse)energy");
            AddLanuageItem("无功电量", "Reactive Energy");
            AddLanuageItem("L1无功电量", "L1 Reactive Energy");
            AddLanuageItem("L2无功电量", "L2 Reactive Energy");
            AddLanuageItem("L3无功电量", "L3 Reactive Energy");
            AddLanuageItem("正向无功电量", "Forward Reactive Energy");
            AddLanuageItem("L1正向无功电量", "L1 Forward Reactive Energy");
            AddLanuageItem("L2正向无功电量", "L2 Forward Reactive Energy");
            AddLanuageItem("L3正向无功电量", "L3 Forward Reactive Energy");
            AddLanuageItem("反向无功电量", "Reverse Reactive Energy");
            AddLanuageItem("L1反向无功电量", "L1 Reverse Reactive Energy");
            AddLanuageItem("L2反向无功电量", "L2 Reverse Reactive Energy");
            AddLanuageItem("L3反向无功电量", "L3 Reverse Reactive Energy");

            // Each tariff T1 to T4 repeats the same six active and reactive energy labels,
            // prefixed with its tariff name in both languages.
            AddLanuageItem("T1总有功电量", "T1 Total Active Energy");
            AddLanuageItem("T1正向有功电量", "T1 Forward Active Energy");	
            AddLanuageItem("T1反向有功电量", "T1 Reverse Active Energy");
            AddLanuageItem("T1总无功电量", "T1 Total Reactive Energy");
            AddLanuageItem("T1正向无功电量", "T1 Forward Reactive Energy");
            AddLanuageItem("T1反向无功电量", "T1 Reverse Reactive Energy");

            AddLanuageItem("T2总有功电量", "T2 Total Active Energy");
            AddLanuageItem("T2正向有功电量", "T2 Forward Active Energy");	
            AddLanuageItem("T2反向有功电量", "T2 Reverse Active Energy");
            AddLanuageItem("T2总无功电量", "T2 Total Reactive Energy");
            AddLanuageItem("T2正向无功电量", "T2 Forward Reactive Energy");
            AddLanuageItem("T2反向无功电量", "T2 Reverse Reactive Energy");

            AddLanuageItem("T3总有功电量", "T3 Total Active Energy");
            AddLanuageItem("T3正向有功电量", "T3 Forward Active Energy");	
            AddLanuageItem("T3反向有功电量", "T3 Reverse Active Energy");
            AddLanuageItem("T3总无功电量", "T3 Total Reactive Energy");
            AddLanuageItem("T3正向无功电量", "T3 Forward Reactive Energy");
            AddLanuageItem("T3反向无功电量", "T3 Reverse Reactive Energy");

            AddLanuageItem("T4总有功电量", "T4 Total Active Energy");
            AddLanuageItem("T4正向有功电量", "T4 Forward Active Energy");	
            AddLanuageItem("T4反向有功电量", "T4 Reverse Active Energy");
            AddLanuageItem("T4总无功电量", "T4 Total Reactive Energy");
            AddLanuageItem("T4正向无功电量", "T4 Forward Reactive Energy");
            AddLanuageItem("T4反向无功电量", "T4 Reverse Reactive Energy");

            // Intervals 1 to 8 are separate keys. The unnumbered "时段表" further down maps to "TIME
            // interval " with a trailing space.
            AddLanuageItem("时段表1", "TIME interval 1");
            AddLanuageItem("时段表2", "TIME interval 2");
            AddLanuageItem("时段表3", "TIME interval 3");
            AddLanuageItem("时段表4", "TIME interval 4");
            AddLanuageItem("时段表5", "TIME interval 5");
            AddLanuageItem("时段表6", "TIME interval 6");
            AddLanuageItem("时段表7", "TIME interval 7");
            AddLanuageItem("时段表8", "TIME interval 8");
			AddLanuageItem("时区表", "TIME zone");
			AddLanuageItem("时段表", "TIME interval ");
            AddLanuageItem("开始时间", "Start Time");
            AddLanuageItem("开始日期", "Start Date");
            AddLanuageItem("计量模式", "Measurement mode");
            AddLanuageItem("有功无功计量", "Active and reactive");
            AddLanuageItem("有功正反向计量", "Positive and negative");
            AddLanuageItem("显示位数", "Number of digits");
            AddLanuageItem("不可设", "Disabled");
            AddLanuageItem("可设", "Enable");
            AddLanuageItem("SO输出类型", "SO output type");
            AddLanuageItem("有功", "Active");
            AddLanuageItem("无功", "Reactive");
            AddLanuageItem("秒脉冲", "Second pulse");
            AddLanuageItem("项目", "Item");
            AddLanuageItem("值", "Value");
            AddLanuageItem("保存", "Save");
            AddLanuageItem("添加", "ADD");
            AddLanuageItem("删除", "DELETE");
            AddLanuageItem("LCD显示内容", "LCD Display state");
            AddLanuageItem("有功状态字", "Active status word");
            AddLanuageItem("可操作电量", "Resettable kWh");
            AddLanuageItem("最大需量", "Maximum demand");
            AddLanuageItem("清可操作电量", "Clear Resettable kWh");
            AddLanuageItem("清最大需量", "Clear Maximum demand");
            AddLanuageItem("需量时间", "Demand interval");
            AddLanuageItem("历史需量", "History Demand");
            AddLanuageItem("上一月需量", "Last 1 Month Demand");
            AddLanuageItem("上二月需量", "Last 2 Month Demand");
            AddLanuageItem("上三月需量", "Last 3 Month Demand");
            AddLanuageItem("上四月需量", "Last 4 Month Demand");
            AddLanuageItem("上五月需量", "Last 5 Month Demand");
            AddLanuageItem("上六月需量", "Last 6 Month Demand");
            AddLanuageItem("上七月需量", "Last 7 Month Demand");
            AddLanuageItem("上八月需量", "Last 8 Month Demand");
            AddLanuageItem("上九月需量", "Last 9 Month Demand");
            AddLanuageItem("上十月需量", "Last 10 Month Demand");
            AddLanuageItem("上十一月需量", "Last 11 Month Demand");
            AddLanuageItem("上十二月需量", "Last 12 Month Demand");
            AddLanuageItem("时间","Datetime");
            AddLanuageItem("时段表1-4,时区表", "TIME interval 1-4,TIME zone ");
            AddLanuageItem("时段表5-8,时区表", "TIME interval 5-8,TIME zone ");
            // These limit messages carry their numbers inside the text; nothing in this class
            // checks the limits.
            AddLanuageItem("最大日费率值可设置8", "The maximum day tariff of 8!");
            AddLanuageItem("最大时段表值可设置8", "The maximum TIME interval of 8!");
            AddLanuageItem("最大假日值可设置100", "The maximum Holiday Count of 100!");
            AddLanuageItem("最大假日值可设置30", "The maximum Holiday Count of 30!");
            AddLanuageItem("CT比率(仅互感式)", "CT Rate(only for CT)");
            AddLanuageItem("直接式", "Direct type");
            AddLanuageItem("互感式", "CT type");
            AddLanuageItem("时令开关", "Seasonal switch");
            AddLanuageItem("广播使能", "Broadcast enable");
            AddLanuageItem("密码错误", "Password Error");
            AddLanuageItem("modbus校验", "modbus Parity");
            AddLanuageItem("通讯结束", "Communication End");
            AddLanuageItem("通讯超时", "Communication timeout");

        }

        /// <summary>
        /// Appends one entry and returns its position. Only the two slots of Name are set, each
        /// through a cast of a LANUAGESUPPORT member, so both members must cast to 0 or 1 or the
        /// assignment throws.
        /// </summary>
        private int AddLanuageItem(string ChineseName, string EnglishName, int nLanuageType = -1, string otherName = "")
        {
            SLanuageItem item = new SLanuageItem();
            // Taking Count before Add gives the first entry 0, the second 1, and so on, matching
            // the list index.
            item.nKeyIndex = m_ItemLanuageList.Count;
            item.Name = new string[2];
            item.Name[(int)LANUAGESUPPORT._Lanuage_Chinese] = ChineseName;
            item.Name[(int)LANUAGESUPPORT._Lanuage_English] = EnglishName;
            m_ItemLanuageList.Add(item);

            return item.nKeyIndex;
        }


        /// <summary>
        /// Always returns a string. The ref overload clears strOutStr to "" first, so the preset
        /// value does not survive. The result is "" for an unsupported language, and the input
        /// itself for an unknown text under a supported language.
        /// </summary>
        public string GetTranslateNameByChinese(string strChineseName)
        {
            string strOutStr = strChineseName;

            GetTranslateNameByChinese(strChineseName, ref strOutStr);

            return strOutStr;
        }

        /// <summary>
        /// Returns true with the input when Chinese is selected. Returns false with "" when the
        /// language falls outside the valid range. Otherwise returns true with either the matched
        /// translation or the input unchanged.
        /// </summary>
        public bool GetTranslateNameByChinese(string strChineseName, ref string strOutStr)
        {
            // Cleared first so that the false path still leaves a defined empty result.
            strOutStr = "";

            // Chinese needs no lookup because the table keys are themselves Chinese.
            if (_CurLanuage == LANUAGESUPPORT._Lanuage_Chinese)
            {
                strOutStr = strChineseName;
                return true;
            }
            // _Lanuage_Unknown serves as the exclusive upper bound, so it and every value past it
            // are rejected, as are negative values.
            if (_CurLanuage < 0 || _CurLanuage >= LANUAGESUPPORT._Lanuage_Unknown)
            {
                return false;
            }

            // Linear scan using exact, case- and space-sensitive equality. The first match wins,
            // and the translation is read from the slot for the current language.
            for (int i = 0; i < m_ItemLanuageList.Count; i++)
            {
                if (m_ItemLanuageList[i].Name[(int)LANUAGESUPPORT._Lanuage_Chinese] == strChineseName)
                {
                    strOutStr = m_ItemLanuageList[i].Name[(int)_CurLanuage];
                    return true;
                }
            }
            // A text with no entry, such as "清电量", is returned untranslated and still reports
            // success.
            strOutStr = strChineseName;
            return true;
        }
    }
}
