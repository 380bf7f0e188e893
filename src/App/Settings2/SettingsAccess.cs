using ehPtSetting.Properties;

namespace App.Settings2
{
    /// <summary>
    /// The connection settings ModbusPortManager reads, kept in the user settings; Save() on
    /// Settings.Default makes them persist.
    /// </summary>
    class SettingsAccess
    {
        public static bool IsAdapt
        {
            get { return Settings.Default.IsAdapt; }
            set { Settings.Default.IsAdapt = value; }
        }
        public static byte Addr
        {
            get { return Settings.Default.Addr; }
            set { Settings.Default.Addr = value; }
        }
        public static string Port
        {
            get { return Settings.Default.Port; }
            set { Settings.Default.Port = value; }
        }
        public static int Baud
        {
            get { return Settings.Default.Baud; }
            set { Settings.Default.Baud = value; }
        }
        /// <summary>
        /// The parity code 0 to 3 (none, odd, even, space) that ModbusPortManager maps.
        /// </summary>
        public static int Parity
        {
            get { return Settings.Default.Parity; }
            set { Settings.Default.Parity = value; }
        }
    }
}
