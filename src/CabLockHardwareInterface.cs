using System;
using System.Collections.Generic;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.Controls;
using System.Windows.Forms;
using System.Threading;
using ValviVik.ATR.Hardware;
using CommonResources;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using CABoardInterface;


namespace CabLockHardware
{
    /// <summary>
    /// Drives one crib's relay board: each bin's door number maps to one relay, or to a group of
    /// relays when door numbers were skipped in the crib's bins.
    /// </summary>
    class CabLockHardwareInterface : IVendSelection, IOpenable, IMachineHardwareInterface, IShowCheckoutItems
    {
        public bool ShowMessageBox { get; set; }
        private int _myCrib;
        public event HardwareEventHandler ReportStatus;
        CABoard16 _board;
        CabLockHardware.Properties.Settings _mySettings;
        /// <summary>
        /// Keyed by the zero-based door number whose opening needs several relays; the array always
        /// ends with that key and starts just after the previous configured door.
        /// </summary>
        private Dictionary<int, int[]> _groups;
        private int _numberOfOpenables = 16;

        public CabLockHardwareInterface(int crib, Type machineType)
        {
            _mySettings = (Properties.Settings)CabLockHardware.Properties.Settings.Default.GetCribSettings(crib, machineType);
            _board = new CABoard16(_mySettings.COMPort, _mySettings.BaudRate);
            _myCrib = crib;
        }

        public void Initialize()
        {
            //Generates a list of CABoard relay numbers(6,16) used to open a drawer configured in the crib.
            List<int> doorNumbersList = new List<int>();
            //gether all cribbins from the crib from STATIONS table
            foreach(string cribbin in MachineManager.GlobalManager.CribBinProvider(_myCrib))
            {
                // Bins whose number did not parse come back as -1 and are left out of the relay
                // map.
                int doorNumber = (int)this.GetHardwareAddressFromCribBin(cribbin);
                //if this hardware number was not already included in the list
                if(doorNumber != -1 && !doorNumbersList.Contains(doorNumber))
                    //add it
                    doorNumbersList.Add(doorNumber);
            }
            //sort the list
            doorNumbersList.Sort();
       
            //Since we can have less scanned doors then we can have opening actuators, we need to convert
            //our door numbers to a board expected relay numbers by offsetting.
            //How to convert?
            //eg. We scanned doors 1 and 3. The list now looks like this {0, 2}.
            //Door 3 follows a skipped digit, so it gets the relays {1, 2}.
            //We need to keep track of this offset, when eg. list looks like this {0, 3},
            //we know that we skipped two digits - 1 and 2, so door 4 gets the relays {1, 2, 3}
            _groups = new Dictionary<int, int[]>();
            // Running total of skipped door numbers, so a gap is only counted once and later doors
            // without a new gap get no group.
            int offset = 0; //a number of digits that we skipped
            // Worked example: sorted doors {0, 3, 4} give diffs 0, 2, 0, so only door 3 gets the
            // group {1, 2, 3}; doors 0 and 4 open with their own relay.
            for(int i = 0; i < doorNumbersList.Count; i++)
            {
                // The list is sorted and has no duplicates, so each value is larger than the one
                // before and diff is never negative.
                int hardwareDoorNumber = doorNumbersList[i];
                //calculating a difference between the scanned list value and the index of that value
                //this would be the number of digits we skipped
                int diff = hardwareDoorNumber - i - offset;
                //if we skipped digits
                if(diff != 0)
                {
                    //up the offset
                    offset = offset + diff;
                    //get previos door number if it exists
                    int prevHardwareDoorNumber = (i > 0) ? doorNumbersList[i - 1] : -1;
                    //create a new integer list
                    var newDoorNumbers = new List<int>();
                    //going from the (prevHardwareDoorNumber + 1), the digit we skipped
                    //to the hardwareDoorNumber, the digit we arrived at, adding
                    //all the digits in between to our new list, 
                    for(int j = prevHardwareDoorNumber + 1; j <= hardwareDoorNumber; j++)
                        newDoorNumbers.Add(j);
                    //creating a key-value pair dictionary, hardwareDoorNumber is the key 
                    //and we add an array, where the last digit is the same as the key
                    _groups[hardwareDoorNumber] = newDoorNumbers.ToArray();
                }
            }
        }

