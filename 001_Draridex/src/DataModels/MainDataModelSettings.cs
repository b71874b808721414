/*
 * Holds per-user settings for the main window state, a selected logic name, and the port and
 * address used for network media detection. Each property reads and writes an entry keyed by its
 * own name through the base indexer, and the DefaultSettingValue string applies until a value is
 * saved.
 */
namespace Draridex.DataModels
{
    public class MainDataModelSettings : Gazette.Configuration.AutoUpgradeApplicationSettingsBase
    {
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("Normal")]
        public System.Windows.WindowState WindowState
        {
            // The direct cast throws if the stored entry is not a WindowState.
            get { return ((System.Windows.WindowState)(this["WindowState"])); }
            set { this["WindowState"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string SelectedLogicName
        {
            // The "as" cast gives null instead of throwing when the entry is not a string.
            get { return this["SelectedLogicName"] as string; }
            set { this["SelectedLogicName"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("50000")]
        public int NetworkMediaPort
        {
            // The "50000" default is converted to an int.
            get { return (int)this["NetworkMediaPort"]; }
            set { this["NetworkMediaPort"] = value; }
        }

        /// <summary>
        /// Where the detection request goes: this machine by default; the LAN broadcast address
        /// (e.g. 192.168.1.255) searches the local network.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("127.0.0.1")]
        public string NetworkMediaServerAddress
        {
            get { return this["NetworkMediaServerAddress"] as string; }
            set { this["NetworkMediaServerAddress"] = value; }
        }
    }
}
