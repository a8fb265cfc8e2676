/*
 * Lets the user tick readable registers from the register list in modBus.S(), queue one read
 * request per ticked row through RegEvent, and turn each reply handed to FillinText into a
 * labelled text block. IniReadbox fills the list on Load and stores each register's OrderIndex in
 * the row's Tag. butRead_Click looks the register up by that index and builds a code from "mod"
 * plus strReg, and FillinText strips "mod" from obis.reg to find a register by its string. Replies
 * are decoded by register code into numbers, hex text or grouped fields, optionally scaled, then
 * appended through showIntxt to both the read-only text box and the rows held by
 * quarezoToExcel.S(). Clear empties both of those, and Save exports the rows.
 */
using System;
using System.Windows.Forms;

namespace SolneZo
{
    public partial class UCmodRead : UCbase
    {
        /// <summary>
        /// Filter that IniReadbox applies with a substring test on each register's OptType,
        /// alongside the "R" test. The default "1" is kept by the parameterless constructor.
        /// </summary>
        private string m_type = "1";

        /// <summary>
        /// Keeps the default filter "1", so only registers whose OptType contains both "R" and "1"
        /// are listed.
        /// </summary>
        public UCmodRead()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the OptType filter before Load runs. IniReadbox reads m_type only on Load, so
        /// changing it afterwards has no effect on the list already built.
        /// </summary>
        public UCmodRead(string str)
        {
            InitializeComponent();
            m_type = str;
        }

        /// <summary>
        /// IniReadbox runs first so the list and its columns exist before the button captions are
        /// replaced with the translated texts.
        /// </summary>
        private void UCRead_Load(object sender, EventArgs e)
        {
            IniReadbox();

            this.butRead.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("召读");
            this.ClearValue.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("清除");
            this.button1.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("全选");
            this.button2.Text = quarezoLanugaeClass.S().GetTranslateNameByChinese("反选");
        }

        /// <summary>
        /// Builds three columns (row number, translated explanation, register code) and one
        /// checkable row per matching register. Columns are added without being cleared first, so
        /// the method relies on running once per control.
        /// </summary>
        private void IniReadbox()
        {
            listView1.Columns.Add(quarezoLanugaeClass.S().GetTranslateNameByChinese("序号"), 45, HorizontalAlignment.Left);
            listView1.Columns.Add(quarezoLanugaeClass.S().GetTranslateNameByChinese("项目"), 195, HorizontalAlignment.Left);
            listView1.Columns.Add(quarezoLanugaeClass.S().GetTranslateNameByChinese("寄存器"), 80, HorizontalAlignment.Left);
            // Reused for every row as the ref target of the translation call, so it holds the text
            // of the most recent row when the next translation is requested.
            string str ="";

            listView1.Items.Clear();
            // The count is read once, so the loop covers exactly the registers present when Load
            // runs.
            int nRowCnt = modBus.S()._regList.Count;
            for (int i = 0; i < nRowCnt; i++)
            {
                // Both tests are substring checks on OptType. A register is shown only if it
                // contains "R" and also contains m_type anywhere, so with m_type "1" an OptType of
                // "R1" matches, while "W1" or "R2" does not.
                if ( (modBus.S()._regList[i].OptType.Contains("R")== true ) &&
                      modBus.S()._regList[i].OptType.Contains(m_type) == true )
                {
                    ListViewItem ITEM = new ListViewItem();
                    ITEM.SubItems.Clear();
                    // The ref overload writes the translated explanation into str, which becomes
                    // the second column.
                    quarezoLanugaeClass.S().GetTranslateNameByChinese(modBus.S()._regList[i].strExplain, ref str);

                    // The row number comes from how many rows are already in the list, so
                    // numbering runs 1, 2, 3 over the shown rows only and does not reflect the
                    // register's position in _regList.
                    ITEM.SubItems[0].Text = (listView1.Items.Count + 1).ToString();
                    ITEM.SubItems.Add(str);

                    ITEM.SubItems.Add(modBus.S()._regList[i].strReg);
                    // butRead_Click unboxes this Tag with a (UInt16) cast, which only succeeds if
                    // OrderIndex is stored as exactly that type; any other boxed numeric type
                    // throws InvalidCastException there.
                    ITEM.Tag = modBus.S()._regList[i].OrderIndex;
                    listView1.Items.Add(ITEM);
                }
            }
        }

