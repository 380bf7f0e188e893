/*
 * Keeps one process-wide serial port and one Modbus RTU master built on it, and wraps opening,
 * reconfiguring, closing and register reads and writes as static calls. GetSerialPort creates the
 * port on first use and GetModbusMaster creates the master on first use, so every method works on
 * the same port object and a later baud or parity change reaches the existing master. OpenPort
 * chooses fixed adapter settings or the configured settings from App.Settings2.SettingsAccess, and
 * the register calls choose the slave address from the same IsAdapt flag. ConnectionState is a
 * shared static that the open and close methods set and that callers can read or overwrite.
 */
using System;
using System.Threading;
using Modbus.Device;
using System.IO.Ports;

namespace SerialDeviceLink
{
    class ModbusPortManager
    {
        /// <summary>
        /// Slave address used by the three settings-driven register helpers whenever IsAdapt is on,
        /// in place of the configured Addr.
        /// </summary>
        public static readonly byte BroadcastAddress = 0xF7;
        /// <summary>
        /// Values held in ConnectionState: StateOpened after a successful open or reconfigure, and
        /// 0 after ClosePort; StateIdle and StateBusy are set only from outside, through
        /// SetConnectionState.
        /// </summary>
        public static readonly int StateOpened = -1;
        public static readonly int StateIdle = 1;
        public static readonly int StateBusy = 2;
        public static readonly int ResponseWaitMs = 20;
        public static readonly int LongTimeoutMs = 200;
        public static readonly int ReadDelayMs = 30;
        public static readonly int DefaultTimeoutMs = 100;
        /// <summary>
        /// Shared by all callers with no locking; it starts at 0, the same value ClosePort writes
        /// back.
        /// </summary>
        public static int ConnectionState = 0;

        public ModbusPortManager()
        {
        }
        //********静态方法*********//
        private static System.IO.Ports.SerialPort serialPort;
        /// <summary>
        /// Creates the port on the first call and returns that same instance afterwards, so
        /// settings made through one call are seen by all others.
        /// </summary>
        public static SerialPort GetSerialPort()
        {
            if (serialPort == null)
            {
                serialPort = new SerialPort();
            }
            return serialPort;
        }

        public static string[] GetPortNames()
        {
            string[] portNames = SerialPort.GetPortNames();
            // Sorted in string order, so for example COM10 comes before COM2.
            Array.Sort(portNames);
            return portNames;
        }
        //********静态成员********//
        private static ModbusSerialMaster modbusMaster;
        public static ModbusSerialMaster GetModbusMaster()
        {
            if (modbusMaster == null)
            {
                // The master is bound to the port object once; later reopening or changing the
                // baud rate reuses this master rather than building a new one.
                modbusMaster = ModbusSerialMaster.CreateRtu(GetSerialPort());
                // Both timeouts start at DefaultTimeoutMs (100 ms) until SetTimeout changes them.
                modbusMaster.Transport.ReadTimeout = DefaultTimeoutMs;
                modbusMaster.Transport.WriteTimeout = DefaultTimeoutMs;
                modbusMaster.Transport.Retries = 0;  //don't have to do retries
                modbusMaster.Transport.WaitToRetryMilliseconds = 100;  //try sending every 100 ms  
            }
            return modbusMaster;
        }
        //********静态方法********//
        public static void SetTimeout(int milliseconds)
        {
            try
            {
                // Each timeout is written only when it differs; any exception from the transport
                // is swallowed, which leaves the old value in place.
                if (GetModbusMaster().Transport.ReadTimeout != milliseconds)
                {
                    GetModbusMaster().Transport.ReadTimeout = milliseconds;
                }
                if (GetModbusMaster().Transport.WriteTimeout != milliseconds)
                {
                    GetModbusMaster().Transport.WriteTimeout = milliseconds;
                }
            }
            catch
            {
            }
        }
        public static bool IsPortOpen()
        {
            return GetSerialPort().IsOpen;
        }
        public static int GetConnectionState()
        {
            return ConnectionState;
        }
        public static void SetConnectionState(int state)
        {
            ConnectionState = state;
        }
        public static bool IsStateOpened()
        {
            return ConnectionState == StateOpened;
        }
        public static bool IsStateIdle()
        {
            return ConnectionState == StateIdle;
        }
        public static bool IsStateBusy()
        {
            return ConnectionState == StateBusy;
        }

//********静态方法********//
        public static bool OpenPort()
        {
            // The IsAdapt flag decides between a fixed 38400 baud, even parity setup and the
            // configured port settings.
            if(App.Settings2.SettingsAccess.IsAdapt){
                return OpenWithAdapterSettings();
            }else{
                return OpenWithConfiguredSettings();
            }            
        }

