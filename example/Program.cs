// The start: does the host program's part, so each job of the plug-in can be run from a console.
// Usage: mono Example.exe "<friendly name>" <crib> <stations file>, then one command a line.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ValviVik.ATR.BOL;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;

namespace CabLockHardware.Example
{
    static class Program
    {
        #region start
        /// <summary>
        /// Expects the plug-in's friendly machine name, the crib number and the stations file path,
        /// in that order. A missing argument or a crib that is not a number throws before any
        /// command is read. Returns 1 when no machine has that name and 0 once input ends.
        /// </summary>
        static int Main(string[] args)
        {
            // Each line with exactly three whitespace-separated words becomes a station row of
            // crib, bin and quantity, so "12 12-01 5" gives crib 12, bin "12-01" and quantity 5.
            // Lines with another word count are skipped, and a crib or quantity that is not a
            // number throws.
            foreach (string line in File.ReadAllLines(args[2]))
            {
                string[] parts = Words(line);
                if (parts.Length == 3)
                {
                    STATION.Table.Rows.Add(int.Parse(parts[0]), parts[1], int.Parse(parts[2]));
                }
            }

            // The plug-in is loaded from the executable's own directory, not from the working
            // directory.
            Assembly plugIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CabLockHardware.dll"));
            // Maps each class with a FriendlyNameAttribute by that name. Two classes with the same
            // name make ToDictionary throw.
            Dictionary<string, Type> machines = plugIn.GetTypes()
                .Where(type => type.GetCustomAttribute<FriendlyNameAttribute>() != null)
                .ToDictionary(type => type.GetCustomAttribute<FriendlyNameAttribute>().Name);
            // The match uses the dictionary's default comparer, so it is case-sensitive.
            if (!machines.ContainsKey(args[0]))
            {
                Console.WriteLine("No machine \"{0}\"; the plug-in has: {1}", args[0], string.Join(", ", machines.Keys));
                return 1;
            }

            // The machine class needs a public parameterless constructor. The using block disposes
            // the machine once standard input ends.
            using (IMachine machine = (IMachine)Activator.CreateInstance(machines[args[0]]))
            {
                // Crib is set before Initialize, the same order HostRun.Start uses in the tests.
                machine.Crib = int.Parse(args[1]);
                machine.Initialize();
                string command;
                // Reads commands until end of input, so a file of commands can be piped in.
                while ((command = Console.ReadLine()) != null)
                {
                    // Any failure in one command is printed with that command and the loop goes
                    // on. This covers a cast to an interface the machine lacks, a missing word and
                    // a number that does not parse.
                    try
                    {
                        Run(machine, plugIn, Words(command));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0}: {1}", command, e.Message);
                    }
                }
            }
            return 0;
        }

        static string[] Words(string line)
        {
            // A null separator splits on whitespace, and RemoveEmptyEntries drops runs of it. A
            // blank line therefore gives an empty array.
            return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        #region commands
        static void Run(IMachine machine, Assembly plugIn, string[] words)
        {
            // An empty word list gives null, which the first case ignores.
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "issue":
                    // The bin is recorded as the most recent issue before issuing, so a
                    // TakeAfterIssue call below can use it.
                    ATRLiteManager.Global.MostRecentIssueBin = words[1];
                    // Takes the quantity of the first station with this bin, in any crib. It is 0
                    // when no station matches.
                    int current = STATION.GetReadOnlyList("CRIBBIN = {0}", null, words[1]).Select(station => station.BINQUANTITY).FirstOrDefault();
                    Console.WriteLine("issue: {0}", ((IIssue)machine).Issue(words[1], int.Parse(words[2]), current));
                    // The take-after-issue list is printed only for a machine marked with
                    // ITakeAfterIssue and only once that delegate has been set.
                    if (machine is ITakeAfterIssue && ATRLiteManager.Global.TakeAfterIssue != null)
                    {
                        foreach (STATION station in ATRLiteManager.Global.TakeAfterIssue())
                        {
                            Console.WriteLine("take from {0}: {1}", station.CRIBBIN, station.BINQUANTITY);
                        }
                    }
                    break;
                case "return":
                    Console.WriteLine("return: {0}", ((IReturn)machine).Return(words[1], int.Parse(words[2])));
                    break;
                case "adjust":
                    Console.WriteLine("adjust: {0}", ((IAdjust)machine).Adjust(words[1], int.Parse(words[2])));
                    break;
                case "stock":
                    // Each word after "stock" is "bin=quantity", so "15-02-01=5" adds 5 to that
                    // bin. A word without "=" throws IndexOutOfRangeException, and a bin given
                    // twice makes ToDictionary throw.
                    Dictionary<string, int> stock = words.Skip(1).Select(word => word.Split('='))
                        .ToDictionary(pair => pair[0], pair => int.Parse(pair[1]));
                    // Only the bins that Stock returns are printed, so bins it left out do not
                    // appear.
                    foreach (KeyValuePair<string, int> pair in ((IStockable)machine).Stock(stock))
                    {
                        Console.WriteLine("stocked {0}: {1}", pair.Key, pair.Value);
                    }
                    break;
                case "status":
                    Console.WriteLine("status: {0}", machine.HardwareInterface.QueryStatus(words[1]));
                    break;
                case "openall":
                    // OpenAll belongs to the hardware interface, not to the machine, so that
                    // interface is the one cast.
                    Console.WriteLine("openall: {0}", ((IOpenable)machine.HardwareInterface).OpenAll());
                    break;
                case "settings":
                    // The settings are looked up again for each command rather than kept.
                    ShowSettings(CribSettings(machine, plugIn));
                    break;
                case "set":
                    SetSetting(CribSettings(machine, plugIn), words[1], words[2]);
                    break;
                default:
                    Console.WriteLine("Commands: issue, return, adjust, stock, status, openall, settings, set");
                    break;
            }
        }
        #endregion

