/*
 * Shows the registers in quarezo1107.S()._obisList that are marked readable and match m_type in a
 * checkbox list, and sends one read command per checked row through RegEvent. Replies come back
 * through the FillinText override, which extracts the value between parentheses and passes it to
 * DowithValue. DowithValue turns the raw digits into readable text according to the register code.
 * showIntxt then appends that text both to ValueText and to quarezoToExcel's rows. Clear and Read
 * empty both targets together, so the on-screen text and the rows exported by Save stay in step.
 */
using System;
using System.Text;
using System.Windows.Forms;


namespace SolneZo
{
    public partial class UCmIrRead : UCbase
    {
        /// <summary>
        /// Filter that a register's OptType must contain, besides "R", to be listed; the
        /// parameterless constructor keeps "1".
        /// </summary>
        string m_type = "1";
        public UCmIrRead()
        {
            InitializeComponent();
        }
        public UCmIrRead(string str)
        {
            InitializeComponent();
            // Set after InitializeComponent but before Load fires, so IniReadbox sees the new
            // filter.
            m_type = str;
        }

        private void UCRead_Load(object sender, EventArgs e)
        {
            // Builds the columns and rows first; the caption lines after it only relabel the
            // buttons through the translation lookup.
            IniReadbox();

            butRead.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("召读");
            ClearValue.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("清除");
            button1.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("全选");
            button2.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("反选");
            myButton1.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("保存");
        }



        /// <summary>
        /// Adds three columns (index, translated description, register code) and one row per
        /// qualifying _obisList entry.
        /// </summary>
        private void IniReadbox()
        {
            listView1.Columns.Add(quarezoLanugaeClass.S().GetTranslateNameByChinese("序号"), 45, HorizontalAlignment.Left);
            listView1.Columns.Add(quarezoLanugaeClass.S().GetTranslateNameByChinese("项目"), 170, HorizontalAlignment.Left);
            listView1.Columns.Add(quarezoLanugaeClass.S().GetTranslateNameByChinese("寄存器"), 80, HorizontalAlignment.Left);
            string str = "";
            listView1.Items.Clear();
            int cnt = quarezo1107.S()._obisList.Count;
            for (int i = 0; i < cnt; i++)
            {
                // An entry is listed only if OptType contains both "R" and m_type; entries failing
                // either test get no row.
                if (quarezo1107.S()._obisList[i].OptType.Contains("R") && quarezo1107.S()._obisList[i].OptType.Contains(m_type))
                {
                    ListViewItem item = new ListViewItem();
                    item.SubItems.Clear();
                    // The ref overload writes the translation into str, which is reused for every
                    // row and overwritten before each use.
                    quarezoLanugaeClass.S().GetTranslateNameByChinese(quarezo1107.S()._obisList[i].strExplain, ref str);
                    // The row number is the count of rows already added plus one, not the position
                    // in _obisList; if only entries 0 and 2 qualify, they are numbered 1 and 2.
                    item.SubItems[0].Text = (listView1.Items.Count + 1).ToString();
                    item.SubItems.Add(str);
                    item.SubItems.Add(quarezo1107.S()._obisList[i].strOBIS);
                    // butRead_Click unboxes this Tag with (ushort), which only succeeds if
                    // OrderIndex was boxed as a ushort.
                    item.Tag = quarezo1107.S()._obisList[i].OrderIndex;   
                    listView1.Items.Add(item);
                }

            }
        }

        private void ClearValue_Click(object sender, EventArgs e)
        {
            // The export rows are emptied together with the text box so a later Save holds only
            // what is shown.
            quarezoToExcel.S().m_DataView.Rows.Clear();
            ValueText.Clear();
        }