        #region IMachineHardware Members

        /// <summary>
        /// No status is read from the board, so every bin always reports ready.
        /// </summary>
        public HardwareStatus QueryStatus(string cribBin)
        {
            return HardwareStatus.STATION_READY;
        }

        #endregion
        public void Dispose()
        {
            _board.Dispose();
        }
        
        #region IVendSelection Members
        /// <summary>
        /// Returns at once with whether the open was queued, not whether the door opened; the real
        /// result of Open is discarded on the worker thread.
        /// </summary>
        public object VendSelection(object hardwareAddress)
        {
            return this.OpenAsync((string)hardwareAddress);
        }

        /// <summary>
        /// Expects "crib-door" text; the door part is one-based in the bin and becomes a zero-based
        /// relay number, e.g. "01-05" gives 4, and any bad number gives -1.
        /// </summary>
        public object GetHardwareAddressFromCribBin(string cribBin)
        {            
            string[] posString = cribBin.Split('-');          
            int door = -1;
            //and off by one because the relay numbers are zero based.
            if(posString.Length > 1 && Int32.TryParse(posString[1], out door))
            {
                // Relay numbers are zero based while bin door numbers start at 1.
                --door;
            }
            else
            {
                door = -1;
                MachineManager.GlobalManager.OnMachineError(
                    string.Format(ATRMessage.Invalid_CribBin_Format_0, cribBin),
                    string.Format(ATRMessage.Bin_0_has_an_invalid_format_The_expected_CribBin_format_for_this_machine_is_CRIBDOORNUMBERXX, cribBin),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    new Exception("Invalid Bin Format"));
            }
            return door;
        }
        #endregion

        #region IOpenable memebers