        /// <summary>
        /// Clears the text box and the export rows together, because showIntxt adds every result to
        /// both and Save exports the rows.
        /// </summary>
        private void ClearValue_Click(object sender, EventArgs e)
        {
            ValueText.Clear();
            quarezoToExcel.S().m_DataView.Rows.Clear();
        }

        /// <summary>
        /// Sends one read request per ticked row. Results do not come back here; they arrive later
        /// through FillinText.
        /// </summary>
        private void butRead_Click(object sender, EventArgs e)
        {
            // With nothing ticked, the user gets a translated prompt and no request is built.
            if (listView1.CheckedItems.Count < 1)
            {
                MessageBox.Show(quarezoLanugaeClass.S().GetTranslateNameByChinese("选择读取项"));
                return;
            }

            // Earlier output is discarded before the new batch is sent, so the text box and export
            // rows hold only this round's answers.
            ValueText.Clear();
            quarezoToExcel.S().m_DataView.Rows.Clear();


            // A single RegItem is filled again by ref for each ticked row. Every field used below
            // comes from the latest successful lookup.
            RegItem TmpItem = new RegItem();


            foreach (ListViewItem Item in listView1.CheckedItems)
            {
                // Looks the register up by the OrderIndex stored in the Tag. Rows whose lookup
                // fails are skipped silently, and no request is queued for them.
                if (!modBus.S().GetOBISItemInfo((UInt16)Item.Tag, ref TmpItem))
                {
                    continue;
                }

                // Prefixes the register code with "mod". FillinText removes that prefix from
                // obis.reg to look the register up again by its strReg.
                string strCode = "mod"+TmpItem.strReg;

                //产生要发送的报文.
                ModbusCmdType MsgCode = ModbusCmdType._read;

                // The request is built from the read command type, the register's byteReg and
                // DataLen, and the key returned by quarezoCumClass.S().getKey().
                byte[] reqCmdBuf = modBus.S().modReadData(MsgCode, TmpItem.byteReg, TmpItem.DataLen,quarezoCumClass.S().getKey());

                //往发送队列里插入需要发送的命令.
                RegEvent(strCode, MsgCode, reqCmdBuf);
            }

        }

        /// <summary>
        /// Moves the caret to the end and scrolls to it, so each appended result stays in view
        /// while replies arrive.
        /// </summary>
        private void ValueText_TextChanged(object sender, EventArgs e)
        {
            ValueText.SelectionStart = ValueText.TextLength;
            ValueText.ScrollToCaret(); //滚动到光标处
        }

