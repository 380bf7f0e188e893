/*
 * Lets worker threads read and write WinForms control properties and show message boxes. Each
 * access is marshalled onto the control's UI thread when InvokeRequired is true, and made directly
 * otherwise. Control.Invoke is synchronous, so each getter stores the value in a captured local
 * inside the delegate and returns it once Invoke completes. Every UI helper swallows exceptions,
 * so a failure shows up only as a fallback value: an empty string, -1 or false. Three unrelated
 * helpers format a scaled integer, persist a generated identifier in application settings, and
 * sleep with any exception printed.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using Modbus.Device;
using SerialDeviceLink;

namespace UiThreadControls
{
    class ThreadSafeControlAccess
    {
        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has set the text; any exception
        /// raised by Invoke or by the setter is discarded.
        /// </summary>
        public static void SetControlText(Control control, String text)
        {
            try
            {
                if (control.InvokeRequired)
                {
                    Action<string> actionDelegate = (txt) =>
                    {
                        control.Text = txt;
                    };
                    control.Invoke(actionDelegate, new object[] { text });
                }
                else
                {
                    control.Text = text;
                }
            }
            catch (Exception e)
            {
            }
        }

        public static string GetControlText(Control control)
        {
            // Starts as an empty string, which is what the caller gets if reading fails.
            string text = "";
            try
            {
                if (control.InvokeRequired)
                {
                    Action actionDelegate = () =>
                    {
                        // Assigns the captured local; because Invoke waits for the delegate to
                        // finish, text is already set when the method returns.
                        text = control.Text;
                    };
                    control.Invoke(actionDelegate);
                }
                else
                {
                    text = control.Text;
                }
            }
            catch (Exception e)
            {
            }
            return text;
        }
        public static void SetControlForeColor(Control control, Color color)
        {
            try
            {
                if (control.InvokeRequired)
                {
                    Action<Color> actionDelegate = (value) =>
                    {
                        control.ForeColor = value;
                    };
                    // The color travels in the Invoke argument array and reaches the lambda as
                    // value.
                    control.Invoke(actionDelegate, new object[] { color });
                }
                else
                {
                    control.ForeColor = color;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// An index below -1 or at or beyond the item count makes the ComboBox setter throw
        /// ArgumentOutOfRangeException; it is caught here, so the call silently does nothing.
        /// </summary>
        public static void SetComboSelectedIndex(ComboBox comboBox, int index)
        {
            try
            {
                if (comboBox.InvokeRequired)
                {
                    Action<int> actionDelegate = (value) =>
                    {
                        comboBox.SelectedIndex = value;
                    };
                    comboBox.Invoke(actionDelegate, new object[] { index });
                }
                else
                {
                    comboBox.SelectedIndex = index;
                }
            }
            catch (Exception e)
            {
            }
        }

        public static int GetComboSelectedIndex(ComboBox comboBox)
        {
            // -1 is also the value ComboBox reports for no selection, so a failed read and an
            // empty selection look the same to the caller.
            int result = -1;
            try
            {
                if (comboBox.InvokeRequired)
                {
                    Action actionDelegate = () =>
                    {
                        result = comboBox.SelectedIndex;
                    };
                    comboBox.Invoke(actionDelegate);
                }
                else
                {
                    result = comboBox.SelectedIndex;
                }
            }
            catch (Exception e)
            {
            }
            return result;
        }

        public static void SetComboSelectedItem(ComboBox comboBox, string item)
        {
            try
            {
                if (comboBox.InvokeRequired)
                {
                    Action<string> actionDelegate = (txt) =>
                    {
                        comboBox.SelectedItem = txt;
                    };
                    comboBox.Invoke(actionDelegate, new object[] { item });
                }
                else
                {
                    comboBox.SelectedItem = item;
                }
            }
            catch (Exception e)
            {
            }
        }
        public static string GetComboSelectedItem(ComboBox comboBox)
        {
            // Held as object because SelectedItem can be any item type; it is turned into text
            // only at the return.
            object result = "";
            try
            {
                if (comboBox.InvokeRequired)
                {
                    Action actionDelegate = () =>
                    {
                        result = comboBox.SelectedItem;
                    };
                    comboBox.Invoke(actionDelegate);
                }
                else
                {
                    result = comboBox.SelectedItem;
                }
            }
            catch (Exception e)
            {
            }
            // A null selection and a failed read both give an empty string; otherwise the item's
            // ToString text is returned.
            return result == null ? "" : result.ToString();
        }

        public static bool IsCheckBoxChecked(CheckBox checkBox)
        {
            // False is returned both when the box is unchecked and when reading fails.
            Boolean result = false;
            try
            {
                if (checkBox.InvokeRequired)
                {
                    Action actionDelegate = () =>
                    {
                        result = checkBox.Checked;
                    };
                    checkBox.Invoke(actionDelegate);
                }
                else
                {
                    result = checkBox.Checked;
                }
            }
            catch (Exception e)
            {
            }
            return result;
        }

        /// <summary>
        /// The bool is boxed into the Invoke argument array and unboxed into value on the UI
        /// thread.
        /// </summary>
        public static void SetControlVisible(Control control, Boolean visible)
        {
            try
            {
                if (control.InvokeRequired)
                {
                    Action<Boolean> actionDelegate = (value) =>
                    {
                        control.Visible = value;
                    };
                    control.Invoke(actionDelegate, new object[] { visible });
                }
                else
                {
                    control.Visible = visible;
                }
            }
            catch (Exception e)
            {
            }
        }

        public static void SetControlEnabled(Control control, Boolean enabled)
        {
            try
            {
                if (control.InvokeRequired)
                {
                    Action<Boolean> actionDelegate = (value) =>
                    {
                        control.Enabled = value;
                    };
                    control.Invoke(actionDelegate, new object[] { enabled });
                }
                else
                {
                    control.Enabled = enabled;
                }
            }
            catch (Exception e)
            {
            }
        }

        public static void SetCheckBoxChecked(CheckBox checkBox, Boolean isChecked)
        {
            try
            {
                if (checkBox.InvokeRequired)
                {
                    Action<Boolean> actionDelegate = (value) =>
                    {
                        checkBox.Checked = value;
                    };
                    checkBox.Invoke(actionDelegate, new object[] { isChecked });
                }
                else
                {
                    checkBox.Checked = isChecked;
                }
            }
            catch (Exception e)
            {
            }
        }



        /// <summary>
        /// The message box is shown modally on the UI thread with form as its owner; the caller
        /// stays blocked in Invoke until the user closes the box.
        /// </summary>
        public static void ShowMessageBox(Form form, String message)
        {
            try
            {
                if (form.InvokeRequired)
                {
                    Action<String> actionDelegate = (txt) =>
                    {
                        MessageBox.Show(form, message);
                    };
                    form.Invoke(actionDelegate, new object[] { message });
                }
                else
                {
                   MessageBox.Show(form, message);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Splits the absolute value by 10^decimals and pads the remainder to exactly decimals
        /// digits. For example, value -12345 with decimals 2 gives 123 and 45, so -123.45; value 5
        /// with decimals 3 gives 0 and 005, so 0.005.
        /// </summary>
        public static string FormatWithDecimals(long value, int decimals)
        {
            // Abs differs from value only for negatives, so sign is "-" exactly when value is
            // below zero. It is added separately because both parts are computed from the absolute
            // value.
            string sign = Math.Abs(value) != value ? "-" : "";
            long absValue = Math.Abs(value);
            if (decimals > 0)
            {
                long integerPart = absValue / (long)(Math.Pow(10, decimals));
                long fractionPart = absValue % (long)(Math.Pow(10, decimals));
                return sign + integerPart.ToString() + "." + String.Format("{0:D" + decimals.ToString() + "}", fractionPart);
            }
            // With decimals of 0 or less the value is printed unscaled, so 12345 stays 12345.
            return value.ToString();
        }
      
        public static string GetOrCreateUuid()
        {
            // Reads the identifier stored in the ehPtSetting application settings. When it is
            // missing or empty, a new one is written back and saved, so later calls and later runs
            // return the same value.
            string uuid = ehPtSetting.Properties.Settings.Default.Uuid;
            if(String.IsNullOrEmpty(uuid)){
                // Removing the hyphens from the standard 8-4-4-4-12 Guid text leaves one unbroken
                // string of 32 hex digits.
                uuid = Guid.NewGuid().ToString().Replace("-","");
                ehPtSetting.Properties.Settings.Default.Uuid = uuid;
                ehPtSetting.Properties.Settings.Default.Save();
            }
            return uuid;
        }
        /// <summary>
        /// Thread.Sleep rejects negative values other than -1 with ArgumentOutOfRangeException;
        /// that exception, like any other here, is printed to the console instead of thrown.
        /// </summary>
        public static void SleepSafely(int milliseconds)
        {
            try
            { Thread.Sleep(milliseconds); }
            catch (Exception ex)
            { Console.WriteLine(ex); }
        }
      
    }
}
