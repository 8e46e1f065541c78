using System;
using System.Collections.Generic;
using ValviVik.ATR.Hardware;
using System.Linq;
using System.Configuration;

namespace CabLockHardware.Properties
{
    /// <remarks>
    /// This class is used to handle our custom settings saving and retreaval.
    /// </remarks>

    internal sealed partial class Settings : ISettingsHelper,
        IProvideSettingsChoices
    {
        /// <summary>
        /// The machine type is stored on each instance because visibility and crib type answers
        /// depend on it.
        /// </summary>
        private System.Type _machineType = null;

        static List<String> _browsables = null;

        #region cached settings
        /// <summary>
        /// Holds onto the cached settings for each crib when the program was initially run.
        /// </summary>
        private static Dictionary<int, Settings> _cribSettings = new Dictionary<int, Settings>();
        #endregion


        #region custom read/write methods
        public Settings()
        {
        }

        /// <summary>
        /// Allows us to instantiate a settings instance based upon a specific crib number.
        /// </summary>
        /// <param name="crib"></param>
        public Settings(int crib)
            : base(crib.ToString())
        {
        }


        //workaround for bug in .Net;  http://stackoverflow.com/questions/626026/settingschanged-event-not-raised
        void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }

        //workaround for bug in .Net;  http://stackoverflow.com/questions/626026/settingschanged-event-not-raised
        void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        #endregion

        #region ISettingsHelper Members
        /// <summary>
        /// returns the default settings, and makes sure we cache the machine type for this instance.
        /// </summary>
        /// <param name="machineType"></param>
        /// <returns></returns>
        public ApplicationSettingsBase GetDefaultSettings(System.Type machineType)
        {
            Default._machineType = machineType; //cache the type of machine that will use these settings
            return Settings.Default;
        }


        public ApplicationSettingsBase GetCribSettings(int crib, System.Type machineType)
        {
            // Sets the type on the instance this is called on, which may not be the crib's
            // instance; the next assignment sets it on the one returned.
            _machineType = machineType; //cache the type of machine that will use these settings
            if (!_cribSettings.ContainsKey(crib))
            {
                _cribSettings[crib] = new Settings(crib);
            }

            Settings returnSettings = _cribSettings[crib];
            returnSettings._machineType = machineType; //make sure for any retrieved crib settings that we cache the machine type also.

            bool isMultistore = machineType == typeof(CabLockHardware.CabLockMultistore);
            if (isMultistore)
            {
                // Changes only the default used when nothing is saved; a value the user saved
                // still wins.
                returnSettings.Properties["DoorTimeout"].DefaultValue = 50;
            }

            return returnSettings;
        }

        public bool IsBrowsable(string propertyName)
        {
            // The popup setting only matters to MultiStore, so it is hidden for the plain CabLock
            // machine.
            if (String.Equals(propertyName, "MultiStoreIssueDoorPopup") &&
                this._machineType == typeof(CabLockHardware.CabLockMachine))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool IsMasked(string propertyName)
        {
            return false;
        }

        static List<String> BrowsableProperties()
        {
            if (_browsables == null)
            {
                _browsables = new List<String>();
               
            }
            return _browsables;
        }
        #endregion


        #region IProvideSettingsChoices Members

        public IEnumerable<string> GetAllCategories()
        {
            return new List<string>(GetPropertyCategories().Select(o => o.Value).Distinct());
        }

        public string GetCategory(string propertyName)
        {
            if (!GetPropertyCategories().ContainsKey(propertyName))
            {
                return string.Empty;
            }

            return GetPropertyCategories()[propertyName];
        }

        public bool IsVisibleCentrally(string propertyName)
        {
            return true;
        }

        static Dictionary<string, string> _propertyCategories = null;
        static Dictionary<string, string> GetPropertyCategories()
        {
            if (_propertyCategories == null)
            {
                _propertyCategories = new Dictionary<string, string>();
                
            }
            return _propertyCategories;
        }

        public IEnumerable<SettingChoice> GetChoices(string propertyName)
        {
            // Any property whose name contains "PORT", in any case, gets the list of COM ports.
            if (propertyName.ToUpper().Contains("PORT"))
            {
                return ValviVik.ATR.MachineManagement.Utilities.GetAvailableComPorts();
            }
            else if (propertyName.Equals("BaudRate", StringComparison.CurrentCultureIgnoreCase))
            {
                return new List<SettingChoice>(new SettingChoice[] 
                { new SettingChoice(){Value=9600, ValueDisplay="9600"}, 
                  new SettingChoice(){Value=38400, ValueDisplay="38400"}, 
                  new SettingChoice(){Value=115200, ValueDisplay="115200"}});
            }
            else
            {
                // Null means the property has no fixed list of choices.
                return null;
            }
        }
        #endregion
        /// <summary>
        /// An array of describing read-only properties that can't be modified by the user on the UI.
        /// </summary>
        /// <remarks>
        /// All Read-only properties must be visible.
        /// Read-only properties are rendered (disabled) in gray.
        /// Read-only properties are never validated and have a LostFocus Event registered, 
        /// which is fired when the property is wrriten to EntityBase, thus possibly updating the datastore.
        /// Always make sure there are no other ways to write to a read-only property.
        /// </remarks>
        static string[] _readOnly = new string[]
        {
            "COMPort",
            "BaudRate"
        };

        #region IProvideSettingsChoices Members

        public bool IsReadOnly(string propertyName)
        {
            return _readOnly.Any(r => string.Equals(r, propertyName, StringComparison.InvariantCultureIgnoreCase));
        }

        public int? GetCribType()
        {
            // These numbers must match the CribType properties of the two machine classes.
            if (_machineType == typeof(CabLockHardware.CabLockMachine))
                return 15;
            else if (_machineType == typeof(CabLockHardware.CabLockMultistore))
                return 9;
            else
                return null;
        }

        #endregion
    }
}
