/*
 * Builds a window that edits a device's parameter block over Modbus. The connection boxes are
 * loaded from and saved to SettingsAccess, and Open hands them to the shared ModbusPortManager.
 * Read and Write then run on a background thread and touch the controls only through
 * ThreadSafeControlAccess. Read fills a Config from the register block and shows each value
 * through the Fields table. Write parses the boxes into a clone of that Config, sends it back in
 * three register writes, and replaces the form's Config only when all three succeed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using App.Settings2;
using DeviceConfig;
using SerialDeviceLink;
using UiThreadControls;

namespace ehPtSetting
{
    /// <summary>
    /// The main window: opens the shared port, reads the device's parameter block, shows every
    /// field and writes edited fields back.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// One row of the form: the label and box name, and how the value is taken from and put
        /// into a Config.
        /// </summary>
        class Field
        {
            public string Name;
            public Func<Config, int> Get;
            // Null for the fields that no packer writes; their boxes are read-only.
            public Action<Config, int> Set;
        }

        // Config's integer fields in block order; Scale follows them.
        private static readonly Field[] Fields = new Field[]
        {
            new Field { Name = "Mode", Get = c => c.GetMode(), Set = (c, v) => c.SetMode(v) },
            new Field { Name = "Flags", Get = c => c.GetFlags(), Set = (c, v) => c.SetFlags(v) },
            new Field { Name = "Parity", Get = c => c.Parity, Set = (c, v) => c.Parity = v },
            new Field { Name = "PitchA", Get = c => c.GetPitchA(), Set = (c, v) => c.SetPitchA(v) },
            new Field { Name = "PitchB", Get = c => c.GetPitchB(), Set = (c, v) => c.SetPitchB(v) },
            new Field { Name = "GainA", Get = c => c.GetGainA(), Set = (c, v) => c.SetGainA(v) },
            new Field { Name = "GainB", Get = c => c.GetGainB(), Set = (c, v) => c.SetGainB(v) },
            new Field { Name = "OffsetA", Get = c => c.GetOffsetA(), Set = (c, v) => c.SetOffsetA(v) },
            new Field { Name = "RateA", Get = c => c.GetRateA(), Set = (c, v) => c.SetRateA(v) },
            new Field { Name = "RateB", Get = c => c.GetRateB(), Set = (c, v) => c.SetRateB(v) },
            new Field { Name = "RateC", Get = c => c.GetRateC(), Set = (c, v) => c.SetRateC(v) },
            new Field { Name = "RateD", Get = c => c.GetRateD(), Set = (c, v) => c.SetRateD(v) },
            new Field { Name = "LevelA", Get = c => c.GetLevelA(), Set = (c, v) => c.SetLevelA(v) },
            new Field { Name = "LevelB", Get = c => c.GetLevelB(), Set = (c, v) => c.SetLevelB(v) },
            new Field { Name = "LevelC", Get = c => c.GetLevelC(), Set = (c, v) => c.SetLevelC(v) },
            new Field { Name = "LevelD", Get = c => c.GetLevelD(), Set = (c, v) => c.SetLevelD(v) },
            new Field { Name = "LevelE", Get = c => c.GetLevelE(), Set = (c, v) => c.SetLevelE(v) },
            new Field { Name = "LevelF", Get = c => c.GetLevelF(), Set = (c, v) => c.SetLevelF(v) },
            new Field { Name = "LevelG", Get = c => c.GetLevelG() },
            new Field { Name = "ThresholdA", Get = c => c.GetThresholdA() },
            new Field { Name = "ThresholdB", Get = c => c.GetThresholdB() },
            new Field { Name = "ThresholdC", Get = c => c.GetThresholdC() },
            new Field { Name = "ThresholdD", Get = c => c.GetThresholdD() },
            new Field { Name = "ThresholdE", Get = c => c.GetThresholdE() },
            new Field { Name = "ThresholdF", Get = c => c.GetThresholdF(), Set = (c, v) => c.SetThresholdF(v) }
        };

        internal readonly ComboBox portBox = new ComboBox();
        internal readonly TextBox baudBox = new TextBox();
        internal readonly ComboBox parityBox = new ComboBox();
        internal readonly TextBox addressBox = new TextBox();
        internal readonly CheckBox adapterBox = new CheckBox();
        internal readonly Button openButton = new Button();
        internal readonly Label statusLabel = new Label();
        internal readonly Button readButton = new Button();
        internal readonly Button writeButton = new Button();
        /// <summary>
        /// Parallel to Fields by index. Scale gets its own box because it is a float, not an int.
        /// </summary>
        private readonly TextBox[] fieldBoxes = new TextBox[Fields.Length];
        private readonly TextBox scaleBox = new TextBox();
        /// <summary>
        /// The block last read, or last written in full. Write starts from a clone of it, so
        /// read-only fields go back to the device as they were read, or as a new Config holds them
        /// before any Read.
        /// </summary>
        private Config config = new Config();

        public MainForm()
        {
            Text = "ehPtSetting " + ThreadSafeControlAccess.GetOrCreateUuid();
            ClientSize = new Size(560, 470);

            portBox.Items.AddRange(ModbusPortManager.GetPortNames());
            portBox.Text = SettingsAccess.Port;
            baudBox.Text = SettingsAccess.Baud.ToString();
            parityBox.DropDownStyle = ComboBoxStyle.DropDownList;
            parityBox.Items.AddRange(new object[] { Parity.None, Parity.Odd, Parity.Even, Parity.Space });
            // The item order matches the stored codes 0 to 3. A stored code above 3 makes the
            // ComboBox throw ArgumentOutOfRangeException here.
            parityBox.SelectedIndex = SettingsAccess.Parity;
            addressBox.Text = SettingsAccess.Addr.ToString();
            adapterBox.Text = "Adapter";
            adapterBox.Checked = SettingsAccess.IsAdapt;
            openButton.Text = "Open";
            readButton.Text = "Read";
            writeButton.Text = "Write";
            AddAt(new Label { Text = "Port" }, 10, 10, 35);
            AddAt(portBox, 45, 8, 110);
            AddAt(new Label { Text = "Baud" }, 165, 10, 35);
            AddAt(baudBox, 200, 8, 60);
            AddAt(parityBox, 270, 8, 70);
            AddAt(new Label { Text = "Address" }, 350, 10, 50);
            AddAt(addressBox, 400, 8, 40);
            AddAt(adapterBox, 450, 8, 100);
            AddAt(openButton, 10, 38, 75);
            AddAt(readButton, 95, 38, 75);
            AddAt(writeButton, 180, 38, 75);
            AddAt(statusLabel, 265, 43, 285);

            // This loop makes one pass more than Fields has, for Scale. Rows fill 13 to a column:
            // i / 13 picks the column, 275 pixels over, and i % 13 the row, 29 pixels down. With
            // 25 fields, Scale at i = 25 lands in column 1, row 12, with its box at (375, 423).
            for (int i = 0; i <= Fields.Length; i++)
            {
                TextBox box = i < Fields.Length ? fieldBoxes[i] = new TextBox() : scaleBox;
                // The Name is how Controls.Find locates a box, and the label shows the same text.
                box.Name = i < Fields.Length ? Fields[i].Name : "Scale";
                // Scale is always editable. A field is read-only only when its Set is null.
                box.ReadOnly = i < Fields.Length && Fields[i].Set == null;
                AddAt(new Label { Text = box.Name }, 10 + i / 13 * 275, 78 + i % 13 * 29, 90);
                AddAt(box, 100 + i / 13 * 275, 75 + i % 13 * 29, 165);
            }

            openButton.Click += OnOpenClick;
            adapterBox.CheckedChanged += OnAdapterChanged;
            // Read and Write run off the UI thread, so the window keeps responding during serial
            // transfers.
            readButton.Click += (sender, e) => StartWorker(ReadParameters);
            writeButton.Click += (sender, e) => StartWorker(WriteParameters);
        }

        private void AddAt(Control control, int x, int y, int width)
        {
            control.Location = new Point(x, y);
            control.Width = width;
            Controls.Add(control);
        }

        private void OnOpenClick(object sender, EventArgs e)
        {
            // The same button opens and closes the port; a click while the port is open only
            // closes it.
            if (ModbusPortManager.IsPortOpen())
            {
                ModbusPortManager.ClosePort();
                openButton.Text = "Open";
                ShowStatus("Closed", Color.Black);
                return;
            }
            int baud;
            byte address;
            // Both values must parse before anything is stored, and byte.TryParse also rejects an
            // address outside 0 to 255. Parity needs no check, since the drop-down list allows
            // only its four items.
            if (!int.TryParse(baudBox.Text, out baud) || !byte.TryParse(addressBox.Text, out address))
            {
                MessageBox.Show(this, "Baud and address must be numbers.");
                return;
            }
            // Stored and saved before OpenPort, which takes the connection settings from
            // SettingsAccess.
            SettingsAccess.Port = portBox.Text;
            SettingsAccess.Baud = baud;
            SettingsAccess.Parity = parityBox.SelectedIndex;
            SettingsAccess.Addr = address;
            SettingsAccess.IsAdapt = adapterBox.Checked;
            Properties.Settings.Default.Save();
            if (ModbusPortManager.OpenPort())
            {
                openButton.Text = "Close";
                ShowStatus("Opened " + portBox.Text, Color.Green);
            }
            else
            {
                ShowStatus("Cannot open " + portBox.Text, Color.Red);
            }
        }

        /// <summary>
        /// The new choice is stored at once but saved only by the next Open. With the port open, it
        /// is reopened with the matching line settings; the result of that reopen is not shown to
        /// the user.
        /// </summary>
        private void OnAdapterChanged(object sender, EventArgs e)
        {
            SettingsAccess.IsAdapt = adapterBox.Checked;
            if (ModbusPortManager.IsPortOpen())
            {
                if (adapterBox.Checked)
                {
                    ModbusPortManager.TryReopenEven();
                }
                else
                {
                    ModbusPortManager.TryReopenConfigured();
                }
            }
        }

        /// <summary>
        /// Read and Write stay disabled until the worker has finished.
        /// </summary>
        private void StartWorker(ThreadStart work)
        {
            // Disabled before the thread starts, so a second click cannot launch a second transfer
            // on the same port.
            SetButtonsEnabled(false);
            Thread worker = new Thread(() =>
            {
                work();
                SetButtonsEnabled(true);
            });
            // A background thread does not keep the process alive once the window is closed.
            worker.IsBackground = true;
            worker.Start();
        }

        private void SetButtonsEnabled(bool enabled)
        {
            // Also called from worker threads, hence the marshalling helpers for every control
            // change.
            ThreadSafeControlAccess.SetControlEnabled(readButton, enabled);
            ThreadSafeControlAccess.SetControlEnabled(writeButton, enabled);
        }

        private void ShowStatus(string text, Color color)
        {
            ThreadSafeControlAccess.SetControlText(statusLabel, text);
            ThreadSafeControlAccess.SetControlForeColor(statusLabel, color);
        }

        private void ReadParameters()
        {
            // The whole block comes in one request from register 0, and a null result stands for
            // any failure.
            ushort[] words = ModbusPortManager.ReadHoldingRegisters(0, Config.BlockWordCount);
            if (words == null)
            {
                ShowStatus("Read failed", Color.Red);
                ThreadSafeControlAccess.ShowMessageBox(this, "The device did not answer.");
                return;
            }
            // Values are shown in the invariant culture so that Write, which parses with the same
            // culture, reads the text back alike.
            config.LoadFromWords(words);
            for (int i = 0; i < Fields.Length; i++)
            {
                ThreadSafeControlAccess.SetControlText(fieldBoxes[i], Fields[i].Get(config).ToString(CultureInfo.InvariantCulture));
            }
            // The round-trip format "R" gives text that parses back to the same float, so an
            // untouched Scale box writes the same bits.
            ThreadSafeControlAccess.SetControlText(scaleBox, config.GetScale().ToString("R", CultureInfo.InvariantCulture));
            ShowStatus("Read OK", Color.Green);
        }

        private void WriteParameters()
        {
            // Edits go into a copy, so a bad box or a failed write leaves config as it was.
            Config edited = (Config)config.Clone();
            for (int i = 0; i < Fields.Length; i++)
            {
                int value;
                // Read-only fields keep the clone's values.
                if (Fields[i].Set == null)
                {
                    continue;
                }
                // Any box that is not an integer stops the whole write before anything is sent;
                // earlier Set calls touched only the copy.
                if (!int.TryParse(ThreadSafeControlAccess.GetControlText(fieldBoxes[i]), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    ShowNotANumber(Fields[i].Name);
                    return;
                }
                Fields[i].Set(edited, value);
            }
            float scale;
            if (!float.TryParse(ThreadSafeControlAccess.GetControlText(scaleBox), NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
            {
                ShowNotANumber("Scale");
                return;
            }
            edited.SetScale(scale);
            // The words LoadFromWords reads: 0-19, 21-24 and 60-63.
            if (ModbusPortManager.WriteHoldingRegisters(0, edited.ToWords())
                && ModbusPortManager.WriteHoldingRegisters(21, edited.ToExtraWords())
                && ModbusPortManager.WriteHoldingRegisters(60, edited.ToFloatWords()))
            {
                // Only after all three writes succeed does the edited block become the one a later
                // Write starts from.
                config = edited;
                ShowStatus("Write OK", Color.Green);
            }
            else
            {
                ShowStatus("Write failed", Color.Red);
            }
        }

        private void ShowNotANumber(string name)
        {
            ShowStatus("Nothing written", Color.Red);
            ThreadSafeControlAccess.ShowMessageBox(this, name + " is not a number.");
        }
    }
}
