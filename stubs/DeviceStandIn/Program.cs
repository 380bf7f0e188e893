// Stand-in for the device: a Modbus RTU slave on the serial port named on the command line, with
// 100 holding registers (0 at start, changed only by function 16) and 100 input registers
// (input register i holds i). Usage: mono DeviceStandIn.exe PORT [ADDRESS]
using System;
using System.IO.Ports;
using Modbus;

namespace DeviceStandIn
{
    class Program
    {
        const int RegisterCount = 100;
        // ModbusPortManager.BroadcastAddress: adapter mode sends every request there.
        const byte BroadcastAddress = 0xF7;
        // A frame ends when the line stays silent this long.
        const int FrameGapMs = 15;

        static readonly ushort[] holdingRegisters = new ushort[RegisterCount];
        static readonly ushort[] inputRegisters = new ushort[RegisterCount];

        static void Main(string[] args)
        {
            byte address = args.Length > 1 ? byte.Parse(args[1]) : (byte)1;
            for (int i = 0; i < RegisterCount; i++)
            {
                inputRegisters[i] = (ushort)i;
            }
            SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine("Device stand-in at address " + address + " on " + args[0]);
            byte[] frame = new byte[256 + 9];
            while (true)
            {
                port.ReadTimeout = SerialPort.InfiniteTimeout;
                int length = port.Read(frame, 0, frame.Length);
                port.ReadTimeout = FrameGapMs;
                try
                {
                    while (length < frame.Length)
                    {
                        length += port.Read(frame, length, frame.Length - length);
                    }
                }
                catch (TimeoutException)
                {
                }
                byte[] reply = Answer(frame, length, address);
                if (reply != null)
                {
                    port.Write(reply, 0, reply.Length);
                }
            }
        }

        /// <summary>
        /// The reply to one request frame, or null when the device stays silent.
        /// </summary>
        static byte[] Answer(byte[] frame, int length, byte address)
        {
            if (length < 8 || !Crc16.Check(frame, length))
            {
                return null;
            }
            byte function = frame[1];
            int start = frame[2] << 8 | frame[3];
            int count = frame[4] << 8 | frame[5];
            Console.WriteLine("slave " + frame[0] + " function " + function + " start " + start + " count " + count);
            if (frame[0] != address && frame[0] != BroadcastAddress)
            {
                return null;
            }
            if (function != 3 && function != 4 && function != 16)
            {
                return null;
            }
            if (start + count > RegisterCount)
            {
                return Crc16.Append(new byte[] { frame[0], (byte)(function | 0x80), 2, 0, 0 });
            }
            if (function == 16)
            {
                for (int i = 0; i < count; i++)
                {
                    holdingRegisters[start + i] = (ushort)(frame[7 + i * 2] << 8 | frame[8 + i * 2]);
                }
                byte[] written = new byte[8];
                Array.Copy(frame, written, 6);
                return Crc16.Append(written);
            }
            ushort[] registers = function == 3 ? holdingRegisters : inputRegisters;
            byte[] reply = new byte[5 + count * 2];
            reply[0] = frame[0];
            reply[1] = function;
            reply[2] = (byte)(count * 2);
            for (int i = 0; i < count; i++)
            {
                reply[3 + i * 2] = (byte)(registers[start + i] >> 8);
                reply[4 + i * 2] = (byte)registers[start + i];
            }
            return Crc16.Append(reply);
        }
    }
}
