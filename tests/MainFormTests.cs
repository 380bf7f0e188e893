/*
 * Drives MainForm on its own UI thread against the device on /dev/ttyUSB0. It opens the port
 * through the form's controls and fills the device's register block directly. It then clicks Read
 * and checks the boxes, edits some boxes, clicks Write, and checks which registers changed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Settings2;
using DeviceConfig;
using SerialDeviceLink;
using UiThreadControls;
using Xunit;

namespace ehPtSetting.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void OpensReadsShowsAndWritesTheParameterBlock()
        {
            // Adapter mode is off, so Open uses the typed baud, parity and address.
            SettingsAccess.IsAdapt = false;
            using (UiThread<MainForm> ui = new UiThread<MainForm>(() => new MainForm()))
            {
                MainForm form = ui.Form;
                ui.Invoke(() =>
                {
                    form.portBox.Text = "/dev/ttyUSB0";
                    form.baudBox.Text = "9600";
                    form.parityBox.SelectedIndex = 0;
                    form.addressBox.Text = "1";
                    form.openButton.PerformClick();
                });
                try
                {
                    Assert.True(ModbusPortManager.IsPortOpen());
                    ushort[] words = Enumerable.Range(0, Config.BlockWordCount).Select(i => (ushort)(2000 + i)).ToArray();
                    // Each word i holds 2000 + i, so a box shows its own word: PitchA is word 3
                    // and LevelG word 25.
                    Assert.True(ModbusPortManager.WriteHoldingRegisters(0, words));

                    Click(ui, form.readButton);
                    Assert.Equal("2003", Box(form, "PitchA"));
                    Assert.Equal("2025", Box(form, "LevelG"));

                    SetBox(form, "Mode", "7");
                    SetBox(form, "RateA", "100000");
                    SetBox(form, "LevelC", "33");
                    // -2 and 2.5 end up in words 60 to 63 as 0xFFFF 0xFFFE and 0x4020 0x0000: the
                    // two's-complement int, then the IEEE single 0x40200000.
                    SetBox(form, "ThresholdF", "-2");
                    SetBox(form, "Scale", "2.5");
                    Click(ui, form.writeButton);
                    Assert.Equal("Write OK", ThreadSafeControlAccess.GetControlText(form.statusLabel));

                    ushort[] device = ModbusPortManager.ReadHoldingRegisters(0, Config.BlockWordCount);
                    Assert.Equal(7, device[0]);
                    // RateA 100000 is 0x000186A0, stored high word first in words 8 and 9.
                    Assert.Equal(new ushort[] { 0x0001, 0x86A0 }, device.Skip(8).Take(2));
                    Assert.Equal(33, device[21]);
                    Assert.Equal(new ushort[] { 0xFFFF, 0xFFFE, 0x4020, 0x0000 }, device.Skip(60).Take(4));
                    // Word 25 is in none of the three writes, so it keeps 2025.
                    Assert.Equal(2025, device[25]);
                }
                finally
                {
                    ModbusPortManager.ClosePort();
                }
            }
        }

        static string Box(MainForm form, string name)
        {
            // Found by the Name the constructor gives each box. Children are not searched, since
            // the boxes sit directly on the form.
            return ThreadSafeControlAccess.GetControlText(form.Controls.Find(name, false)[0]);
        }

        static void SetBox(MainForm form, string name, string text)
        {
            ThreadSafeControlAccess.SetControlText(form.Controls.Find(name, false)[0], text);
        }

        /// <summary>
        /// Clicks the button and waits until its worker has enabled it again.
        /// </summary>
        static void Click(UiThread<MainForm> ui, Button button)
        {
            // PerformClick disables the buttons on the UI thread before the invoke returns, so
            // seeing Enabled true afterwards means the worker has finished. The state is polled
            // every 20 ms for up to 10 s.
            bool enabled = false;
            ui.Invoke(() => button.PerformClick());
            Stopwatch watch = Stopwatch.StartNew();
            while (!enabled && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
                ui.Invoke(() => enabled = button.Enabled);
            }
            Assert.True(enabled, button.Text + " did not finish");
        }
    }
}