        private void butRead_Click(object sender, EventArgs e)
        {

            // With nothing checked, the message is shown and neither the text nor the export rows
            // are cleared.
            if (listView1.CheckedItems.Count < 1)
            {
                MessageBox.Show(quarezoLanugaeClass.S().GetTranslateNameByChinese("选择读取项"));
                return;
            }
            quarezoToExcel.S().m_DataView.Rows.Clear();
            ValueText.Clear();

            // One OBISItem is reused; GetOBISItemInfo refills it through ref for each checked row
            // before it is read.
            OBISItem selectobis = new OBISItem();
            foreach (ListViewItem items in listView1.CheckedItems)
            {
                if (quarezo1107.S().GetOBISItemInfo((ushort)items.Tag, ref selectobis))
                {
                    // The "iec" prefix is what FillinText strips off obis.reg to recover the
                    // register code of a reply.
                    string strevent = "iec" + selectobis.strOBIS;
                    // Builds the read request for this code with operation "R" and no payload;
                    // RegEvent receives the key, the operation and the bytes.
                    byte[] b = quarezo1107.S().StrCommand(selectobis.strOBIS, "R", "");
                    RegEvent(strevent, "R", b);
                }
            }
        }
        private void ValueText_TextChanged(object sender, EventArgs e)
        {
            // Moving the caret to the end and scrolling keeps the newest appended value visible.
            ValueText.SelectionStart = ValueText.TextLength;
            ValueText.ScrollToCaret();
        }

        public override void FillinText(byte[] pData, int nDataLen, cmdBuild obis)
        {
            // Replace removes every "iec" in reg, giving back the bare code used in butRead_Click.
            string _obisstr = obis.reg.Replace("iec", "");
            OBISItem findobis = new OBISItem();
            string ValueStr = "";
            // Replies are handled only when the code is a known register and the operation was
            // "R"; anything else is dropped without output.
            if (quarezo1107.S().GetOBISItemInfo(_obisstr, ref findobis) && (string)obis.strOpt == "R")
            {
                string Read = Encoding.ASCII.GetString(pData, 0, nDataLen);
                // Decoding starts at byte 1, so the first byte is skipped and the text up to the
                // first '(' must equal the code; for bytes "X0030(123)", SplitStr[0] is "0030".
                string[] SplitStr = Encoding.ASCII.GetString(pData, 1, nDataLen - 1).Split('(');
                if (SplitStr[0] == _obisstr)
                {
                    // Takes the text between the first '(' and the next ')'; for "X0030(123)" this
                    // gives "123".
                    ValueStr = Read.Split('(')[1];
                    ValueStr = ValueStr.Split(')')[0];
                    DowithValue(ValueStr, findobis);
                }
            }
        }

        /// <summary>
        /// Only '1' maps to "Open"; every other character maps to "Close".
        /// </summary>
        string flag(char f1)
        {
            if (f1 == '1')
            {
                return "Open";
            }
            else
            {
                return "Close";
            }
        }