        /// <summary>
        /// Blocks the calling thread for the whole unlock time, either the sleep or the user
        /// prompt, so it is normally reached through OpenAsync.
        /// </summary>
        public bool Open(string bin)
        {           
            int hardwareAddress = (int)this.GetHardwareAddressFromCribBin(bin);
            
            // if the hardware address was not retrieved from the CribBin for any reason, don't let the user know.
            if(hardwareAddress == -1)
                return false;

            // Milliseconds the relays stay closed; with the prompt shown this is the most the door
            // can stay unlocked before the timer relocks it.
            int timeoutMilliseconds = _mySettings.DoorTimeout;

            //here we need to notify the user that we are about to close all the relays that
            //were open. If there is no user interaction needed, the doors will automatically browse closed.
            //If popup was issued, then we have to close it in the thread
            var timer = new System.Threading.Timer(new TimerCallback(ThreadingTimerCallback), hardwareAddress, Timeout.Infinite, Timeout.Infinite);
            try
            {
                // Some locks need multiple relays to be closed to actuate the lock.
                // must open each of them before opening door.
                if (_groups.ContainsKey(hardwareAddress))
                {
                    foreach (int number in _groups[hardwareAddress])
                    {
                        _board.OpenRelay(number);                        
                        // Spacing between relay commands; the board can reject commands sent back
                        // to back.
                        System.Threading.Thread.Sleep(50);
                    }
                }
                else
                {
                   _board.OpenRelay(hardwareAddress);
                }


                if (ShowMessageBox)
                {
                    // Arms the one-shot relock just before the blocking prompt, so the timeout
                    // counts from when the prompt appears.
                    timer.Change(timeoutMilliseconds, Timeout.Infinite);
                    UIController.Global.UserInteractionRequest(
                        string.Format(ATRMessage.Open_drawer_0_on_Crib_1_Do_not_press_OK_until_you_have_opened_the_drawer, hardwareAddress + 1, _myCrib),
                    ATRMessage.Open_Drawer,
                    MessageBoxButtons.OK,
                    false);
                }
                else
                {
                    System.Threading.Thread.Sleep(timeoutMilliseconds);
                }

                if (hardwareAddress != -1)
                {
                    // Stops the timer before relocking here; if it already fired, the relays get a
                    // second close command.
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    // Some locks need multiple relays to be closed to actuate the lock.
                    // all open relays must be closed manually
                    if (_groups.ContainsKey(hardwareAddress))
                    {
                        foreach(int number in _groups[hardwareAddress])
                        {
                            _board.CloseRelay(number);
                            //so, it looks like the no matter how fast this program is, sometimes the BoardController
                            //sees it as too quick, reponding with code 17 and no other information about what is wrong
                            //so I put a quick sleep in there to give it some breathing room.
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        _board.CloseRelay(hardwareAddress);
                    }

                    // Only changes the local copy; the timer was handed the address when it was
                    // created.
                    hardwareAddress = -1;
                }
            }
            finally
            {
                // Disposing the timer in finally keeps a stopped or armed timer from firing after
                // Open returns, even when a board call throws.
                timer.Dispose();
            }            
            return true;
        }

        //this method gets called when timer reaches zero, if the popup was issued
        //we are closing it and start the process of completing the transaction
        private void ThreadingTimerCallback(Object state)
        {
            try
            {
                int address = (int)state;
                if (_groups.ContainsKey(address))
                {
                    // Unlike Open, no pause is put between these close commands.
                    foreach (int number in _groups[address])
                    {
                        _board.CloseRelay(number);
                    }
                }
                else
                {
                    _board.CloseRelay(address);
                }
                address = -1;
                CloseMessageBox();
            }
            catch (Exception ex)
            {
                MachineManager.GlobalManager.OnMachineError(ATRMessage.Open_Drawer, ex.Message, MessageBoxButtons.OK, ex);
            }
        }
        //called from non-UI tread, has the prompt's own thread close the active popup if it is the open drawer prompt
        private static void CloseMessageBox()
        {
            // Only the active form is checked, and only by its title, so the prompt is left open
            // if another window has focus.
            Form form = Form.ActiveForm;
            if (form != null && form.Text.Equals("Open Drawer"))
                form.BeginInvoke(new MethodInvoker(form.Close));
        }

        /// <summary>
        /// Opens each door in turn without prompts, each for the full timeout; the prompt setting
        /// is put back afterwards, but not if an Open throws.
        /// </summary>
        public bool OpenAll()
        {
            bool showMessage = ShowMessageBox;
            ShowMessageBox = false;
            for (int i = 0; i < this.NumberOfOpenables; i++)
            {
                // Bins built as "00-01", "00-02", and so on, which map to relays 0, 1, and so on.
                string bin = string.Format("00-{0:00}", i + 1);
                Open(bin);
                System.Threading.Thread.Sleep(100);
            } //end for
            ShowMessageBox = showMessage;
            return true;
        }


        public void SetNumberOfOpenables(int n)
        {
            _numberOfOpenables = n;
        }

        public int NumberOfOpenables
        {
            get { return _numberOfOpenables; }
        }

        #endregion

        /// <summary>
        /// Allows an Open call to be non-blocking.
        /// </summary>
        private bool OpenAsync(string cribBin)
        {
            // Returns false only when the work item could not be queued; errors inside Open happen
            // on the pool thread and are reported to the machine manager, not to the caller.
            return ThreadPool.QueueUserWorkItem(
                                    state =>
                                    {
                                        string passedState = (string)state;
                                        try
                                        {
                                            Open(passedState); //call Open method
                                        }
                                        catch (Exception ex)
                                        {
                                            MachineManager.GlobalManager.OnMachineError(ATRMessage.Open_Drawer, ex.Message, MessageBoxButtons.OK, ex);
                                        }
                                    }, cribBin);
        }
    }
}
