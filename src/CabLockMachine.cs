/*
 * Opens cabinet drawers for issue, return and stock operations by handing each CribBin to a
 * CabLockHardwareInterface. Initialize must run first: it loads the crib's settings and builds the
 * hardware, which maps each bin's door number to one or more board relays. Issue, Return and Stock
 * all reach the hardware through VendSelection, which queues the drawer open on a pool thread and
 * returns at once. Adjust changes nothing and always reports success.
 */
using System;
using System.Collections.Generic;
using ValviVik.ATR.MachineManagement.Hardware;
using CabLockHardware.Properties;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.MachineManagement;

namespace CabLockHardware
{
    [FriendlyName("CabLock/MagLock")]
    public class CabLockMachine : IMachine, IIssue, IReturn, IAdjust, ICount, IStockable
    {
        #region private fields
        private Properties.Settings _mySettings;
        private CabLockHardwareInterface _hardware;
        #endregion

        #region IMachine Members

        public void Initialize()
        {
            // Crib must already be set, since both the settings and the hardware are looked up by
            // crib number.
            _mySettings = (Properties.Settings)Properties.Settings.Default.GetCribSettings(this.Crib, this.GetType());
            _hardware = new CabLockHardwareInterface(this.Crib, this.GetType());
            //the machine should not rely on the hardware to provide us with number of rows, 
            // but CribBins, from the database                       
            _hardware.SetNumberOfOpenables(0);
            // With the prompt on, each Open waits for the user's OK, and the door-timeout timer
            // closes the relays and the prompt if the user is slow.
            _hardware.ShowMessageBox = true; 
            // Builds the relay groups from the crib's bins, so a door that follows skipped numbers
            // gets several relays.
            _hardware.Initialize();

        }

        public IMachineHardwareInterface HardwareInterface
        {
            get
            {
                return _hardware;
            }
            set
            {
                _hardware = (CabLockHardwareInterface)value;
            }
        }

        public int Crib
        {
            get;
            set;
        }

        public IssueMode MachineIssueMode
        {
            get { return IssueMode.Blank; }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _hardware.Dispose();
        }

        #endregion

        #region IAdjust Members

        public bool Adjust(string cribBin, int newQuantity)
        {
            return true; // return True to specify success
        }

        #endregion

        #region IIssue Members

        public bool Issue(string cribBin, int quantity, int currentBinQty)
        {
            bool success = false;
            try
            {
                // VendSelection only queues the open, so success here means no exception while
                // queueing, not that the drawer opened; the returned bool is ignored.
                _hardware.VendSelection(cribBin);
                success = true;
            }
            catch
            {
                success = false;
            } 

            return success;
        }

        public bool UserChoosesIssueQuantity(string cribBin)
        {
            return true;
        }

        #endregion

        #region IReturn Members

        public bool Return(string bin, int returnQuantity)
        {

            bool success = false;
            try
            {
                _hardware.VendSelection(bin);
                success = true;
            }
            catch
            {
                success = false;
            }
            return success;
        }

        #endregion


        #region ICount Members

        public int CribType
        {
            // Matches the 15 that Settings.GetCribType returns for this machine type.
            get { return 15; }
        }
        #endregion


        #region IStockable Members
        public Dictionary<string, int> Stock(Dictionary<string, int> binQuanties)
        {
            Dictionary<string, int> stockPerformed = ValviVik.ATR.Hardware.MachineManager.GlobalManager.StandardStock(binQuanties, this.Crib);

            Dictionary<string, int> stockableStockPerformed = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> pair in stockPerformed)
            {
                // True only when the open was queued; bins whose open could not be queued are left
                // out of the result.
                if ((bool)_hardware.VendSelection(pair.Key)) //(open drawer)
                    stockableStockPerformed.Add(pair.Key, pair.Value);
            }
            return stockableStockPerformed;
        }
        #endregion
    }
}
