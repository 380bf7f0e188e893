// Stand-in for the Modbus library's RTU master (Modbus.Device): no NuGet package serving this API
// can be had here. It holds only the members ModbusPortManager calls and speaks real Modbus RTU
// (functions 3, 4 and 16) over the serial port it is given.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Modbus.Device
{
    class ModbusSerialTransport
    {
        private readonly SerialPort serialPort;

        public ModbusSerialTransport(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }

        /// <summary>
        /// These are plain properties that start at 0 and reach the port only inside Transact. In
        /// NModbus the timeouts pass straight through to the port, and Retries has a nonzero
        /// default.
        /// </summary>
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public int Retries { get; set; }
        public int WaitToRetryMilliseconds { get; set; }

        /// <summary>
        /// Sends the request (CRC appended here) and returns the reply of replyLength bytes, CRC
        /// included; tries Retries more times, WaitToRetryMilliseconds apart, before it throws.
        /// </summary>
        public byte[] UnicastMessage(byte[] request, int replyLength)
        {
            Crc16.Append(request);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return Transact(request, replyLength);
                }
                catch (Exception)
                {
                    // Every failure is retried here, an exception reply included, and it surfaces
                    // as an IOException. NModbus throws a SlaveException for exception replies and
                    // does not retry most of them.
                    if (attempt >= Retries)
                    {
                        throw;
                    }
                    Thread.Sleep(WaitToRetryMilliseconds);
                }
            }
        }

        private byte[] Transact(byte[] request, int replyLength)
        {
            serialPort.DiscardInBuffer();
            serialPort.WriteTimeout = WriteTimeout;
            serialPort.Write(request, 0, request.Length);

            Stopwatch watch = Stopwatch.StartNew();
            byte[] reply = new byte[replyLength];
            // An exception reply is five bytes: address, function | 0x80, code and the CRC.
            int length = 5;
            ReadBytes(reply, 0, length, watch);
            if ((reply[1] & 0x80) == 0)
            {
                length = replyLength;
                ReadBytes(reply, 5, length - 5, watch);
            }
            if (!Crc16.Check(reply, length))
            {
                throw new IOException("Modbus reply has a bad CRC.");
            }
            if (reply[0] != request[0] || (reply[1] & 0x7F) != request[1])
            {
                throw new IOException("Modbus reply does not match the request's slave or function.");
            }
            if ((reply[1] & 0x80) != 0)
            {
                throw new IOException("Modbus slave answered exception code " + reply[2] + ".");
            }
            return reply;
        }

        private void ReadBytes(byte[] buffer, int offset, int count, Stopwatch watch)
        {
            while (count > 0)
            {
                // ReadTimeout here bounds the whole reply, counted from the write. In NModbus it
                // applies to each read of the port.
                int left = ReadTimeout - (int)watch.ElapsedMilliseconds;
                if (left <= 0)
                {
                    throw new TimeoutException("No Modbus reply within " + ReadTimeout + " ms.");
                }
                serialPort.ReadTimeout = left;
                int read = serialPort.Read(buffer, offset, count);
                offset += read;
                count -= read;
            }
        }
    }

    class ModbusSerialMaster
    {
        private ModbusSerialMaster(ModbusSerialTransport transport)
        {
            Transport = transport;
        }

        public ModbusSerialTransport Transport { get; private set; }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(new ModbusSerialTransport(serialPort));
        }

        /// <summary>
        /// No range check on numberOfPoints here, unlike NModbus, which rejects counts outside 1 to
        /// 125.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] request = new byte[9 + data.Length * 2];
            SetHeader(request, 16, slaveAddress, startAddress, (ushort)data.Length);
            request[6] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                request[7 + i * 2] = (byte)(data[i] >> 8);
                request[8 + i * 2] = (byte)data[i];
            }
            Transport.UnicastMessage(request, 8);
        }

        private ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] request = new byte[8];
            SetHeader(request, function, slaveAddress, startAddress, numberOfPoints);
            byte[] reply = Transport.UnicastMessage(request, 5 + numberOfPoints * 2);
            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                registers[i] = (ushort)(reply[3 + i * 2] << 8 | reply[4 + i * 2]);
            }
            return registers;
        }

        private static void SetHeader(byte[] request, byte function, byte slaveAddress, ushort startAddress, ushort count)
        {
            request[0] = slaveAddress;
            request[1] = function;
            request[2] = (byte)(startAddress >> 8);
            request[3] = (byte)startAddress;
            request[4] = (byte)(count >> 8);
            request[5] = (byte)count;
        }
    }
}
