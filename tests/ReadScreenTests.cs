using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolneZo.Tests
{
    // Each read screen at work, from the main window down, against the meter stand-in in stubs/.
    public class ReadScreenTests : IDisposable
    {
        private static readonly int port1 = StartMeter(Map("meter1.txt"));
        private static readonly int port3 = StartMeter(Map("meter3.txt"));
        private FormMain form;

        public void Dispose()
        {
            // Each test leaves its window in form, and this disposes it after the test.
            form.Dispose();
        }

        [Fact]
        public void Start_OpensTheMainWindowWithBothReadTabsForTheMeterType()
        {
            UCmodRead modRead = Open<UCmodRead>("3", port3);
            // keepForm reuses the window just opened and only switches to the infrared tab.
            UCmIrRead irRead = Open<UCmIrRead>("3", port3, keepForm: true);

            Assert.Equal("上位机", form.Text);
            Assert.Equal(18, List(modRead).Items.Count);
            // 32 is the full size of the quarezo1107 code table.
            Assert.Equal(32, List(irRead).Items.Count);
            Assert.Equal("历史需量", List(modRead).Items[17].SubItems[1].Text);
        }

        [Fact]
        public void ModbusRead_SinglePhaseTariffMeter_ShowsEachTickedItemDecoded()
        {
            UCmodRead uc = Open<UCmodRead>("1", port1);
            // button1 ticks every item and button2 inverts the ticks, so a second press of button2
            // ticks everything again; Read then sets the ticks itself anyway.
            Click(uc, "button1");
            Assert.Equal(List(uc).Items.Count, List(uc).CheckedItems.Count);
            Click(uc, "button2");
            Assert.Empty(List(uc).CheckedItems);
            Click(uc, "button2");

            Read(uc);

            Assert.Equal("12345678", Value("序列号"));
            Assert.Equal("230.1 V", Value("L1电压"));
            Assert.Equal("12345.67 kWh", Value("总有功电量"));
            Assert.Equal("26-12-11 05 14:30:25", Value("时间日期"));
            Assert.Equal("05 => Total = forward + reverse", Value("合成代码"));
            Assert.Equal("周末:时段表03\r假日:时段表04", Value("假日周末费率"));
            Assert.Equal("## 06:00 T01; 08:00 T02; 11:00 T01; 17:00 T02; 22:00 T03;", Value("时段表1"));
            Assert.Equal("## 01-01 01; 04-01 02; 10-01 01;", Value("时区表"));
            Assert.Contains("230.1 V", uc.Controls["ValueText"].Text);
        }

        [Fact]
        public void ModbusRead_ThreePhaseTariffMeter_ShowsEachTickedItemDecoded()
        {
            UCmodRead uc = Open<UCmodRead>("3", port3);
            Read(uc);

            Assert.Equal("9600;EVEN", Value("Modbus波特率"));
            Assert.Contains("计量模式:有功无功计量\r显示位数:4+2", Value("LCD显示内容"));
            Assert.Equal("## 06:00 T01; 08:00 T02; 11:00 T01; 17:00 T02; 22:00 T03;", Value("普通费率"));
            Assert.Equal("## 01-01; 05-01; 10-01; 12-25;", Value("假日"));
            Assert.Equal("26-12-11 14:30:25 05", Value("时间日期"));
            Assert.Equal("50.00 Hz", Value("频率"));
            Assert.Equal("5.123 A", Value("电流"));
            Assert.StartsWith("总:12345.67 kWh\rT1:4321.09 kWh", Value("有功电量"));
            Assert.StartsWith("上一月需量:\r5.234 kW 26-11-14 18:15:00 \r上二月需量", Value("历史需量"));
            Assert.EndsWith("5.401 kW 25-12-23 17:45:00", Value("历史需量"));
        }

        [Fact]
        public void ModbusRead_ErrorAnswer_ShowsReadError()
        {
            string map = Path.GetTempFileName();
            File.WriteAllLines(map, File.ReadAllLines(Map("meter3.txt")).Where(line => !line.StartsWith("mod 0111")));
            UCmodRead uc = Open<UCmodRead>("3", StartMeter(map));

            Read(uc, "0110", "0111");

            Assert.Equal("001", Value("Modbus地址"));
            // The failed read still adds a row, whose first column holds the error text.
            Assert.Contains("读Modbus波特率错误", Sheet().Select(row => row[0]));
        }

        [Fact]
        public void IrRead_ThreePhaseTariffMeter_ShowsEachTickedItemDecoded()
        {
            UCmIrRead uc = Open<UCmIrRead>("3", port3);
            Read(uc);

            Assert.Equal("000012345678", Value("表号"));
            Assert.Equal("软件版本:01.02\r硬件版本:01.00", Value("版本"));
            Assert.Equal("26-12-11 05 14:30:25", Value("时间日期"));
            Assert.Equal("L1:230.1 V\rL2:229.8 V\rL3:231.0 V", Value("电压"));
            Assert.Equal("总:3.456 kW\rL1:1.178 kW\rL2:1.120 kW\rL3:1.158 kW", Value("有功功率"));
            Assert.StartsWith("正向\rT1:1400.10 kWh", Value("L1有功电量"));
            Assert.Equal("T1:5.234 kW\rT2:4.812 kW\rT3:3.120 kW\rT4:2.456 kW", Value("最大需量"));
            Assert.Equal("15 min", Value("需量时间"));
            Assert.StartsWith("时段表1-4\r## 06:00 T01;", Value("时段表1-4,时区表"));
            Assert.EndsWith("时区表\r## 01-01 01; 04-01 02; 10-01 01;", Value("时段表5-8,时区表"));
            Assert.Equal("## 01-01; 05-01; 10-01; 12-25;", Value("假日"));
            Assert.Equal("OPEN", Value("时令开关"));
        }

        [Fact]
        public void Clear_EmptiesTheTextAndTheSheet()
        {
            UCmIrRead uc = Open<UCmIrRead>("1", port1);
            Read(uc, "0030");

            // OnClick is protected on Control, so reflection raises the click on ClearValue
            // without requiring it to be a Button.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(uc.Controls["ClearValue"], new object[] { EventArgs.Empty });

            Assert.Equal("", uc.Controls["ValueText"].Text);
            Assert.Empty(Sheet());
        }

        [Fact]
        public void Save_WritesTheSheetAsCsvThatExcelOpens()
        {
            UCmodRead uc = Open<UCmodRead>("3", port3);
            Read(uc, "0130", "A000");
            string file = Path.GetTempFileName();

            quarezoToExcel.S().WriteCsv(file);

            byte[] bytes = File.ReadAllBytes(file);
            // The file must begin with the UTF-8 byte order mark, followed by quoted fields with
            // CRLF between rows; a bare \r inside a value stays within its quotes.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            Assert.Equal("\"项目\",\"值\"\r\n\"频率\",\"50.00 Hz\"\r\n\"有功电量\",\"总:12345.67 kWh\rT1:4321.09 kWh\rT2:3456.78 kWh\rT3:2567.80 kWh\rT4:2000.00 kWh \"\r\n",
                Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
        }

        [Fact]
        public void English_ShowsTheWindowButtonsColumnsAndItemsInEnglish()
        {
            UCmodRead uc = Open<UCmodRead>("3", port3, "_Lanuage_English");
            try
            {
                Read(uc, "0130", "A01E");

                Assert.Equal("PC Software", form.Text);
                Assert.Equal("Read", uc.Controls["butRead"].Text);
                Assert.Equal("Invert", uc.Controls["button2"].Text);
                Assert.Equal("Clear", uc.Controls["ClearValue"].Text);
                Assert.Equal("Items", List(uc).Columns[1].Text);
                Assert.Equal("Grid Frequency", List(uc).Items[8].SubItems[1].Text);
                Assert.Equal("50.00 Hz", Value("Grid Frequency"));
                Assert.StartsWith("Total:2345.60 kvarh", Value("Reactive Energy"));
            }
            finally
            {
                // The language lives in a shared instance, so it is restored even when an
                // assertion fails; otherwise later tests would see English text.
                quarezoLanugaeClass.S().CurrentLanuage = LANUAGESUPPORT._Lanuage_Chinese;
            }
        }

        [Fact]
        public void EncryptedLink_ReadsTheSameValuesAsThePlainLink()
        {
            Read(Open<UCmodRead>("3", port3));
            string[] plain = Sheet().Select(row => row[0] + "=" + row[1]).ToArray();
            // Disposes the plain-link window here so the second read runs in a new window; the
            // class Dispose then disposes that second one.
            Dispose();

            // Key "90" reaches getKey through the settings; the rows must match the plain read
            // item for item and in the same order.
            Read(Open<UCmodRead>("3", port3, key: "90"));

            Assert.Equal(plain, Sheet().Select(row => row[0] + "=" + row[1]));
        }

        [Fact]
        public void NoAnswer_ReportsTimeoutAndTheProgramGoesOn()
        {
            // FreePort returns a port nothing listens on, so each connect is refused and each
            // ticked item is reported as a timeout.
            UCmIrRead uc = Open<UCmIrRead>("1", FreePort());
            Read(uc, "0030", "0100");
            Assert.Equal(new[] { "通讯超时", "通讯超时" }, Sheet().Select(row => row[1]));

            quarezoCumClass.S().m_Settings["Port"] = port1.ToString();
            Read(uc, "0030");
            Assert.Equal("000012345678", Value("表号"));
        }

        [Fact]
        public void Link_WaitsForAnswersThatArriveAByteAtATime()
        {
            int proxy = FreePort();
            TcpListener listener = new TcpListener(IPAddress.Loopback, proxy);
            listener.Start();
            Thread thread = new Thread(() => Trickle(listener, port3));
            thread.IsBackground = true;
            thread.Start();

            Read(Open<UCmodRead>("3", proxy), "0130", "A000");
            // Both the Modbus CRC check and the IEC ETX/BCC check have to keep waiting across many
            // partial reads here.
            Read(Open<UCmIrRead>("3", proxy, keepForm: true), "0030", "0100");

            Assert.Equal("000012345678", Value("表号"));
            listener.Stop();
        }

        // a link that hands each request to the stand-in and its answer back one byte at a time
        private static void Trickle(TcpListener listener, int port)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (TcpClient meter = new TcpClient("127.0.0.1", port))
                {
                    // NoDelay sends each single byte in its own TCP segment instead of letting
                    // Nagle's algorithm batch them.
                    client.NoDelay = true;
                    byte[] buf = new byte[512];
                    int n;
                    while ((n = client.GetStream().Read(buf, 0, buf.Length)) > 0)
                    {
                        meter.GetStream().Write(buf, 0, n);
                        Thread.Sleep(100);
                        while (meter.Available > 0)
                        {
                            client.GetStream().WriteByte((byte)meter.GetStream().ReadByte());
                            Thread.Sleep(2);
                        }
                    }
                }
            }
        }

        private static string Map(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        internal static int FreePort()
        {
            // Port 0 lets the OS choose a free port, and the listener stops at once so the caller
            // can bind or connect to that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static int StartMeter(string map)
        {
            int port = FreePort();
            Thread thread = new Thread(() => MeterStandIn.Meter.Main(new[] { port.ToString(), map }));
            thread.IsBackground = true;
            thread.Start();
            // Tries to connect up to 100 times, 50 ms apart (about 5 s in all); the port is
            // returned even if no attempt succeeded.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            return port;
        }

        // the main window as the program starts it, with these settings, on the tab of T
        private T Open<T>(string meterType, int port, string language = "_Lanuage_Chinese", string key = "0", bool keepForm = false) where T : UCbase
        {
            if (!keepForm)
            {
                // The settings are replaced before FormMain is created so they are in place when
                // the window is built; ComType "_WlanOne" sends the link through the TCP branch of
                // OpenLink.
                NameValueCollection settings = new NameValueCollection();
                settings["Language"] = language;
                settings["MeterType"] = meterType;
                settings["ComType"] = "_WlanOne";
                settings["Host"] = "localhost";
                settings["Port"] = port.ToString();
                settings["Address"] = "1";
                settings["Key"] = key;
                quarezoCumClass.S().m_Settings = settings;
                form = new FormMain();
                form.Show();
            }
            // Picks the first tab whose first control is of type T; DoEvents lets the tab change
            // be processed before the screen is returned.
            TabControl tabs = (TabControl)form.Controls[0];
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().First(page => page.Controls[0] is T);
            Application.DoEvents();
            return (T)tabs.SelectedTab.Controls[0];
        }

        private static ListView List(UCbase uc)
        {
            return (ListView)uc.Controls["listView1"];
        }

        private static void Click(UCbase uc, string name)
        {
            ((Button)uc.Controls[name]).PerformClick();
        }

        // ticks the items of these registers (all when none is named), presses 召读 and waits for every answer
        private static void Read(UCbase uc, params string[] regs)
        {
            foreach (ListViewItem item in List(uc).Items)
            {
                // Matches on the register column, the third subitem; with no regs, every item is
                // ticked.
                item.Checked = regs.Length == 0 || regs.Contains(item.SubItems[2].Text);
            }
            int count = List(uc).CheckedItems.Count;
            Click(uc, "butRead");
            DateTime end = DateTime.Now.AddSeconds(60);
            // Pumps the message loop while waiting up to 60 s for one sheet row per ticked item;
            // the assert after the loop fails with both counts if rows are missing.
            while (Sheet().Count() < count && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Equal(count, Sheet().Count());
        }

        private static System.Collections.Generic.IEnumerable<string[]> Sheet()
        {
            // ToList takes a snapshot of the first two columns, item name and value, so later
            // changes to the sheet do not alter it.
            return quarezoToExcel.S().m_DataView.Rows.Cast<DataRow>().Select(row => new[] { (string)row[0], (string)row[1] }).ToList();
        }

        private static string Value(string name)
        {
            // Single throws when the name is missing or appears twice; Trim drops padding such as
            // the trailing space in "T4:2000.00 kWh ".
            return Sheet().Single(row => row[0] == name)[1].Trim();
        }
    }
}
