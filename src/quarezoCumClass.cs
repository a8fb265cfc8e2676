/*
 * Runs all meter traffic on one background thread. Screens queue a command with AddCmd, and the
 * thread takes the commands one at a time, opens a serial or TCP link from the settings when none
 * is open, writes the command bytes and reads until the answer is complete or the time limit
 * passes. A complete answer goes to the owning screen's FillinText. Any failure closes the link,
 * and the owner instead gets the register with a translated timeout message. The link is also
 * closed whenever the queue runs empty, so each batch of commands starts on a new connection built
 * from the current settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

namespace SolneZo
{
    //通讯:发送队列里的命令逐条发给电表,应答交回发出命令的界面
    class quarezoCumClass
    {
        private static quarezoCumClass _this = null;
        public static quarezoCumClass S()
        {
            if (_this == null)
            {
                _this = new quarezoCumClass();
            }
            return _this;
        }

        public delegate void MonitorEvent(byte[] data, Color color, bool bSend);
        public MonitorEvent onMonitor = null;

        public NameValueCollection m_Settings = ConfigurationManager.AppSettings;

        /// <summary>
        /// Used as milliseconds, both for the TCP connect wait and as the total budget for reading
        /// one answer.
        /// </summary>
        private const int TIMEOUT = (int)WaitTime.type3s * 1000;

        private struct CmdItem
        {
            public UCbase owner;
            public cmdBuild obis;
        }

        private BlockingCollection<CmdItem> _cmdQueue = new BlockingCollection<CmdItem>();
        private IDisposable _link = null;
        private Stream _stream = null;

        private quarezoCumClass()
        {
            // The sender thread starts with the first S() call; marking it as a background thread
            // lets the program exit while it is blocked in Take.
            Thread thread = new Thread(SendThread);
            thread.IsBackground = true;
            thread.Start();
        }

        public byte getKey()
        {
            return Convert.ToByte(m_Settings["Key"]);
        }

        public void AddCmd(UCbase owner, cmdBuild obis)
        {
            CmdItem item = new CmdItem();
            item.owner = owner;
            item.obis = obis;
            _cmdQueue.Add(item);
        }

        private void SendThread()
        {
            while (true)
            {
                // Blocks until a command is queued, so commands go out in the order AddCmd
                // received them.
                CmdItem item = _cmdQueue.Take();
                byte[] answer = null;
                try
                {
                    if (_stream == null)
                    {
                        OpenLink();
                    }
                    _stream.Write(item.obis.cmdByte, 0, item.obis.cmdByte.Length);
                    answer = ReadAnswer(item.obis.reg);
                }
                catch (Exception)
                {
                    // A bad setting, a refused connection, a timeout or a closed stream all land
                    // here and drop the link, so the next command reconnects; answer stays null
                    // and is reported as a timeout.
                    CloseLink();
                }

                if (answer == null)
                {
                    // The first three characters of reg are dropped before it is shown.
                    item.owner.showIntxt(item.obis.reg.Substring(3) + ":\r\n" +
                        quarezoLanugaeClass.S().GetTranslateNameByChinese("通讯超时") + "\r\n\r\n");
                }
                else
                {
                    item.owner.FillinText(answer, answer.Length, item.obis);
                }

                // Closing once the queue is empty means a changed Port or ComType setting takes
                // effect from the next batch.
                if (_cmdQueue.Count == 0)
                {
                    CloseLink();
                }
            }
        }

        private void OpenLink()
        {
            _Com_Type comType = (_Com_Type)Enum.Parse(typeof(_Com_Type), m_Settings["ComType"]);
            if (comType == _Com_Type._Rs485 || comType == _Com_Type._IR)
            {
                SerialPort port = new SerialPort(m_Settings["PortName"], Convert.ToInt32(m_Settings["BaudRate"]),
                    (Parity)Enum.Parse(typeof(Parity), m_Settings["Parity"]), Convert.ToInt32(m_Settings["DataBits"]),
                    (StopBits)Enum.Parse(typeof(StopBits), m_Settings["StopBits"]));
                // _link is set before Open is called, so CloseLink can still dispose the port if
                // opening throws.
                _link = port;
                port.Open();
                _stream = port.BaseStream;
            }
            else
            {
                TcpClient client = new TcpClient();
                _link = client;
                // Any ComType other than _Rs485 or _IR, such as _WlanOne, takes this TCP branch; a
                // connect still pending after TIMEOUT becomes a TimeoutException.
                if (!client.ConnectAsync(m_Settings["Host"], Convert.ToInt32(m_Settings["Port"])).Wait(TIMEOUT))
                {
                    throw new TimeoutException();
                }
                _stream = client.GetStream();
            }
        }

        private void CloseLink()
        {
            if (_link != null)
            {
                _link.Dispose();
            }
            _link = null;
            _stream = null;
        }

        //读到完整的应答为止
        private byte[] ReadAnswer(string reg)
        {
            List<byte> answer = new List<byte>();
            byte[] buf = new byte[256];
            // The deadline is fixed once, and each Read gets only the time left, so an answer that
            // arrives over many reads must still finish within TIMEOUT overall.
            DateTime endTime = DateTime.Now.AddMilliseconds(TIMEOUT);
            while (!IsWhole(reg, answer.ToArray()))
            {
                int nLeft = (int)(endTime - DateTime.Now).TotalMilliseconds;
                if (nLeft <= 0)
                {
                    throw new TimeoutException();
                }
                _stream.ReadTimeout = nLeft;
                int n = _stream.Read(buf, 0, buf.Length);
                // A Read that returns 0 means the other end closed the stream; throwing here makes
                // SendThread treat it as a failed read.
                if (n <= 0)
                {
                    throw new IOException();
                }
                for (int i = 0; i < n; i++)
                {
                    answer.Add(buf[i]);
                }
            }
            return answer.ToArray();
        }

        //mod:CRC正确(含末尾的密钥字节); iec:ETX及其后的BCC
        private bool IsWhole(string reg, byte[] data)
        {
            // Fewer than four bytes never count as complete, so a short or partial Modbus frame
            // keeps the loop reading until the CRC over everything received checks out.
            if (reg.StartsWith("mod"))
            {
                return data.Length >= 4 && modBus.S().checkCRC16(data, data.Length);
            }
            // IndexOf finds the first 0x03: a buffer that ends on 0x03 is not yet complete, one
            // with 0x03 followed by a byte is, and an empty buffer gives -1.
            int nEtx = Array.IndexOf(data, (byte)0x03);
            return nEtx >= 0 && data.Length > nEtx + 1;
        }
    }
}
