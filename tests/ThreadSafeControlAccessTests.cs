/*
 * Tests call the ThreadSafeControlAccess helpers from the test thread while the form runs on its
 * own UI thread through UiThread, so every control call crosses threads. One test sets and reads
 * text box, combo box and check box values, then reads Enabled, Visible and ForeColor inside
 * ui.Invoke to check that the setters took effect. The other tests check fixed-point text for
 * scaled integers, and that a stored id is created once and then reused.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using UiThreadControls;
using Xunit;

namespace ehPtSetting.Tests
{
    public class ThreadSafeControlAccessTests
    {
        /// <summary>
        /// Stacks the three controls by Top so they do not overlap on the form.
        /// </summary>
        class ControlsForm : Form
        {
            public readonly TextBox Box = new TextBox();
            public readonly ComboBox Combo = new ComboBox();
            public readonly CheckBox Check = new CheckBox();

            public ControlsForm()
            {
                // The order of these items matters: the later assertions expect "two" at index 1
                // and "three" at index 2.
                Combo.Items.AddRange(new object[] { "one", "two", "three" });
                Combo.Top = 30;
                Check.Top = 60;
                Controls.AddRange(new Control[] { Box, Combo, Check });
            }
        }

        [Fact]
        public void SetsAndReadsControlsFromAWorkerThread()
        {
            using (UiThread<ControlsForm> ui = new UiThread<ControlsForm>(() => new ControlsForm()))
            {
                ControlsForm form = ui.Form;
                // Shows that the test thread is not the form's UI thread, so the helpers below
                // have to marshal their calls.
                Assert.True(form.Box.InvokeRequired);

                ThreadSafeControlAccess.SetControlText(form.Box, "hello");
                Assert.Equal("hello", ThreadSafeControlAccess.GetControlText(form.Box));
                ThreadSafeControlAccess.SetComboSelectedIndex(form.Combo, 1);
                Assert.Equal(1, ThreadSafeControlAccess.GetComboSelectedIndex(form.Combo));
                Assert.Equal("two", ThreadSafeControlAccess.GetComboSelectedItem(form.Combo));
                ThreadSafeControlAccess.SetComboSelectedItem(form.Combo, "three");
                Assert.Equal(2, ThreadSafeControlAccess.GetComboSelectedIndex(form.Combo));
                ThreadSafeControlAccess.SetCheckBoxChecked(form.Check, true);
                Assert.True(ThreadSafeControlAccess.IsCheckBoxChecked(form.Check));
                ThreadSafeControlAccess.SetControlEnabled(form.Box, false);
                ThreadSafeControlAccess.SetControlVisible(form.Check, false);
                ThreadSafeControlAccess.SetControlForeColor(form.Box, Color.Red);

                bool enabled = true, visible = true;
                Color color = Color.Empty;
                // The properties are read on the UI thread because reading them from this thread
                // would be a cross-thread access. Control.Invoke waits for the action to finish,
                // so the captured locals are set before the asserts run.
                ui.Invoke(() =>
                {
                    enabled = form.Box.Enabled;
                    visible = form.Check.Visible;
                    color = form.Box.ForeColor;
                });
                Assert.False(enabled);
                Assert.False(visible);
                Assert.Equal(Color.Red, color);
            }
        }

        [Fact]
        public void FormatWithDecimalsGivesFixedPointText()
        {
            // Takes 12345 with 2 decimals as 123.45. The -5 case checks that the sign is kept and
            // zeros are padded, and 0 decimals leaves the digits unchanged.
            Assert.Equal("123.45", ThreadSafeControlAccess.FormatWithDecimals(12345, 2));
            Assert.Equal("-0.05", ThreadSafeControlAccess.FormatWithDecimals(-5, 2));
            Assert.Equal("0.007", ThreadSafeControlAccess.FormatWithDecimals(7, 3));
            Assert.Equal("12345", ThreadSafeControlAccess.FormatWithDecimals(12345, 0));
        }

        [Fact]
        public void GetOrCreateUuidMakesOneIdAndKeepsIt()
        {
            // Clears the stored id so that the first call has to create one instead of reusing one
            // from an earlier run.
            Properties.Settings.Default.Uuid = "";

            string uuid = ThreadSafeControlAccess.GetOrCreateUuid();

            // Expects 32 lowercase hex digits with no hyphens.
            Assert.Matches(new Regex("^[0-9a-f]{32}$"), uuid);
            Assert.Equal(uuid, ThreadSafeControlAccess.GetOrCreateUuid());
            Assert.Equal(uuid, Properties.Settings.Default.Uuid);
        }
    }
}
