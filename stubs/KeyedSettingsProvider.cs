// Stand-in for the .NET Framework's local-file settings provider: Mono's keeps one section for every
// settings key and blanks the values a save did not change, so per-crib settings would not persist.
// Each settings key gets its own file of "name=value" lines under the user's local application data.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;

namespace HostStubs
{
    public class KeyedSettingsProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name ?? GetType().Name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            Dictionary<string, string> saved = Read(context);
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                if (saved.ContainsKey(property.Name))
                {
                    value.SerializedValue = saved[property.Name];
                }
                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Keeps what was saved before and writes over it only the values that were changed.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            Dictionary<string, string> saved = Read(context);
            foreach (SettingsPropertyValue value in collection)
            {
                if (value.IsDirty)
                {
                    saved[value.Name] = (string)value.SerializedValue;
                }
            }
            string path = FilePath(context);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, saved.Select(pair => pair.Key + "=" + pair.Value));
        }

        private static string FilePath(SettingsContext context)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "HostStubs", context["GroupName"] + "." + context["SettingsKey"] + ".txt");
        }

        private static Dictionary<string, string> Read(SettingsContext context)
        {
            string path = FilePath(context);
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(path).Select(line => line.Split(new[] { '=' }, 2)).ToDictionary(parts => parts[0], parts => parts[1]);
        }
    }
}
