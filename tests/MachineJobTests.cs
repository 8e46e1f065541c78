/*
 * Tests each machine job of the two plug-in machine types through HostRun. Each test checks the
 * relay lines the board stub prints, the errors written to standard error and the station
 * quantities. Cribs 11 to 20 belong to the job tests and cribs 101 to 104 to the settings test, so
 * settings cached or saved per crib do not leak between tests.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CabLockHardware.Properties;
using ValviVik.ATR.BOL;
using ValviVik.ATR.Data;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using Xunit;

namespace CabLockHardware.Tests
{
    /// <summary>
    /// One test a job, each on a crib of its own because settings are cached per crib.
    /// </summary>
    public class MachineJobTests
    {
        #region start and doors
        [Fact]
        public void StartGivesSkippedDoorsRelayGroups()
        {
            using (HostRun run = new HostRun())
            {
                // The crib has bins on doors 01, 04 and 05 but none on doors 02 or 03.
                IOpenable doors = (IOpenable)run.Start<CabLockMultistore>(11, 10, "11-01-01", "11-04-01", "11-05-01").HardwareInterface;

                Assert.True(doors.Open("11-04-01"));
                Assert.True(doors.Open("11-05-01"));
                // Door 04 is expected to open and close relays 1, 2 and 3 as one group, and door
                // 05 relay 4 alone, giving 8 lines.
                Assert.Equal(new[] { "relay 1 open", "relay 2 open", "relay 3 open", "relay 1 close", "relay 2 close", "relay 3 close", "relay 4 open", "relay 4 close" }, run.Relays(8));
            }
        }

        [Fact]
        public void CabLockIssuePromptIsClosedByTheRelockTimer()
        {
            using (HostRun run = new HostRun())
            {
                // This makes WinForms throw on a control touched from a thread other than its own,
                // so the prompt closed by the timer must not do that.
                Control.CheckForIllegalCrossThreadCalls = true;
                // The 1500 ms door timeout is what closes the issue prompt.
                CabLockMachine machine = run.Start<CabLockMachine>(12, 1500, "12-01");

                Assert.True(machine.Issue("12-01", 1, 1));
                // Three lines are expected: relay 0 opens once and closes twice.
                Assert.Equal(new[] { "relay 0 open", "relay 0 close", "relay 0 close" }, run.Relays(3));
            }
        }

        [Fact]
        public void MultiStoreIssueThenTakeAfterIssueListsStockedBinsOfTheDoor()
        {
            using (HostRun run = new HostRun())
            {
                // A bin with quantity 0 is added before Start, which gives its other bins quantity
                // 1.
                STATION.Table.Rows.Add(13, "13-01-02", 0);
                CabLockMultistore machine = run.Start<CabLockMultistore>(13, 10, "13-01-03", "13-01-01", "13-02-01");
                ATRLiteManager.Global.MostRecentIssueBin = "13-01-03";

                Assert.True(machine.Issue("13-01-03", 1, 1));
                Assert.Equal(new[] { "relay 0 open", "relay 0 close" }, run.Relays(2));
                Func<IList<STATION>> takeAfterIssue = ATRLiteManager.Global.TakeAfterIssue;
                // Expects the stocked bins of the issued bin's door 01, in order: 13-01-02 is left
                // out with quantity 0, and 13-02-01 is left out as it is on another door.
                Assert.Equal(new[] { "13-01-01", "13-01-03" }, takeAfterIssue().Select(station => station.CRIBBIN));

                // With no recent issue bin, the result is expected to follow the pending
                // transactions, and only 13-02-01 is expected.
                ATRLiteManager.Global.MostRecentIssueBin = null;
                IList<AtrLiteTrans> pending = ATRLiteManager.Global.GetPendingTransactionsInProgress();
                pending.Add(new AtrLiteTrans() { CribBin = "13-01-01" });
                pending.Add(new AtrLiteTrans() { CribBin = "13-02-01" });
                Assert.Equal(new[] { "13-02-01" }, takeAfterIssue().Select(station => station.CRIBBIN));

                pending.Clear();
                // With no recent bin and no pending transactions, the list is empty.
                Assert.Empty(takeAfterIssue());
                ATRLiteManager.Global.MostRecentIssueBin = "0105";
                // A recent issue bin that is not in the crib-door format also gives an empty list
                // rather than an exception.
                Assert.Empty(takeAfterIssue());
            }
        }

        [Fact]
        public void ReturnOpensAndRelocksTheDoor()
        {
            using (HostRun run = new HostRun())
            {
                CabLockMultistore machine = run.Start<CabLockMultistore>(14, 10, "14-01-01", "14-02-01");
                Assert.True(machine.Return("14-17-01", 1)); // the board has no relay 16
                // The error arrives asynchronously, so this waits up to 20 seconds for it. The
                // first error line must carry the "Open Drawer" caption.
                Assert.True(SpinWait.SpinUntil(() => run.Errors.Length > 0, 20000));
                Assert.StartsWith("Open Drawer", run.Errors[0]);

                Assert.True(machine.Return("14-02-01", 1));
                Assert.Equal(new[] { "relay 1 open", "relay 1 close" }, run.Relays(2));
            }
        }

        [Fact]
        public void StockAddsAndOpensOnlyBinsOfTheCrib()
        {
            using (HostRun run = new HostRun())
            {
                CabLockMultistore machine = run.Start<CabLockMultistore>(15, 10, "15-01-01", "15-02-01");
                // A station of another crib, 99, which Stock must leave alone.
                STATION.Table.Rows.Add(99, "99-01-01", 1);

                Dictionary<string, int> stocked = machine.Stock(new Dictionary<string, int>() { { "15-02-01", 5 }, { "99-01-01", 3 } });

                // Only the crib's own bin comes back, and 99-01-01 is dropped.
                Assert.Equal(new Dictionary<string, int>() { { "15-02-01", 5 } }, stocked);
                Assert.Equal(new[] { "relay 1 open", "relay 1 close" }, run.Relays(2));
                // The seeded quantity of 1 plus 5 gives 6, while the other crib's bin stays at 1.
                Assert.Equal(6, HostRun.Quantity("15-02-01"));
                Assert.Equal(1, HostRun.Quantity("99-01-01"));
            }
        }

        [Fact]
        public void AdjustSendsNoRelayCommand()
        {
            using (HostRun run = new HostRun())
            {
                CabLockMultistore machine = run.Start<CabLockMultistore>(16, 10, "16-01-01");

                Assert.True(machine.Adjust("16-01-01", 3));
                // Waits 200 ms so that a late relay line would show. Relays(0) itself returns
                // immediately.
                Thread.Sleep(200);
                Assert.Empty(run.Relays(0));
            }
        }

        [Fact]
        public async Task OpenAllOpensEveryRelayOnMultiStoreAndNoneOnCabLock()
        {
            using (HostRun run = new HostRun())
            {
                IOpenable cabLock = (IOpenable)run.Start<CabLockMachine>(17, 10, "17-01").HardwareInterface;
                // On this machine OpenAll reports success but prints no relay line.
                Assert.True(cabLock.OpenAll());
                Assert.Empty(run.Relays(0));

                IOpenable multiStore = (IOpenable)run.Start<CabLockMultistore>(18, 10, "18-01-01").HardwareInterface;
                // The message box is requested, yet OpenAll must still finish without a prompt.
                multiStore.ShowMessageBox = true;
                Task<bool> openAll = Task.Run(() => multiStore.OpenAll());
                Assert.Same(openAll, await Task.WhenAny(openAll, Task.Delay(30000))); // a prompt would block it
                Assert.True(await openAll);
                // OpenAll is expected to leave the ShowMessageBox setting as it found it.
                Assert.True(multiStore.ShowMessageBox);
                // All 16 relays, 0 to 15, are expected to open then close in turn, giving 32
                // lines.
                Assert.Equal(Enumerable.Range(0, 16).SelectMany(relay => new[] { "relay " + relay + " open", "relay " + relay + " close" }), run.Relays(32));
            }
        }

        [Fact]
        public void StatusIsAlwaysReady()
        {
            using (HostRun run = new HostRun())
            {
                CabLockMachine machine = run.Start<CabLockMachine>(19, 10, "19-01");

                Assert.Equal(HardwareStatus.STATION_READY, machine.HardwareInterface.QueryStatus("19-01"));
            }
        }

        [Fact]
        public void InvalidBinsAreReportedAndOpenNoRelay()
        {
            using (HostRun run = new HostRun())
            {
                // The bins "20-XX" and "0105" are not in the crib-door format.
                IOpenable doors = (IOpenable)run.Start<CabLockMultistore>(20, 10, "20-XX", "0105", "20-02-01").HardwareInterface;

                Assert.False(doors.Open("20-XX"));
                Assert.False(doors.Open("0105"));
                Assert.Empty(run.Relays(0));
                // Each invalid bin is expected to produce its error line twice.
                Assert.Equal(2, run.Errors.Count(line => line.Contains("Bin 20-XX has an invalid format")));
                Assert.Equal(2, run.Errors.Count(line => line.Contains("Bin 0105 has an invalid format")));

                Assert.True(doors.Open("20-02-01"));
                // Door 02 is expected to open relays 0 and 1 together, then close both.
                Assert.Equal(new[] { "relay 0 open", "relay 1 open", "relay 0 close", "relay 1 close" }, run.Relays(4));
            }
        }
        #endregion

        #region settings
        [Fact]
        public void SettingsArePerCribAndDependOnTheMachineType()
        {
            // This test uses no HostRun and works on the settings directly.
            Settings multiStore = (Settings)Settings.Default.GetCribSettings(101, typeof(CabLockMultistore));
            Settings cabLock = (Settings)Settings.Default.GetCribSettings(102, typeof(CabLockMachine));
            // The same crib and type give back the same cached instance.
            Assert.Same(multiStore, Settings.Default.GetCribSettings(101, typeof(CabLockMultistore)));
            Assert.NotSame(multiStore, cabLock);
            // The DoorTimeout default depends on the machine type: 50 for the multi-store machine
            // and 10000 for the CabLock machine.
            Assert.Equal(50, Convert.ToInt32(multiStore.Properties["DoorTimeout"].DefaultValue));
            Assert.Equal(10000, Convert.ToInt32(cabLock.Properties["DoorTimeout"].DefaultValue));

            Assert.True(multiStore.IsBrowsable("MultiStoreIssueDoorPopup"));
            Assert.False(cabLock.IsBrowsable("MultiStoreIssueDoorPopup"));
            Assert.True(cabLock.IsBrowsable("DoorTimeout"));
            Assert.True(cabLock.IsReadOnly("COMPort") && cabLock.IsReadOnly("BaudRate"));
            Assert.False(cabLock.IsReadOnly("DoorTimeout"));

            // BaudRate offers a fixed list of three values, while COMPort offers the serial ports
            // present on this machine.
            Assert.Equal(new object[] { 9600, 38400, 115200 }, cabLock.GetChoices("BaudRate").Select(choice => choice.Value));
            Assert.Equal(SerialPort.GetPortNames(), cabLock.GetChoices("COMPort").Select(choice => choice.Value));
            // A null choice list means DoorTimeout takes any value.
            Assert.Null(cabLock.GetChoices("DoorTimeout"));
            Assert.Equal(new CabLockMultistore().CribType, multiStore.GetCribType());
            Assert.Equal(new CabLockMachine().CribType, cabLock.GetCribType());

            // Crib 104's value is read before crib 103 is saved, to prove the save does not touch
            // it.
            int otherCrib = new Settings(104).DoorTimeout;
            Settings saved = new Settings(103);
            int original = saved.DoorTimeout;
            // The changed value is saved under crib 103's settings key and then read back through
            // a new instance.
            saved.DoorTimeout = original + 1;
            saved.Save();
            try
            {
                Assert.Equal(original + 1, new Settings(103).DoorTimeout);
                Assert.Equal(otherCrib, new Settings(104).DoorTimeout);
            }
            finally
            {
                // Restores and saves the original value so that later runs start from the same
                // stored settings.
                saved.DoorTimeout = original;
                saved.Save();
            }
        }
        #endregion
    }
}