        #region settings
        /// <summary>
        /// Finds the plug-in's settings helper as the host does and takes this crib's settings from it.
        /// </summary>
        static ApplicationSettingsBase CribSettings(IMachine machine, Assembly plugIn)
        {
            // First throws when the plug-in has no type implementing ISettingsHelper. That type
            // must have a public static Default property, read here with a null target.
            Type helperType = plugIn.GetTypes().First(type => typeof(ISettingsHelper).IsAssignableFrom(type));
            ISettingsHelper helper = (ISettingsHelper)helperType.GetProperty("Default").GetValue(null);
            // Settings are chosen by both crib and machine type.
            return helper.GetCribSettings(machine.Crib, machine.GetType());
        }

        static void ShowSettings(ApplicationSettingsBase settings)
        {
            // The settings object is itself cast to both contracts, so the plug-in's settings
            // class must implement them.
            ISettingsHelper helper = (ISettingsHelper)settings;
            IProvideSettingsChoices choices = (IProvideSettingsChoices)settings;
            // Sorted by name so the listing keeps a stable order.
            foreach (SettingsProperty property in settings.Properties.Cast<SettingsProperty>().OrderBy(property => property.Name))
            {
                string name = property.Name;
                // A null list is shown as "any", meaning the value is not restricted to choices.
                IEnumerable<SettingChoice> list = choices.GetChoices(name);
                Console.WriteLine("{0} = {1}{2}{3}{4}, category \"{5}\", choices: {6}", name, settings[name],
                    helper.IsBrowsable(name) ? "" : ", hidden",
                    helper.IsMasked(name) ? ", masked" : "",
                    choices.IsReadOnly(name) ? ", read-only" : "",
                    choices.GetCategory(name),
                    list == null ? "any" : string.Join(" ", list.Select(choice => choice.ValueDisplay)));
            }
            Console.WriteLine("crib type: {0}", choices.GetCribType());
        }

        /// <summary>
        /// Saves a setting only where the settings screen would let a user edit it.
        /// </summary>
        static void SetSetting(ApplicationSettingsBase settings, string name, string value)
        {
            // Hidden is checked before read-only, so a setting that is both is reported as hidden.
            if (!((ISettingsHelper)settings).IsBrowsable(name))
            {
                Console.WriteLine("{0} is hidden for this machine", name);
            }
            else if (((IProvideSettingsChoices)settings).IsReadOnly(name))
            {
                Console.WriteLine("{0} is read-only", name);
            }
            else
            {
                // The text is converted to the property's type with the invariant culture. A value
                // that does not convert throws, and Main prints the error.
                settings[name] = Convert.ChangeType(value, settings.Properties[name].PropertyType, CultureInfo.InvariantCulture);
                // Save hands the changed value to the settings provider so that it persists.
                settings.Save();
                Console.WriteLine("{0} = {1} saved", name, settings[name]);
            }
        }
        #endregion
    }
}
