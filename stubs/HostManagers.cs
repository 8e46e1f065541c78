// Stand-in for the host program's managers: bins and stock of a crib, error reporting, the
// transactions in progress and the user prompts, each a single global instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ValviVik.ATR.BOL;
using ValviVik.ATR.Data;

namespace ValviVik.ATR.Hardware
{
    public class MachineManager
    {
        private static readonly MachineManager _globalManager = new MachineManager();

        public static MachineManager GlobalManager
        {
            get { return _globalManager; }
        }

        public IEnumerable<string> CribBinProvider(int crib)
        {
            return STATION.GetReadOnlyList("CRIB = {0}", "CRIBBIN", crib).Select(station => station.CRIBBIN).ToList();
        }

        /// <summary>
        /// Adds each quantity to its bin in the crib; bins not in the crib are left out of the result.
        /// </summary>
        public Dictionary<string, int> StandardStock(Dictionary<string, int> binQuantities, int crib)
        {
            Dictionary<string, int> stocked = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> pair in binQuantities)
            {
                foreach (STATION station in STATION.GetReadOnlyList("CRIB = {0} AND CRIBBIN = {1}", null, crib, pair.Key))
                {
                    station.BINQUANTITY += pair.Value;
                    stocked[pair.Key] = pair.Value;
                }
            }
            return stocked;
        }

        /// <summary>
        /// Writes the error to standard error, where the host would show its error dialog.
        /// </summary>
        public void OnMachineError(string caption, string message, MessageBoxButtons buttons, Exception exception)
        {
            Console.Error.WriteLine("{0}: {1}", caption, message);
        }
    }
}

namespace ValviVik.ATR.MachineManagement
{
    public class ATRLiteManager
    {
        #region private fields
        private static readonly ATRLiteManager _global = new ATRLiteManager();
        private readonly List<AtrLiteTrans> _pendingTransactions = new List<AtrLiteTrans>();
        #endregion

        public static ATRLiteManager Global
        {
            get { return _global; }
        }

        public string MostRecentIssueBin { get; set; }

        public Func<IList<STATION>> TakeAfterIssue { get; set; }

        public IList<AtrLiteTrans> GetPendingTransactionsInProgress()
        {
            return _pendingTransactions;
        }
    }
}

namespace ValviVik.ATR.Controls
{
    public class UIController
    {
        private static readonly UIController _global = new UIController();

        public static UIController Global
        {
            get { return _global; }
        }

        public DialogResult UserInteractionRequest(string message, string caption, MessageBoxButtons buttons, bool unused)
        {
            return MessageBox.Show(message, caption, buttons);
        }
    }
}