        public static bool OpenWithConfiguredSettings()
        {
            try
            {
                // Properties are assigned before Open. If any step throws (for example, the port
                // is already open or does not exist), the method returns false, ConnectionState
                // keeps its old value, and the settings already assigned remain on the port
                // object.
                GetSerialPort().PortName = App.Settings2.SettingsAccess.Port;
                GetSerialPort().BaudRate = App.Settings2.SettingsAccess.Baud;
                GetSerialPort().Parity = ToParity(App.Settings2.SettingsAccess.Parity);
                GetSerialPort().DataBits = 8;
                GetSerialPort().StopBits = StopBits.One;
                GetSerialPort().Open();
                ConnectionState = StateOpened;
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool OpenWithAdapterSettings()
        {
            try
            {
                // Only the port name comes from settings here; the configured Baud and Parity are
                // ignored.
                GetSerialPort().PortName = App.Settings2.SettingsAccess.Port;
                GetSerialPort().BaudRate = 38400; //适配器通讯使用固定波特率
                GetSerialPort().Parity = Parity.Even; //适配器通讯使用固定校验
                GetSerialPort().DataBits = 8;
                GetSerialPort().StopBits = StopBits.One;
                GetSerialPort().Open();
                ConnectionState = StateOpened;
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool TryReopenEven()
        {
            try
            {
                // Changes baud and parity on a port that is already open, without closing it; if
                // the port is closed, nothing changes and false is returned.
                if (IsPortOpen())
                {
                    GetSerialPort().BaudRate = 38400; //适配器通讯使用固定波特率
                    GetSerialPort().Parity = Parity.Even; //适配器通讯使用固定校验
                    ConnectionState = StateOpened;
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every path, including both returns, so each call takes at least 50 ms.
                Thread.Sleep(50);
            }
            return false;
        }
        public static bool TryReopenConfigured()
        {
            try
            {
                if (IsPortOpen())
                {
                    // Restores the configured baud and parity on the open port, the counterpart of
                    // TryReopenEven.
                    GetSerialPort().BaudRate = App.Settings2.SettingsAccess.Baud;
                    GetSerialPort().Parity = ToParity(App.Settings2.SettingsAccess.Parity);
                    ConnectionState = StateOpened;
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                Thread.Sleep(50);
            }
            return false;
        }
        private static Parity ToParity(int parityCode)
        {
            Parity parity = Parity.None;  //奇偶性，设为无
            // Any code outside 0 to 3, such as 5, matches no case and yields the initial None.
            switch (parityCode)
            {
                case 0: parity = Parity.None; break;//无
                case 1: parity = Parity.Odd; break;//奇
                case 2: parity = Parity.Even; break;//偶
                case 3: parity = Parity.Space; break;//空
            }
            return parity;
        }
        public static void ClosePort()
        {
            // ConnectionState is reset to 0, which is none of StateOpened, StateIdle or StateBusy.
            GetSerialPort().Close();
            ConnectionState = 0;
        }
        public static ushort[] ReadInputRegisters(ushort startAddress, ushort count)
        {
            try
            {
                // With IsAdapt on, requests go to BroadcastAddress instead of the configured Addr.
                // Errors are printed to the console and become a null result, so callers must
                // check for null.
                byte slaveAddress = App.Settings2.SettingsAccess.IsAdapt ? BroadcastAddress : App.Settings2.SettingsAccess.Addr;
                return GetModbusMaster().ReadInputRegisters(slaveAddress, startAddress, count);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // The 10 ms pause runs after both success and failure, so consecutive requests are
                // always spaced apart.
                Thread.Sleep(10);
            }
            return null;
        }

        public static ushort[] ReadHoldingRegisters(ushort startAddress, ushort count)
        {
            try
            {
                // Uses the same address choice and the same null-on-error result as
                // ReadInputRegisters.
                byte slaveAddress = App.Settings2.SettingsAccess.IsAdapt ? BroadcastAddress : App.Settings2.SettingsAccess.Addr;
                return GetModbusMaster().ReadHoldingRegisters(slaveAddress, startAddress, count);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                Thread.Sleep(10);
            }
            return null;
        }
        public static bool WriteHoldingRegisters(ushort startAddress, ushort[] values)
        {
            try
            {
                byte slaveAddress = App.Settings2.SettingsAccess.IsAdapt ? BroadcastAddress : App.Settings2.SettingsAccess.Addr;
                // Returns true only when WriteMultipleRegisters completes without throwing; any
                // exception gives false.
                GetModbusMaster().WriteMultipleRegisters(slaveAddress, startAddress, values);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                Thread.Sleep(10);
            }
            return false;
        }
        public static bool WriteRegistersToAddress(byte slaveAddress, ushort startAddress, ushort[] values)
        {
            try
            {
                // Uses the caller's slave address as given, ignoring both IsAdapt and the
                // configured Addr.
                GetModbusMaster().WriteMultipleRegisters(slaveAddress, startAddress, values);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                Thread.Sleep(10);
            }
            return false;
        }
    }
}
