// Stand-in for the Modbus library (Modbus.Device): the CRC-16 of Modbus RTU frames, shared by the
// RTU master in ModbusSerialMaster.cs and the device stand-in in stubs/DeviceStandIn.

namespace Modbus
{
    static class Crc16
    {
        /// <summary>
        /// CRC-16 with polynomial 0xA001 (reflected), starting at 0xFFFF; the low byte is sent first.
        /// </summary>
        public static ushort Compute(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Writes the CRC of the frame's other bytes into its last two bytes, low byte first.
        /// </summary>
        public static byte[] Append(byte[] frame)
        {
            ushort crc = Compute(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// True when the last two bytes of the frame are the CRC of the bytes before them.
        /// </summary>
        public static bool Check(byte[] frame, int length)
        {
            if (length < 4)
            {
                return false;
            }
            ushort crc = Compute(frame, length - 2);
            return frame[length - 2] == (crc & 0xFF) && frame[length - 1] == crc >> 8;
        }
    }
}