        /// <summary>
        /// Formats strValue according to obis.strOBIS, then prefixes the translated description and
        /// adds a blank line before calling showIntxt.
        /// </summary>
        void DowithValue(string strValue, OBISItem obis)
        {
            if (obis.strOBIS == "0030")
            {
                strValue = strValue.Trim();              
            }
            else if (obis.strOBIS == "0100")  //硬件、软件版本
            {
                strValue = strValue.Trim();
                // Inserts run from the right so earlier positions are not shifted; "12345678"
                // becomes "<software-version label>:12.34\r<hardware-version label>:56.78".
                strValue = strValue.Insert(6, ".");
                strValue = strValue.Insert(4, "\r" + quarezoLanugaeClass.S().GetTranslateNameByChinese("硬件版本") + ":");
                strValue = strValue.Insert(2, ".");
                strValue = strValue.Insert(0, quarezoLanugaeClass.S().GetTranslateNameByChinese("软件版本") + ":");
            }
            else if (obis.strOBIS == "01>0")//操作时间
            {
                // Expects 14 characters, inserted right to left: "12345678901234" becomes
                // "12-34-56 78 90:12:34".
                strValue = strValue.Insert(12, ":");
                strValue = strValue.Insert(10, ":");
                strValue = strValue.Insert(8, " ");
                strValue = strValue.Insert(6, " ");
                strValue = strValue.Insert(4, "-");
                strValue = strValue.Insert(2, "-");
            }
            else if (obis.strOBIS == "01=0")
            {
                // Only "1" and "2" give 15 and 30 minutes; "4" and every other value show "60
                // min".
                switch (strValue)
                {
                    case "1":
                        strValue = "15 min";
                        break;
                    case "2":
                        strValue = "30 min";
                        break;
                    case "4":
                        strValue = "60 min";
                        break;
                    default:
                        strValue = "60 min";
                        break;
                }
            }
            else if (obis.strOBIS == "0120")
            {
                string ValueStr = "";
                // Each character is one page, padded to 20 columns, with a line break after every
                // second page; "10" gives "Page:  01  Open" and "Page:  02  Close" on one line.
                for (int i = 0; i < strValue.Length; i++)
                {
                    ValueStr += ("Page:  " + ((i + 1).ToString("00")) + "  " + flag(strValue[i])).PadRight(20, ' ');
                    if (i % 2 == 1)
                    {
                        ValueStr += "\r";
                    }
                }

                strValue = ValueStr;
            }
            else if (obis.strOBIS == "0150")
            {
                string ValueStr = "";
                // Reads exactly five status characters in order; each is '1' for the positive text
                // and anything else for the negative text.
                if (strValue[0] == '1')
                {
                    ValueStr += "Verify right\r";
                }
                else
                {
                    ValueStr += "Verify error\r";
                }

                if (strValue[1] == '1')
                {
                    ValueStr += "EEPROM right\r";
                }
                else
                {
                    ValueStr += "EEPROM error\r";
                }
                if (strValue[2] == '1')
                {
                    ValueStr += "L1 power supply ON\r";
                }
                else
                {
                    ValueStr += "L1 power supply OFF\r";
                }
                if (strValue[3] == '1')
                {
                    ValueStr += "L2 power supply ON\r";
                }
                else
                {
                    ValueStr += "L2 power supply OFF\r";
                }
                if (strValue[4] == '1')
                {
                    ValueStr += "L3 power supply ON";
                }
                else
                {
                    ValueStr += "L3 power supply OFF";
                }
                strValue = ValueStr;
            }
            else if (obis.strOBIS == "0131")
            {
                // Codes 1 to 4 map to rates; any other value is shown unchanged and, as in every
                // branch but the last else, without UnitName.
                switch (strValue)
                {
                    case "1":
                        strValue = "9600";
                        break;
                    case "2":
                        strValue = "4800";
                        break;
                    case "3":
                        strValue = "2400";
                        break;
                    case "4":
                        strValue = "1200";
                        break;
                    default:
                        break;
                }
            }
            else if (obis.strOBIS == "00=0")
            {
                // Unlisted codes are left as received.
                switch (strValue)
                {
                    case "01":
                        strValue = "01 => Total = forward";
                        break;
                    case "04":
                        strValue = "04 => Total = reverse";
                        break;
                    case "05":
                        strValue = "05 => Total = forward + reverse";
                        break;
                    case "06":
                        strValue = "06 => Total = reverse - forward";
                        break;
                    case "09":
                        strValue = "09 => Total = forward - reverse";
                        break;
                    case "10":
                        strValue = "10 => Total = -(forward + reverse)";
                        break;
                    default:
                        break;
                }
            }
            else if (obis.strOBIS == "01<0" || obis.strOBIS == "0051" || obis.strOBIS == "0052" || obis.strOBIS == "0061" || obis.strOBIS == "0062")
            {
                // Needs at least four comma-separated fields; with unit U, "1,2,3,4" becomes "T1:1
                // U\rT2:2 U\rT3:3 U\rT4:4 U".
                string[] strallValue = strValue.Split(',');
                strValue = "T1:" + strallValue[0] + " "+obis.UnitName + "\r";
                strValue += "T2:" + strallValue[1] + " "+obis.UnitName + "\r";
                strValue += "T3:" + strallValue[2] + " "+obis.UnitName + "\r";
                strValue += "T4:" + strallValue[3] + " "+obis.UnitName;
            }
            else if (obis.strOBIS == "0090" || obis.strOBIS == "00:0" || obis.strOBIS == "00;0")
            {
                // First field is the total, the next three are L1 to L3.
                string[] strallValue = strValue.Split(',');
                strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese("总") + ":" + strallValue[0] + " "+obis.UnitName + "\r";
                strValue += "L1:" + strallValue[1] + " "+obis.UnitName + "\r";
                strValue += "L2:" + strallValue[2] + " "+obis.UnitName + "\r";
                strValue += "L3:" + strallValue[3] + " "+obis.UnitName;
            }
            else if (obis.strOBIS == "0070" || obis.strOBIS == "0080")
            {
                // Three fields, one per phase L1 to L3.
                string[] strallValue = strValue.Split(',');
                strValue = "L1:" + strallValue[0] + " "+obis.UnitName + "\r";
                strValue += "L2:" + strallValue[1] + " "+obis.UnitName + "\r";
                strValue += "L3:" + strallValue[2] + " "+obis.UnitName;
            }
            else if (obis.strOBIS == "0060" || obis.strOBIS == "0050")
            {
                // Five fields: the total followed by T1 to T4.
                string[] strallValue = strValue.Split(',');
                strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese("总") + ":" + strallValue[0] + " "+obis.UnitName + "\r";
                strValue += "T1:" + strallValue[1] + " "+obis.UnitName + "\r";
                strValue += "T2:" + strallValue[2] + " "+obis.UnitName + "\r";
                strValue += "T3:" + strallValue[3] + " "+obis.UnitName + "\r";
                strValue += "T4:" + strallValue[4] + " "+obis.UnitName;
            }
            else if (obis.strOBIS == "0064" || obis.strOBIS == "0063" || obis.strOBIS == "0065" || obis.strOBIS == "0053" || obis.strOBIS == "0054" || obis.strOBIS == "0055")
            {
                // Eight fields: the first four go under the translated forward heading, the next
                // four under the reverse heading.
                string[] strallValue = strValue.Split(',');
                strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese("正向") + "\r";
                strValue += "T1:" + strallValue[0] + " "+obis.UnitName + "\r";
                strValue += "T2:" + strallValue[1] + " "+obis.UnitName + "\r";
                strValue += "T3:" + strallValue[2] + " "+obis.UnitName + "\r";
                strValue += "T4:" + strallValue[3] + " "+obis.UnitName + "\r";
                strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("反向") + "\r";
                strValue += "T1:" + strallValue[4] + " "+obis.UnitName + "\r";
                strValue += "T2:" + strallValue[5] + " "+obis.UnitName + "\r";
                strValue += "T3:" + strallValue[6] + " "+obis.UnitName + "\r";
                strValue += "T4:" + strallValue[7] + " "+obis.UnitName;
            }

            else if (obis.strOBIS == "0210" || obis.strOBIS == "0221")
            {
                // Needs at least 240 characters: four 48-character blocks for interval and a fifth
                // for zone.
                string substr1 = strValue.Substring(0, 48);
                string substr2 = strValue.Substring(48, 48);
                string substr3 = strValue.Substring(96, 48);
                string substr4 = strValue.Substring(144, 48);
                string substr5 = strValue.Substring(192, 48);
                // The translated description must contain a comma; the part before it heads the
                // intervals, the part after it heads the zones.
                strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese(obis.strExplain).Split(',')[0] + "\r";
                strValue += interval(substr1);
                strValue += interval(substr2);
                strValue += interval(substr3);
                strValue += interval(substr4);
                strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese(obis.strExplain).Split(',')[1] + "\r";
                strValue += zone(substr5) + "\r";

            }
            else if (obis.strOBIS == "0250")
            {
                // After trimming, only "0" gives "OPEN"; any other value gives "CLOSE".
                strValue = strValue.Trim();
                if (strValue == "0")
                {
                    strValue = "OPEN";
                }
                else
                {
                    strValue = "CLOSE";
                }
            }
            else if (obis.strOBIS == "0230")
            {
                // Position 2 is used before position 0 so it still refers to the received text;
                // "0102" becomes "<weekend label>:<table label>01\r<holiday label>:<table
                // label>02".
                strValue = strValue.Insert(2, "\r" + quarezoLanugaeClass.S().GetTranslateNameByChinese("假日") + ":" + quarezoLanugaeClass.S().GetTranslateNameByChinese("时段表"));
                strValue = strValue.Insert(0, quarezoLanugaeClass.S().GetTranslateNameByChinese("周末") + ":" + quarezoLanugaeClass.S().GetTranslateNameByChinese("时段表"));
            }
            else if (obis.strOBIS == "0240")
            {  
                // holiday expects at least 120 characters.
                strValue = holiday(strValue);
            }
            else if (obis.strOBIS == "0270")
            {
                strValue = "Code " + strValue;
            }
            else
                strValue = strValue + " " + obis.UnitName;
            // Every branch ends here, so each value gets the translated description header and two
            // trailing line breaks.
            strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese(obis.strExplain) + ":" + "\r\n" + strValue + "\r\n\r\n";
            showIntxt(strValue);
        }

