/*
 * Holds the user-scoped settings for one channel: a target id, a video mirroring operation, a
 * selected video format and an input file name. Each property reads and writes the base class
 * indexer under its own name. The attributes give the default values that apply until a value is
 * stored.
 */
using System.Configuration;
using Gazelle.Clr;
using Gazette.Configuration;
namespace Draridex.DataModels
{
    public class ChannelSettings
        : AutoUpgradeApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TargetId
        {
            get { return this["TargetId"] as string; }
            set { this["TargetId"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public MirroringOperation VideoTargetMirroringOperation
        {
            // Unlike the string properties, which use as and yield null on a mismatch, this getter
            // uses a direct cast, so a stored value that is not a MirroringOperation throws.
            get { return (MirroringOperation)this["VideoTargetMirroringOperation"]; }
            set { this["VideoTargetMirroringOperation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string VideoTargetSelectedFormat
        {
            get { return this["VideoTargetSelectedFormat"] as string; }
            set { this["VideoTargetSelectedFormat"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string InputFileName
        {
            get { return this["InputFileName"] as string; }
            set { this["InputFileName"] = value; }
        }

        public ChannelSettings(string settingsKey)
            : base(settingsKey)
        {
        }
    }
}
