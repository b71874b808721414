// Stand-in for Gazette's settings base (the MVVM library is not in the repository).
using System.Configuration;

namespace Gazette.Configuration
{
    /// <summary>
    /// Application settings that take over, once, the user settings saved by an earlier version of
    /// the program.
    /// </summary>
    public abstract class AutoUpgradeApplicationSettingsBase : ApplicationSettingsBase
    {
        protected AutoUpgradeApplicationSettingsBase()
        {
            UpgradeOnce();
        }

        protected AutoUpgradeApplicationSettingsBase(string settingsKey) : base(settingsKey)
        {
            UpgradeOnce();
        }

        /// <summary>
        /// True until this version's user settings have taken over an earlier version's.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsUpgradeRequired
        {
            get { return (bool)this["IsUpgradeRequired"]; }
            set { this["IsUpgradeRequired"] = value; }
        }

        private void UpgradeOnce()
        {
            if (IsUpgradeRequired)
            {
                Upgrade();
                IsUpgradeRequired = false;
                Save();
            }
        }
    }
}