        /// <summary>
        /// Reads thirty 4-character entries, skips "0000", writes the rest as "ab-cd; " with a line
        /// break after every fifth, and returns "## null" when all are zero.
        /// </summary>
        string holiday(string str1)
        {
            string tempstr = "";
            int intercnt = 0;
            for (int i = 0; i < 30; i++)
            {
                string str = str1.Substring(i * 4, 4);
                if (str != "0000")
                {
                    str = str.Insert(2, "-");
                    tempstr += str + "; ";
                    intercnt++;
                    if (intercnt == 5)
                    {
                        tempstr += "\r";
                        intercnt = 0;
                    }
                }
            }

            if (tempstr == "")
            {
                tempstr = "null";
            }
            return "## " + tempstr+"\r";
        }

        /// <summary>
        /// Reads up to eight 6-character entries and stops at the first "000000", ignoring anything
        /// after it; "010203" becomes "01-02 03", and an empty result becomes "null".
        /// </summary>
        string zone(string str1)
        {
            string tempstr = "";
            for (int i = 0; i < 8; i++)
            {
                string str = str1.Substring(i * 6, 6);
                if (str == "000000")
                {
                    break;
                }
                else
                {
                    str = str.Insert(4, " ");
                    str = str.Insert(2, "-");
                }
                tempstr += str + "; ";
            }

            if (tempstr == "")
            {
                tempstr = "null";
            }
            return "## " + tempstr + "\r";
        }

