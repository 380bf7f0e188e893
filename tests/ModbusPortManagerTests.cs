/*
 * Exercises ModbusPortManager against a device at address 1 on /dev/ttyUSB0. Each test starts from
 * the same saved settings and ends with the port closed. The tests cover opening with the stored
 * line settings, register round trips, failures reported as null or false, and adapter mode's
 * fixed line and broadcast addressing.
 */
using System;
using System.IO.Ports;
using System.Linq;
using App.Settings2;
using DeviceConfig;
using SerialDeviceLink;
using Xunit;

namespace ehPtSetting.Tests
{
    /// <summary>
    /// Runs against the device stand-in at address 1 on /dev/ttyUSB0 (stubs/device.sh, started by
    /// test.sh).
    /// </summary>
    public class ModbusPortManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these settings are reset before every
        /// test, and Dispose closes the port after it.
        /// </summary>
        public ModbusPortManagerTests()
        {
            SettingsAccess.Port = "/dev/ttyUSB0";
            SettingsAccess.Addr = 1;
            SettingsAccess.Baud = 9600;
            SettingsAccess.Parity = 0;
            SettingsAccess.IsAdapt = false;
        }

        public void Dispose()
        {
            ModbusPortManager.ClosePort();
        }

        [Fact]
        public void OpensTheListedPortAtTheSavedSettingsAndCloses()
        {
            string[] names = ModbusPortManager.GetPortNames();
            Assert.Contains("/dev/ttyUSB0", names);
            Assert.Equal(names.OrderBy(name => name, StringComparer.Ordinal), names);
            // Set before OpenPort, which reads the settings at open time: baud 19200, and parity
            // code 1, which maps to Odd.
            SettingsAccess.Baud = 19200;
            SettingsAccess.Parity = 1;

            Assert.True(ModbusPortManager.OpenPort());

            Assert.Equal(19200, ModbusPortManager.GetSerialPort().BaudRate);
            Assert.Equal(Parity.Odd, ModbusPortManager.GetSerialPort().Parity);
            Assert.True(ModbusPortManager.IsStateOpened());
            ModbusPortManager.ClosePort();
            Assert.False(ModbusPortManager.IsPortOpen());
            Assert.False(ModbusPortManager.IsStateOpened());
        }

        [Fact]
        public void WritesAndReadsTheDeviceRegisters()
        {
            Assert.True(ModbusPortManager.OpenPort());
            ushort[] words = Enumerable.Range(0, Config.BlockWordCount).Select(i => (ushort)(1000 + i)).ToArray();

            Assert.True(ModbusPortManager.WriteHoldingRegisters(0, words));
            ushort[] read = ModbusPortManager.ReadHoldingRegisters(0, Config.BlockWordCount);

            Assert.Equal(words, read);
            Config config = new Config();
            config.LoadFromWords(read);
            Assert.Equal(1003, config.GetPitchA());
            // Input register i holds i on this device, so registers 5 to 7 read 5, 6, 7.
            Assert.Equal(new ushort[] { 5, 6, 7 }, ModbusPortManager.ReadInputRegisters(5, 3));
            // The slave address is given explicitly here, not taken from SettingsAccess.Addr.
            Assert.True(ModbusPortManager.WriteRegistersToAddress(1, 90, new ushort[] { 42, 43 }));
            Assert.Equal(new ushort[] { 42, 43 }, ModbusPortManager.ReadHoldingRegisters(90, 2));
        }

        [Fact]
        public void FailuresGiveNullAndFalse()
        {
            Assert.True(ModbusPortManager.OpenPort());
            // Registers past the device's 100 draw an exception reply.
            Assert.Null(ModbusPortManager.ReadHoldingRegisters(95, 10));
            // Changed after the port opened yet still used by the next calls, so the address is
            // read on each request. No device answers at 9, so each call fails.
            SettingsAccess.Addr = 9;

            Assert.Null(ModbusPortManager.ReadHoldingRegisters(0, 4));
            Assert.Null(ModbusPortManager.ReadInputRegisters(0, 4));
            Assert.False(ModbusPortManager.WriteHoldingRegisters(0, new ushort[] { 1 }));
        }

        [Fact]
        public void AdapterModeUsesTheFixedLineAndTheBroadcastAddress()
        {
            // Both reopen calls fail while no port is open.
            Assert.False(ModbusPortManager.TryReopenEven());
            Assert.False(ModbusPortManager.TryReopenConfigured());
            // Address 9 would get no answer, but adapter mode sends to the broadcast address,
            // which the device answers.
            SettingsAccess.Addr = 9;
            SettingsAccess.IsAdapt = true;

            Assert.True(ModbusPortManager.OpenPort());

            Assert.Equal(38400, ModbusPortManager.GetSerialPort().BaudRate);
            Assert.Equal(Parity.Even, ModbusPortManager.GetSerialPort().Parity);
            Assert.Equal(new ushort[] { 1, 2 }, ModbusPortManager.ReadInputRegisters(1, 2));
            // Switching back takes the saved 9600 and parity code 0, and TryReopenEven then
            // returns to 38400 even.
            Assert.True(ModbusPortManager.TryReopenConfigured());
            Assert.Equal(9600, ModbusPortManager.GetSerialPort().BaudRate);
            Assert.Equal(Parity.None, ModbusPortManager.GetSerialPort().Parity);
            Assert.True(ModbusPortManager.TryReopenEven());
            Assert.Equal(38400, ModbusPortManager.GetSerialPort().BaudRate);
            Assert.Equal(Parity.Even, ModbusPortManager.GetSerialPort().Parity);
        }
    }
}
