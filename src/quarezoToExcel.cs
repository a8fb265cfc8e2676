/*
 * Collects read results as item/value rows in one shared DataTable and saves them as CSV.
 * Adddatagridview splits each result text into two cells. DataToExcel asks the user for a file
 * name and passes it to WriteCsv, which writes a translated header line and then every row,
 * quoted. Rows stay in the table after saving, so later saves include them again.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SolneZo
{
    //读取结果表,保存为Excel可打开的CSV文件
    class quarezoToExcel
    {
        private static quarezoToExcel _this = null;
        public static quarezoToExcel S()
        {
            if (_this == null)
            {
                _this = new quarezoToExcel();
            }
            return _this;
        }

        public DataTable m_DataView = new DataTable();

        private quarezoToExcel()
        {
            m_DataView.Columns.Add("项目");
            m_DataView.Columns.Add("值");
        }

        //"项目:\r\n值\r\n\r\n" 分为两列,没有":\r\n"的整段放第一列
        public void Adddatagridview(string strText)
        {
            // Example: "电压:\r\n230.1\r\n\r\n" gives nPos 2, item "电压" and value "230.1" once
            // trailing CR and LF are trimmed. Only the first ":\r\n" splits the text; later ones
            // stay in the value.
            int nPos = strText.IndexOf(":\r\n");
            if (nPos < 0)
            {
                m_DataView.Rows.Add(strText.TrimEnd('\r', '\n'), "");
            }
            else
            {
                m_DataView.Rows.Add(strText.Substring(0, nPos), strText.Substring(nPos + 3).TrimEnd('\r', '\n'));
            }
        }

        public void DataToExcel()
        {
            // The file is written only when the dialog returns OK; cancelling writes nothing.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "CSV (*.csv)|*.csv";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                WriteCsv(dialog.FileName);
            }
        }

        //UTF-8带BOM,每个字段加引号
        internal void WriteCsv(string strFileName)
        {
            // Passing false overwrites any file already at that path instead of appending.
            using (StreamWriter writer = new StreamWriter(strFileName, false, Encoding.UTF8))
            {
                writer.NewLine = "\r\n";
                writer.WriteLine(CsvField(quarezoLanugaeClass.S().GetTranslateNameByChinese("项目")) + "," +
                    CsvField(quarezoLanugaeClass.S().GetTranslateNameByChinese("值")));
                foreach (DataRow row in m_DataView.Rows)
                {
                    // The casts need string cells: columns added by name hold strings, and
                    // Adddatagridview fills both cells of each row, so neither is DBNull.
                    writer.WriteLine(CsvField((string)row[0]) + "," + CsvField((string)row[1]));
                }
            }
        }

        private string CsvField(string str)
        {
            // Example: a"b becomes "a""b". Commas and line breaks inside a field stay inside the
            // quotes, so a multi-line value remains one field.
            return "\"" + str.Replace("\"", "\"\"") + "\"";
        }
    }
}
