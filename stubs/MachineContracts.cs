// Stand-in for the host program's machine and hardware contracts: the interfaces the host calls a
// machine plug-in through, and the attribute it finds machine classes by.
using System;
using System.Collections.Generic;

namespace ValviVik.ATR.MachineManagement.MachineSpecificBL
{
    public enum IssueMode
    {
        Blank
    }

    public interface IMachine : IDisposable
    {
        void Initialize();
        ValviVik.ATR.MachineManagement.Hardware.IMachineHardwareInterface HardwareInterface { get; set; }
        int Crib { get; set; }
        IssueMode MachineIssueMode { get; }
    }

    public interface IIssue
    {
        bool Issue(string cribBin, int quantity, int currentBinQty);
        bool UserChoosesIssueQuantity(string cribBin);
    }

    public interface IReturn
    {
        bool Return(string bin, int returnQuantity);
    }

    public interface IAdjust
    {
        bool Adjust(string cribBin, int newQuantity);
    }

    public interface ICount
    {
        int CribType { get; }
    }

    public interface IStockable
    {
        Dictionary<string, int> Stock(Dictionary<string, int> binQuanties);
    }
}

namespace ValviVik.ATR.Hardware.MachineSpecificBL
{
    /// <summary>
    /// Marks a machine whose static TakeAfterIssue lists the stations to take from after an issue.
    /// </summary>
    public interface ITakeAfterIssue
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace ValviVik.ATR.MachineManagement.Hardware
{
    public delegate void HardwareEventHandler(object sender, EventArgs e);

    public enum HardwareStatus
    {
        STATION_READY
    }

    public interface IMachineHardwareInterface : IDisposable
    {
        HardwareStatus QueryStatus(string cribBin);
        event HardwareEventHandler ReportStatus;
    }

    public interface IVendSelection
    {
        object VendSelection(object hardwareAddress);
        object GetHardwareAddressFromCribBin(string cribBin);
    }

    public interface IOpenable
    {
        bool ShowMessageBox { get; set; }
        bool Open(string bin);
        bool OpenAll();
        void SetNumberOfOpenables(int n);
        int NumberOfOpenables { get; }
    }

    public interface IShowCheckoutItems
    {
    }
}
