// A stand-in for the electricity meter, not the meter: SolneZo reaches it over TCP on localhost
// (ComType _WlanOne). It answers the read screens' Modbus RTU reads (function 03) and
// IEC 62056-21 read commands from the register map named on its command line.
// Usage: mono MeterStandIn.exe PORT MAPFILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SolneZo;

namespace MeterStandIn
{
    public class Meter
    {
        private byte address = 1;
        private Dictionary<int, byte[]> registers = new Dictionary<int, byte[]>();
        private Dictionary<string, string> items = new Dictionary<string, string>();

        public static void Main(string[] args)
        {
            Meter meter = new Meter(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("meter stand-in listening on localhost:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => meter.Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        // Lines: "address N", "mod REG HEXBYTES" (registers from REG on, two bytes each),
        // "iec CODE VALUE"; '#' starts a comment line.
        public Meter(string mapFile)
        {
            foreach (string text in File.ReadAllLines(mapFile))
            {
                string line = text.Trim();
                if (line == "" || line.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "address")
                {
                    address = Convert.ToByte(parts[1]);
                }
                else if (parts[0] == "iec")
                {
                    items[parts[1]] = parts.Length > 2 ? parts[2] : "";
                }
                else if (parts[0] == "mod")
                {
                    string hex = parts[2].Replace(" ", "");
                    int reg = Convert.ToInt32(parts[1], 16);
                    for (int i = 0; i < hex.Length / 4; i++)
                    {
                        registers[reg + i] = new byte[] { Convert.ToByte(hex.Substring(i * 4, 2), 16), Convert.ToByte(hex.Substring(i * 4 + 2, 2), 16) };
                    }
                }
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                List<byte> request = new List<byte>();
                byte[] buf = new byte[512];
                int n;
                while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        request.Add(buf[i]);
                    }
                    byte[] answer;
                    int used;
                    while ((used = Answer(request.ToArray(), out answer)) > 0)
                    {
                        request.RemoveRange(0, used);
                        if (answer != null)
                        {
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
            }
        }

        // How many bytes of the request make one whole frame (0: not yet whole), and the answer to it.
        private int Answer(byte[] req, out byte[] answer)
        {
            answer = null;
            if (req.Length >= 2 && req[0] == 0x01 && req[1] == 'R')
            {
                int etx = Array.IndexOf(req, (byte)0x03);
                if (etx < 0 || req.Length < etx + 2)
                {
                    return 0;
                }
                answer = AnswerIec(req, etx);
                return etx + 2;
            }
            if (req.Length >= 8 && CrcOk(req, 6))
            {
                answer = AnswerModbus(req, 0);
                return 8;
            }
            if (req.Length < 9)
            {
                return 0;
            }
            byte key = req[8];
            byte[] frame = new byte[8];
            Array.Copy(req, frame, 8);
            quarezoEncrypt.S().QUAREZO_Decrypt(ref frame, ref frame, key, 8);
            if (key != 0 && CrcOk(frame, 6))
            {
                answer = AnswerModbus(frame, key);
                return 9;
            }
            return req.Length;
        }

        // SOH R 1 STX code ( ) ETX BCC -> STX code ( value ) ETX BCC, NAK for an unknown code or a bad BCC
        private byte[] AnswerIec(byte[] req, int etx)
        {
            string code = Encoding.ASCII.GetString(req, 4, etx - 4).Split('(')[0];
            if (Bcc(req, 1, etx) != req[etx + 1] || !items.ContainsKey(code))
            {
                return new byte[] { 0x15 };
            }
            List<byte> answer = new List<byte>();
            answer.Add(0x02);
            answer.AddRange(Encoding.ASCII.GetBytes(code + "(" + items[code] + ")"));
            answer.Add(0x03);
            answer.Add(Bcc(answer.ToArray(), 1, answer.Count - 1));
            return answer.ToArray();
        }

        // address 03 count registers CRC key; an exception answer (function | 0x80) for a range the map lacks
        private byte[] AnswerModbus(byte[] frame, byte key)
        {
            // The stub also answers address 0 with its own address, whereas Modbus RTU treats
            // address 0 as a broadcast that gets no reply.
            if (frame[0] != address && frame[0] != 0)
            {
                return null;
            }
            int start = frame[2] * 256 + frame[3];
            int count = frame[4] * 256 + frame[5];
            List<byte> answer = new List<byte>();
            answer.Add(address);
            for (int reg = start; frame[1] == 0x03 && reg < start + count && registers.ContainsKey(reg); reg++)
            {
                answer.AddRange(registers[reg]);
            }
            // Modbus limits one function 03 read to 125 registers and answers exception code 03
            // above that; this stub has no such limit.
            if (frame[1] == 0x03 && count > 0 && answer.Count == 1 + count * 2)
            {
                answer.Insert(1, 0x03);
                answer.Insert(2, (byte)(count * 2));
            }
            else
            {
                // Every failure here gets exception code 02, including functions other than 03,
                // for which the Modbus standard uses code 01 (illegal function) instead.
                answer.RemoveRange(1, answer.Count - 1);
                answer.Add((byte)(frame[1] | 0x80));
                answer.Add(0x02);
            }
            answer.AddRange(Crc(answer.ToArray(), answer.Count));
            byte[] result = answer.ToArray();
            if (key != 0)
            {
                quarezoEncrypt.S().QUAREZO_Encrypt(ref result, ref result, key, (byte)result.Length);
            }
            answer = new List<byte>(result);
            answer.Add(key);
            return answer.ToArray();
        }

        private static byte Bcc(byte[] data, int from, int to)
        {
            byte bcc = 0;
            for (int i = from; i <= to; i++)
            {
                bcc ^= data[i];
            }
            return bcc;
        }

        private static bool CrcOk(byte[] data, int len)
        {
            byte[] crc = Crc(data, len);
            return crc[0] == data[len] && crc[1] == data[len + 1];
        }

        private static byte[] Crc(byte[] data, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