        /// <summary>
        /// Overrides the UCbase member to decode one reply. The register is found by name. Only
        /// read replies are handled, and the register's OptType chooses between two decoding
        /// tables. An unknown register or a non-read command type produces no output.
        /// </summary>
        public override void FillinText(byte[] pData, int nDataLen, cmdBuild obis)
        {
            // Replace removes every occurrence of "mod", not only a leading one, so it reverses
            // the prefix added in butRead_Click only while strReg itself contains no "mod".
            string ObisTitle= obis.reg.Replace("mod", "");
            RegItem TmpItem = new RegItem();
            string strValue = "";
            // Stays null until modBackData fills it. Each decoding branch below indexes it
            // directly and needs enough bytes for its layout.
            byte[] readbuf = null;

            // This overload looks the register up by strReg text, unlike the UInt16 index used
            // when sending.
            if (modBus.S().GetOBISItemInfo(ObisTitle, ref TmpItem))
            {
                // obis.strOpt is cast to ModbusCmdType, and replies to any other command type are
                // ignored.
                if (((ModbusCmdType)obis.strOpt) == ModbusCmdType._read)
                {
                    // Holds the first decoding table. The test at 494 is a separate if rather than
                    // an else, so a register whose OptType contains both "1" or "2" and "3" or "4"
                    // is decoded and shown twice, once by each table, unless the first unpacking
                    // fails.
                    if (TmpItem.OptType.Contains("1") || TmpItem.OptType.Contains("2"))
                    {
                        // If modBackData cannot extract the register data, a translated "read …
                        // error" line is shown and the whole method returns, so the second table
                        // is not tried either.
                        if (modBus.S().modBackData(pData, (ModbusCmdType)obis.strOpt, TmpItem.byteReg, ref readbuf) == false)
                        {
                            strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese("读");
                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese(TmpItem.strExplain);
                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("错误");
                            this.showIntxt(strValue);
                            return;
                        }

                        // Chooses the layout by register code. The listed codes are decoded as
                        // floats, and the default branch handles every other code one by one.
                        switch (TmpItem.strReg)
                        {
                            case "0004":
                            case "0006":
                            case "0009":
                            case "000E":
                            case "0010":
                            case "0012":
                            case "0014":
                            case "0016":
                            case "0018":
                            case "001A":
                            case "001C":
                            case "001E":
                            case "0020":
                            case "0022":
                            case "0024":
                            case "0026":
                            case "0028":
                            case "002A":
                            case "002C":
                            case "002E":
                            case "0030":
                            case "0032":
                            case "0034":
                            case "0036":
                            case "0038":
                            case "003A":
                            case "0100":
                            case "0102":
                            case "0104":
                            case "0106":
                            case "0108":
                            case "010A":
                            case "010C":
                            case "010E":
                            case "0110":
                            case "0112":
                            case "0114":
                            case "0116":
                            case "0118":
                            case "011A":
                            case "011C":
                            case "011E":
                            case "0120":
                            case "0122":
                            case "0124":
                            case "0126":
                            case "0128":
                            case "012A":
                            case "012C":
                            case "012E":
                            case "0130":
                            case "0132":
                            case "0134":
                            case "0136":
                            case "0138":
                            case "013A":
                            case "013C":
                            case "013E":
                            case "0140":
                            case "0142":
                            case "0144":
                            case "0146":
                            case "0148":
                            case "014A":
                            case "014C":
                            case "014E":
                            case "0150":
                            case "0152":
                            case "0154":
                            case "0156":
                            case "0158":
                            case "015A":
                            case "015C":
                            case "015E":
                            // The whole buffer goes to ByteToFloat, and the result is shown with
                            // the default ToString formatting.
                            strValue = quarezoTransData.S().ByteToFloat(readbuf).ToString();
                            break;
                            default:
                            if ( TmpItem.OptType.Contains("1") || TmpItem.OptType.Contains("2") )
                            {
                                // Register 0000 is shown as its first four bytes, each as two
                                // uppercase hex digits; for example {0x12,0xAB,0x00,0x01} gives
                                // "12AB0001". The break leaves the switch and skips the remaining
                                // else-if chain.
                                if (TmpItem.strReg == "0000")
                                {
                                    strValue = "";
                                    strValue += readbuf[0].ToString("X2");
                                    strValue += readbuf[1].ToString("X2");
                                    strValue += readbuf[2].ToString("X2");
                                    strValue += readbuf[3].ToString("X2");
                                    break;
                                }
                            }
                            // Register 0041 is shown as the text "Code " followed by the hex text
                            // of the whole buffer.
                            if (TmpItem.strReg == "0041")
                            {
                                strValue = "Code " +quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,true);
                            }
                            else if (TmpItem.strReg == "003C")
                            {

                                strValue = quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,false);
                                // Drops the first two characters and keeps the next fourteen, so
                                // the text must be at least sixteen characters or Substring
                                // throws. The inserts then run from the highest offset down, so
                                // earlier offsets are still valid: "11223344556677" becomes
                                // "11-22-33 44 55:66:77".
                                strValue = strValue.Substring(2, 14);
                                strValue = strValue.Insert(12, ":");
                                strValue = strValue.Insert(10, ":");
                                strValue = strValue.Insert(8, " ");
                                strValue = strValue.Insert(6, " ");
                                strValue = strValue.Insert(4, "-");
                                strValue = strValue.Insert(2, "-");
                            }
                            else if (TmpItem.strReg == "0002")
                            {
                                // The first two bytes are read big-endian. For example {0x00,0x05}
                                // gives 5, which the "000" format pads to "005".
                                int n = readbuf[0] * 256 + readbuf[1];
                                strValue = n.ToString("000");
                            }
                            else if (TmpItem.strReg == "0003")
                            {
                                // Same two-byte big-endian read and three-digit padding as
                                // register 0002.
                                int n = readbuf[0] * 256 + readbuf[1];
                                strValue = n.ToString("000");
                            }
                            else if (TmpItem.strReg == "000B")
                            {
                                // Reads a big-endian pair, pads it to two digits, and then matches
                                // it against the known codes. For example {0x00,0x05} gives "05",
                                // shown as "05 => Total = forward + reverse". Values with no case
                                // keep the bare two-digit text, and values above 99 stay at full
                                // length.
                                int n = readbuf[0] * 256 + readbuf[1];
                                strValue = n.ToString("00");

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
                            else if (TmpItem.strReg == "000C")
                            {
                                // Renders the first two bytes as text. The second byte's text
                                // (from position 2) is then preceded by a carriage return and one
                                // translated caption, and the whole string is preceded by another
                                // caption, so each byte appears on its own labelled line.
                                strValue = quarezoTransData.S().BytestoStr_X2(readbuf, 0, 2,true);
                                strValue = strValue.Insert(2, "\r" + quarezoLanugaeClass.S().GetTranslateNameByChinese("假日") + ":" + quarezoLanugaeClass.S().GetTranslateNameByChinese("时段表"));
                                strValue = strValue.Insert(0, quarezoLanugaeClass.S().GetTranslateNameByChinese("周末") + ":" + quarezoLanugaeClass.S().GetTranslateNameByChinese("时段表"));
                            }
                            else if (TmpItem.strReg == "000D")
                            {
                                // Two-byte big-endian value in uppercase hex with at least two
                                // digits. For example {0x01,0x2C} is 300 and shows as "12C".
                                int n = readbuf[0] * 256 + readbuf[1];
                                strValue = n.ToString("X2");
                            }
                            else if (TmpItem.strReg=="0300"
                                    || TmpItem.strReg == "030C"
                                    || TmpItem.strReg == "0318"
                                    || TmpItem.strReg == "0324"
                                    || TmpItem.strReg == "0330"
                                    || TmpItem.strReg == "033C"
                                    || TmpItem.strReg == "0348"
                                    || TmpItem.strReg == "0354")
                            {
                                //显示
                                strValue = quarezoTransData.S().BytestoStr_X2(readbuf, 0, 24,true);

                                // These eight registers share one layout. The text of the first 24
                                // bytes is split by interval into six-character entries.
                                strValue = interval(strValue);

                            }
                            else if (TmpItem.strReg == "0360")
                            {
                                //显示
                                strValue = quarezoTransData.S().BytestoStr_X2(readbuf, 0, 24,true);

                                // Register 0360 uses the same first 24 bytes but is split by zone,
                                // which uses different separators.
                                strValue = zone(strValue);
                            }
                            else
                            {
                                // Any register not matched above is shown as the hex text of the
                                // whole buffer.
                                strValue = quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,true);
                            }
                            break;
                        }

                        //1.7 定标,和 单位.
                        if (TmpItem.ScaleNum > 0)
                        {
                            // Int32.Parse needs plain decimal text, so scaling only works for
                            // branches that produce digits only; hex letters, captions or
                            // separators throw FormatException here. For example "1234" with
                            // ScaleNum 2 gives 1234 / 10^2 = 12.34, printed with "F2" as "12.34"
                            // and followed by the unit.
                            double nValue = Int32.Parse(strValue) * 1.0 / Math.Pow(10, TmpItem.ScaleNum);

                            string strFormat = String.Format("F{0}", TmpItem.ScaleNum);

                            strValue = nValue.ToString(strFormat) + " " + TmpItem.UnitName;

                        }
                        else
                        {
                            // Without a scale factor, the decoded text is kept as it is and
                            // followed by a space and the unit name, which may be empty.
                            strValue += " ";
                            strValue += TmpItem.UnitName;
                        }

                        // Adds the translated explanation as a heading and ends with a blank line,
                        // so consecutive results appear as separate paragraphs.
                        strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese(TmpItem.strExplain) + ":\r\n" +
                            strValue + "\r\n\r\n";

                        this.showIntxt(strValue);
                    }
                    // Holds the second decoding table, for registers whose OptType contains "3" or
                    // "4". It repeats the unpacking, error handling, scaling and heading steps of
                    // the first table, but with its own codes, some of which reuse codes from the
                    // float list above.
                    if (TmpItem.OptType.Contains("3") || TmpItem.OptType.Contains("4"))
                    {
                        if (modBus.S().modBackData(pData, (ModbusCmdType)obis.strOpt, TmpItem.byteReg, ref readbuf) == false)
                        {
                            strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese("读");
                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese(TmpItem.strExplain);
                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("错误");
                            this.showIntxt(strValue);
                            return;
                        }

                        switch (TmpItem.strReg)
                        {
                            case "0110":
                                {
                                    // Two-byte big-endian value padded to three digits, in the
                                    // same way as register 0002.
                                    int n = readbuf[0] * 256 + readbuf[1];
                                    strValue = n.ToString("000");
                                }
                                break;
                            case "0111":
                                // Reset first, so unknown codes in either byte simply contribute
                                // nothing. Byte 1 chooses the rate text and byte 0 chooses the
                                // parity text. For example {3,4} gives "9600;EVEN", and {0,4}
                                // gives "9600;".
                                strValue = "";
                                {
                                    int n = readbuf[1];
                                    switch (n)
                                    {
                                        case 4:
                                            strValue = "9600;";
                                            break;
                                        case 3:
                                            strValue = "4800;";
                                            break;
                                        case 2:
                                            strValue = "2400;";
                                            break;
                                        case 1:
                                            strValue = "1200;";
                                            break;
                                    }
                                    n = readbuf[0];
                                    switch (n)
                                    {
                                        case 3:
                                            strValue += "EVEN";
                                            break;
                                        case 2:
                                            strValue += "ODD";
                                            break;
                                        case 1:
                                            strValue += "NONE";
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case "0112":
                                {
                                    // Needs at least six bytes. The hex text of the whole buffer
                                    // comes first, followed by labelled fields decoded from bytes
                                    // 0 to 5 in order.
                                    strValue = quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,true);
                                    // Byte 0 becomes an eight-character binary string with the
                                    // most significant bit first, which is the form lcdstr
                                    // indexes.
                                    string str = Convert.ToString(readbuf[0], 2).PadLeft(8, '0');
                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("LCD显示内容") + ":";
                                    strValue += lcdstr(str);

                                    int n = readbuf[1];
                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("计量模式") + ":";
                                    // Byte 1 selects one of two translated mode texts. Any other
                                    // value adds only the label.
                                    switch (n)
                                    {
                                        case 0:
                                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("有功正反向计量") + "\r";
                                            break;
                                        case 1:
                                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("有功无功计量") + "\r";
                                            break;
                                    }

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("显示位数") + ":";
                                    n = readbuf[2];
                                    // Byte 2 selects the digit layout text. Values above 2 leave
                                    // the label without a value.
                                    switch (n)
                                    {
                                        case 0:
                                            strValue += "6+0\r";
                                            break;
                                        case 1:
                                            strValue += "5+1\r";
                                            break;
                                        case 2:
                                            strValue += "4+2\r";
                                            break;
                                    }

                                    // Byte 3 is printed in decimal followed by "s".
                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("LCD轮显时间") + ": " + Convert.ToString(readbuf[3]) + "s\r";
                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("费率") + ": ";
                                    // Byte 4 selects one of two translated texts for whether the
                                    // rate can be set.
                                    n = readbuf[4];
                                    switch (n)
                                    {
                                        case 0:
                                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("不可设") + "\r";
                                            break;
                                        case 1:
                                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("可设") + "\r";
                                            break;
                                    }
                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("SO输出类型") + ": ";
                                    // Byte 5 selects the output type. Unknown values leave the
                                    // label empty, and this field has no trailing carriage return.
                                    n = readbuf[5];
                                    switch (n)
                                    {
                                        case 0:
                                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("有功");
                                            break;
                                        case 1:
                                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("无功");
                                            break;
                                        case 2:
                                            strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("秒脉冲");
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case "8120":
                                // Converts every byte except the last. The inserts then work from
                                // the right, so "11223344556677" becomes "11-22-33 44:55:66 77".
                                // Fewer than twelve characters make Insert throw.
                                strValue = quarezoTransData.S().BytestoStr_00(readbuf, 0, readbuf.Length - 1,true);
                                strValue = strValue.Insert(12, " ");
                                strValue = strValue.Insert(10, ":");
                                strValue = strValue.Insert(8, ":");
                                strValue = strValue.Insert(6, " ");
                                strValue = strValue.Insert(4, "-");
                                strValue = strValue.Insert(2, "-");
                                break;
                            case "8100":
                            case "8110":
                            case "8130":
                                //显示
                                strValue = quarezoTransData.S().BytestoStr_00(readbuf, 0, readbuf.Length,true);

                                // These three registers are split by intervals into
                                // eight-character entries.
                                strValue = intervals(strValue);
                                break;
                            case "8140":
                                //显示
                                strValue = quarezoTransData.S().BytestoStr_00(readbuf, 0, readbuf.Length,true);

                                // Register 8140 is split by holiday into four-character entries.
                                strValue = holiday(strValue);
                                break;
                            case "A000":
                                strValue = "";
                                {
                                    //显示
                                    string temp = quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,true);

                                    // Needs at least 40 hex characters. Five consecutive
                                    // eight-character fields are read as base 16 and divided by
                                    // 100. For example "000004D2" is 1234 and shows as "12.34
                                    // kWh". Under Convert.ToInt32, a field of 80000000 or above
                                    // comes out negative.
                                    double nvalue = Convert.ToInt32(temp.Substring(0, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    string strFormat = String.Format("F{0}", 2);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("总") + ":" + nvalue.ToString(strFormat) + " kWh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(8, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T1:" + nvalue.ToString(strFormat) + " kWh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(16, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T2:" + nvalue.ToString(strFormat) + " kWh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(24, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T3:" + nvalue.ToString(strFormat) + " kWh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(32, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T4:" + nvalue.ToString(strFormat) + " kWh";
                                }
                                break;
                            case "A01E":
                                strValue = "";
                                {
                                    //显示
                                    string temp = quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,true);

                                    // Same five-field layout as register A000, divided by 100 and
                                    // labelled kvarh instead of kWh.
                                    double nvalue = Convert.ToInt32(temp.Substring(0, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    string strFormat = String.Format("F{0}", 2);
                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("总") + ":" + nvalue.ToString(strFormat) + " kvarh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(8, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T1:" + nvalue.ToString(strFormat) + " kvarh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(16, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T2:" + nvalue.ToString(strFormat) + " kvarh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(24, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T3:" + nvalue.ToString(strFormat) + " kvarh\r";

                                    nvalue = Convert.ToInt32(temp.Substring(32, 8), 16) * 1.0 / Math.Pow(10, 2);
                                    strValue += "T4:" + nvalue.ToString(strFormat) + " kvarh";
                                }
                                break;
                            case "A030":
                                strValue = "";
                                {
                                    //显示
                                    string temp = quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,true);

                                    // Needs 240 hex characters: twelve blocks of 20, each an
                                    // eight-character demand value followed by a twelve-character
                                    // group. For example "00003039" is 12345, divided by 1000 and
                                    // shown as "12.345 kW".
                                    string str = temp.Substring(0, 8);
                                    double nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);
                                    string strFormat = String.Format("F{0}", 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上一月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(8, 12);
                                    // The twelve-character group is turned back into six bytes and
                                    // rendered again with BytestoStr_00. The inserts, from the
                                    // right, turn "112233445566" into "11-22-33 44:55:66",
                                    // provided the result is twelve characters long.
                                    byte[] strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    string strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue +=strdata + " \r";

                                    str = temp.Substring(20, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上二月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(28, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(40, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上三月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(48, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(60, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上四月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(68, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(80, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上五月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(88, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(100, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上六月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(108, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(120, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上七月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(128, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(140, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上八月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(148, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(160, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上九月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(168, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(180, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上十月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(188, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(200, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上十一月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(208, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    strValue += strdata + " \r";

                                    str = temp.Substring(220, 8);
                                    nvalue = Convert.ToInt32(str, 16) * 1.0 / Math.Pow(10, 3);

                                    strValue += quarezoLanugaeClass.S().GetTranslateNameByChinese("上十二月需量") + ":\r" + nvalue.ToString(strFormat) + " kW ";
                                    str = temp.Substring(228, 12);
                                    strbuf = quarezoTransData.S().StrtoBytesX2(str);
                                    strdata = quarezoTransData.S().BytestoStr_00(strbuf, 0, 6,true);

                                    strdata = strdata.Insert(10, ":");
                                    strdata = strdata.Insert(8, ":");
                                    strdata = strdata.Insert(6, " ");
                                    strdata = strdata.Insert(4, "-");
                                    strdata = strdata.Insert(2, "-");

                                    // The twelfth entry is the only one without a trailing
                                    // carriage return.
                                    strValue += strdata;
                                }
                                break;
                            case "0130":
                            case "0131":
                            case "0158":
                                {
                                    // Two-byte big-endian value in plain decimal. For example
                                    // {0x01,0x02} gives 258.
                                    int n = readbuf[0] * 256 + readbuf[1];
                                    strValue = n.ToString();
                                }
                                break;
                            case "0150":
                            case "0148":
                            case "0140":
                            case "0139":
                                {
                                    // Four-byte big-endian value. For example {0,1,0,0} gives
                                    // 65536. In the default unchecked context, a first byte of
                                    // 0x80 or more wraps the sum to a negative int.
                                    int n = readbuf[0] * 256 * 256 * 256 +
                                               readbuf[1] * 256 * 256 +
                                               readbuf[2] * 256 +
                                               readbuf[3];
                                    strValue = n.ToString();
                                }
                                break;
                            default:
                                // Any code not matched in this table is shown as the hex text of
                                // the whole buffer.
                                strValue = quarezoTransData.S().BytestoStr_X2(readbuf, 0, readbuf.Length,true);
                                break;
                        }

                        //1.7 定标,和 单位.
                        if (TmpItem.ScaleNum > 0)
                        {
                            // Same parsing rule as the first table: the text must be plain decimal
                            // or Int32.Parse throws. Branches that add captions, separators or hex
                            // letters therefore need a ScaleNum of zero.
                            double nValue = Int32.Parse(strValue) * 1.0 / Math.Pow(10, TmpItem.ScaleNum);

                            string strFormat = String.Format("F{0}", TmpItem.ScaleNum);

                            strValue = nValue.ToString(strFormat) + " " + TmpItem.UnitName;

                        }
                        else
                        {
                            strValue += " ";
                            strValue += TmpItem.UnitName;
                        }

                        strValue = quarezoLanugaeClass.S().GetTranslateNameByChinese(TmpItem.strExplain) + ":\r\n" +
                            strValue + "\r\n\r\n";

                        this.showIntxt(strValue);
                    }
                }
            }
        }

        /// <summary>
        /// Expects at least eight characters of '0' and '1'. Each position, from the most
        /// significant bit down, turns one translated caption ON or OFF, one per line. For example
        /// byte 0x81 gives "10000001", so only the first and last captions are ON.
        /// </summary>
        private string lcdstr(string str)
        {
            //液晶显示内容：
            string s1 = "";
            if (str[0] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("功率因素") + " ON\r";
            }
            else 
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("功率因素") + " OFF\r";
            }
            //视在功率：
            if (str[1] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("视在功率") + " ON\r";
            }
            else 
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("视在功率") + " OFF\r";
            }
            //无功功率：
            if (str[2] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("无功功率") + " ON\r";
            }
            else 
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("无功功率") + " OFF\r";
            }
            //有功功率：
            if (str[3] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("有功功率") +" ON\r";
            }
            else 
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("有功功率") + " OFF\r";
            }
            //电流：
            if (str[4] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("电流") + " ON\r";
            }
            else 
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("电流") + " OFF\r";
            }
            //电压：
            if (str[5] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("电压") + " ON\r";
            }
            else
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("电压") + " OFF\r";
            }
            //无功（反向有功）电量：
            if (str[6] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("无功(反向有功)电量") + " ON\r";
            }
            else 
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("无功(反向有功)电量") + " OFF\r";
            }
            //有功电量：
            if (str[7] == '1')
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("有功电量") + " ON\r";
            }
            else 
            {
                s1 += quarezoLanugaeClass.S().GetTranslateNameByChinese("有功电量") + " OFF\r";
            }
            return s1;
        }

        /// <summary>
        /// Reads up to eight six-character entries and stops at the first "000000". Each entry is
        /// shown as "11-22 33" (from "112233"), followed by "; ". If there is no entry the result
        /// is "## null", and the result is always wrapped in "## " and "\r". Substring throws if
        /// the text runs out before a zero entry or eight entries.
        /// </summary>
        private string zone(string str1)
        {
            string stringRead = "";
            int i = 0;
            for (i = 0; i < 8; i++)
            {
                string str = str1.Substring(i * 6, 6);
                if (str == "000000")
                {
                    break;
                }
                // The insert at 4 comes before the insert at 2, so the first insert does not shift
                // the position of the second.
                str = str.Insert(4, " ");
                str = str.Insert(2, "-");
                stringRead = stringRead + str + "; ";
            }
            if (stringRead == "")
            {
                stringRead = "null";
            }
            stringRead = "## " + stringRead + "\r";
            return stringRead;
        }

        /// <summary>
        /// Uses the same stopping rules as zone, but separates the fields differently: "112233"
        /// becomes "11:22 T33".
        /// </summary>
        private string interval(string str1)
        {
            string stringRead = "";
            int i = 0;
            for (i = 0; i < 8; i++)
            {
                string str = str1.Substring(i * 6 , 6);
                if (str == "000000")
                {
                    break;
                }
                str = str.Insert(4," T");
                str = str.Insert(2, ":");
                stringRead = stringRead + str + "; ";
            }
            if (stringRead == "")
            {
                stringRead = "null";
            }
            stringRead = "## " + stringRead + "\r";
            return stringRead;
        }

        /// <summary>
        /// Unlike zone and interval, this does not stop at a zero entry. It skips every "0000" and
        /// always scans 100 four-character entries, so the input needs 400 characters. Non-zero
        /// entries become "11-22" (from "1122"), and a carriage return follows every fifth entry
        /// shown.
        /// </summary>
        private string holiday(string str1)
        {
            string stringRead = "";
            int i = 0;
            int k = 0;
            for (i = 0; i < 100;i++)
            {
                string str = str1.Substring(i * 4, 4);
                if (str != "0000")
                {
                    str = str.Insert(2, "-");
                    stringRead = stringRead + str + "; ";
                    k++;
                    if (k == 5)
                    {
                        stringRead += "\r";
                        k = 0;
                    }
                }
            }
            if (stringRead == "")
            {
                stringRead = "null";
            }
            stringRead = "## " + stringRead + "\r";
            return stringRead;
        }

        /// <summary>
        /// Eight-character entries, stopping at "00000000". Two inserts turn "11220033" into "11:22
        /// T0033", and the Replace then removes the two zeros after " T" to give "11:22 T33". An
        /// entry like "11221233" keeps all its digits.
        /// </summary>
        private string intervals(string str1)
        {
            string stringRead = "";
            int i = 0;
            for (i = 0; i < 8; i++)
            {
                string str = str1.Substring(i * 8, 8);
                if (str == "00000000")
                {
                    break;
                }
                str = str.Insert(4, " T");
                str = str.Insert(2, ":");
                str = str.Replace(" T00", " T");
                stringRead = stringRead + str + "; ";
            }
            if (stringRead == "")
            {
                stringRead = "null";
            }
            stringRead = "## " + stringRead + "\r";
            return stringRead;
        }

        private delegate void ShowInTxt(string strValue);
        /// <summary>
        /// Replies may arrive off the UI thread, so the call is marshalled to the control's thread
        /// before the text box is touched.
        /// </summary>
        public override void showIntxt(string strValue)
        {
            if (this.ValueText.InvokeRequired == true)
            {
                ShowInTxt showdelegate = new ShowInTxt(showIntxt);
                // Invoke blocks until the UI thread has run the same method, where InvokeRequired
                // is false and the text is appended.
                this.Invoke(showdelegate, new object[] { strValue });
            }
            else
            {
                // Appending raises TextChanged, which scrolls to the end. The same text then goes
                // to the export rows, so they mirror the text box.
                this.ValueText.AppendText(strValue);
                quarezoToExcel.S().Adddatagridview(strValue);
            }
        }

        /// <summary>
        /// Ticks every row, including rows already ticked.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem Item in listView1.Items)
            {
                Item.Checked = true;
            }
        }

        /// <summary>
        /// Inverts the tick of each row individually, so ticked rows become unticked and unticked
        /// rows become ticked.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem Item in listView1.Items)
            {
                if (Item.Checked == true)
                {
                    Item.Checked = false;
                }
                else
                {
                    Item.Checked = true;
                }
            }
        }

        /// <summary>
        /// Exports the rows that showIntxt has collected since the last Clear or Read.
        /// </summary>
        private void myButton1_Click(object sender, EventArgs e)
        {
            quarezoToExcel.S().DataToExcel();
        }
    }
}
