namespace CabLockHardware.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Com port value for the machine control board. Default = COM1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string COMPort
        {
            get
            {
                return ((string)(this["COMPort"]));
            }
            set
            {
                this["COMPort"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("The maximum amount of time, in milliseconds, that the drawer will stay unlocked. Default = 10000 (50 for MultiStore)")]
        public int DoorTimeout
        {
            get
            {
                return ((int)(this["DoorTimeout"]));
            }
            set
            {
                this["DoorTimeout"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("If FALSE, no notification will display when a door is opened on a MultiStore.  If TRUE, a notification will display when a door is opened on a MultiStore. The user will press OK before going to the Enter Item Quantities Screen. Default = FALSE")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool MultiStoreIssueDoorPopup
        {
            get
            {
                return ((bool)(this["MultiStoreIssueDoorPopup"]));
            }
            set
            {
                this["MultiStoreIssueDoorPopup"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9600")]
        [global::System.Configuration.SettingsDescriptionAttribute("Select 9600 for old style CA 16 board, Select 38400 for a new style board.  Default = 9600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int BaudRate
        {
            get
            {
                return ((int)(this["BaudRate"]));
            }
            set
            {
                this["BaudRate"] = value;
            }
        }
    }
}
