using System.Configuration;

namespace Edsim.Properties
{
    /// <summary>
    /// The user's settings of the program: colours (ARGB) and switches, kept between starts.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so reads and writes from several threads are serialised;
        /// all code shares this one Default object.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Colours are stored as Color.ToArgb values. -1 is 0xFFFFFFFF, opaque white, so the
        /// desktop and objects start white.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("-1")]
        public int DesktopColor { get { return (int)this["DesktopColor"]; } set { this["DesktopColor"] = value; } }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public int ObjectColor { get { return (int)this["ObjectColor"]; } set { this["ObjectColor"] = value; } }

        /// <summary>
        /// -16777216 is 0xFF000000, opaque black, the default link colour.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("-16777216")]
        public int LinkColor { get { return (int)this["LinkColor"]; } set { this["LinkColor"] = value; } }

        /// <summary>
        /// Each key string must equal its property name, because ApplicationSettingsBase stores and
        /// looks up the value under that name; an unknown name throws
        /// SettingsPropertyNotFoundException.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool StartExcel { get { return (bool)this["StartExcel"]; } set { this["StartExcel"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool StartVisio { get { return (bool)this["StartVisio"]; } set { this["StartVisio"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ErrorDialog { get { return (bool)this["ErrorDialog"]; } set { this["ErrorDialog"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool LargeButtons { get { return (bool)this["LargeButtons"]; } set { this["LargeButtons"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ScaleDiagram { get { return (bool)this["ScaleDiagram"]; } set { this["ScaleDiagram"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ScaleInput { get { return (bool)this["ScaleInput"]; } set { this["ScaleInput"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ScaleOutput { get { return (bool)this["ScaleOutput"]; } set { this["ScaleOutput"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ScalePlugIns { get { return (bool)this["ScalePlugIns"]; } set { this["ScalePlugIns"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IniCurve { get { return (bool)this["IniCurve"]; } set { this["IniCurve"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PopCurve { get { return (bool)this["PopCurve"]; } set { this["PopCurve"] = value; } }
    }
}
