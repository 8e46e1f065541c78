using System;
using System.Collections.Generic;
using ValviVik.ATR.MachineManagement.Hardware;
using System.Linq;
using CommonResources;
using CabLockHardware.Properties;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using ValviVik.ATR.Hardware;
using Csla.WORMapper;
using ValviVik.ATR.Data;
using ValviVik.ATR.BOL;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.MachineManagement;

namespace CabLockHardware
{
    /// <summary>
    /// MultiStore machine: the door prompt is optional and, after an issue, every bin in the same
    /// door that still holds stock is offered.
    /// </summary>
    [FriendlyName("MultiStore")]
    public class CabLockMultistore : IMachine, IIssue, IReturn, IAdjust, ICount, ITakeAfterIssue, IStockable
    {
        #region private fields
        private Properties.Settings _mySettings;
        private CabLockHardwareInterface _hardware;
        #endregion

        #region IMachine Members

        public void Initialize()
        {
            _mySettings = (Properties.Settings)Properties.Settings.Default.GetCribSettings(this.Crib, this.GetType());
            _hardware = new CabLockHardwareInterface(this.Crib, this.GetType());
            // With the popup off, Open sleeps for DoorTimeout instead, which defaults to 50
            // milliseconds for this type.
            _hardware.ShowMessageBox =_mySettings.MultiStoreIssueDoorPopup;
            _hardware.Initialize();

        }

        /// <summary>
        /// Returns a list of all the stations in a bunch for which the quantity of bins that has a non-zero
        /// quantity.  
        /// </summary>
        /// <remarks>
        /// This allows a user to take all the items out that have a non-zero quantity per bin.
        /// </remarks>
        public static IList<STATION> TakeAfterIssue()
        {
            // Falls back to the newest pending transaction when no recent issue bin is recorded;
            // if neither gives a bin with a door part, an empty list is returned.
            string mostRecentIssueBin = ATRLiteManager.Global.MostRecentIssueBin;
            //first try to get the wanted Bin from the Most Recent Issue Bin on the Global Manager
            //if this is empty, try to get it from the last pending transaction in progress
            if (String.IsNullOrEmpty(mostRecentIssueBin))
            {
                IList<AtrLiteTrans> inProgressTransactions = ATRLiteManager.Global.GetPendingTransactionsInProgress();
                if (inProgressTransactions != null && inProgressTransactions.Count > 0)
                {
                    AtrLiteTrans lastTransaction = inProgressTransactions.LastOrDefault();
                    if (lastTransaction != null)
                    {
                        mostRecentIssueBin = lastTransaction.CribBin;
                    }
                }
            }

            if (!String.IsNullOrEmpty(mostRecentIssueBin) && mostRecentIssueBin.Contains("-"))
            {
                string[] cribBin = mostRecentIssueBin.Split('-');
                //cribBin[0] is the crib
                //cribBin[1] is the bin in which we issued an item
                string stationBin = String.Format("{0}-{1}-%", cribBin[0], cribBin[1]);
                return STATION.GetReadOnlyList("CRIBBIN LIKE {0} AND BINQUANTITY > 0", "CRIBBIN", stationBin);
            }
            else
                return new List<STATION>();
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
            // Registers the lookup each time an issue happens, so the manager shows the remaining
            // bins of this door after the open.
            ATRLiteManager.Global.TakeAfterIssue = TakeAfterIssue;
            bool success = false;
            try
            {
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
            // Quantities come from the bins listed by TakeAfterIssue instead of one user-chosen
            // quantity.
            return false;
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
            // Must match the value Settings.GetCribType returns for this machine type.
            get { return 9; }
        }
        #endregion


        #region IStockable Members
        public Dictionary<string, int> Stock(Dictionary<string, int> binQuanties)
        {
            Dictionary<string, int> stockPerformed = ValviVik.ATR.Hardware.MachineManager.GlobalManager.StandardStock(binQuanties, this.Crib);

            Dictionary<string, int> stockableStockPerformed = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> pair in stockPerformed)
            {
                if ((bool)_hardware.VendSelection(pair.Key)) //(open drawer)
                    stockableStockPerformed.Add(pair.Key, pair.Value);
            }
            return stockableStockPerformed;
        }
        #endregion
    }
}