        /// <summary>
        /// Same scan as zone but formats each entry as time and suffix; "083001" becomes "08:30
        /// T01".
        /// </summary>
        string interval(string str1)
        {
            string tempstr = "";
            for (int i = 0; i < 8; i++)
            {
                string str = str1.Substring(i * 6, 6);
                if (str == "000000")
                {
                    break;
                }
                else
                {
                    str = str.Insert(4, " T");
                    str = str.Insert(2, ":");
                }
                tempstr += str + "; ";
            }

            if (tempstr == "")
            {
                tempstr = "null";
            }
            return "## " + tempstr+"\r";
        }

        delegate void ShowInTxt(string strValue);
        /// <summary>
        /// When called off the UI thread it re-invokes itself through Invoke, which waits until the
        /// UI thread has appended the text.
        /// </summary>
        public override void showIntxt(string strValue)
        {
            if (ValueText.InvokeRequired)
            {
                ShowInTxt ad = new ShowInTxt(showIntxt);
                this.Invoke(ad, strValue);
            }
            else
            {
                ValueText.AppendText(strValue);
                // Adding the same text to the export rows keeps Save in step with the text box.
                quarezoToExcel.S().Adddatagridview(strValue);
            }

        }

        private void button1_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listView1.Items)
            {
                item.Checked = true;
            }
        }

        /// <summary>
        /// Inverts each row's check state independently.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listView1.Items)
            {
                if (item.Checked)
                {
                    item.Checked = false;
                }
                else
                {
                    item.Checked = true;
                }
            }
        }

        private void myButton1_Click(object sender, EventArgs e)
        {
            // Exports the rows collected by showIntxt since the last Clear or Read.
            quarezoToExcel.S().DataToExcel();
        }

    }
}
