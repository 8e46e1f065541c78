// Stand-in wiring, linked into the plug-in by its build file: the plug-in's settings keep each crib
// under its own key through the stand-in provider, as the .NET Framework's own provider does. Mono
// leaves the settings key out of the provider's context, so each read and write puts it there.
namespace CabLockHardware.Properties
{
    [System.Configuration.SettingsProvider(typeof(HostStubs.KeyedSettingsProvider))]
    partial class Settings
    {
        public override object this[string propertyName]
        {
            get
            {
                Context["SettingsKey"] = SettingsKey;
                return base[propertyName];
            }
            set
            {
                Context["SettingsKey"] = SettingsKey;
                base[propertyName] = value;
            }
        }
    }
}
