// Stand-in for the host program's settings contract: what its settings screen asks a plug-in's
// settings class, and the list of this machine's serial ports it offers as choices.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using ValviVik.ATR.Hardware;

namespace ValviVik.ATR.Hardware
{
    public interface ISettingsHelper
    {
        ApplicationSettingsBase GetDefaultSettings(Type machineType);
        ApplicationSettingsBase GetCribSettings(int crib, Type machineType);
        bool IsBrowsable(string propertyName);
        bool IsMasked(string propertyName);
    }

    public interface IProvideSettingsChoices
    {
        IEnumerable<string> GetAllCategories();
        string GetCategory(string propertyName);
        bool IsVisibleCentrally(string propertyName);
        IEnumerable<SettingChoice> GetChoices(string propertyName);
        bool IsReadOnly(string propertyName);
        int? GetCribType();
    }

    public class SettingChoice
    {
        public object Value { get; set; }
        public string ValueDisplay { get; set; }
    }
}

namespace ValviVik.ATR.MachineManagement
{
    public static class Utilities
    {
        public static IEnumerable<SettingChoice> GetAvailableComPorts()
        {
            return SerialPort.GetPortNames()
                .Select(port => new SettingChoice() { Value = port, ValueDisplay = port })
                .ToList();
        }
    }
}
