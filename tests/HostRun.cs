/*
 * Test harness that joins the plug-in as the host does. It redirects standard output and error
 * into in-memory buffers behind synchronized writers, because relay lines and error lines may be
 * written from other threads. Each instance also resets the shared station table, the most recent
 * issue bin and the pending transactions. Start then seeds bins and sets the crib's door timeout
 * before creating and initializing a machine. Tests are not run in parallel because they share the
 * console and these globals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CabLockHardware.Properties;
using ValviVik.ATR.BOL;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CabLockHardware.Tests
{
    /// <summary>
    /// Joins the plug-in as the host does, and reads the relay lines the board prints and the errors
    /// reported to standard error.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        #region private fields
        private readonly StringWriter _out = new StringWriter();
        private readonly StringWriter _error = new StringWriter();
        private readonly TextWriter _syncOut;
        private readonly TextWriter _syncError;
        /// <summary>
        /// The previous writers are captured at field initialization, before the constructor
        /// redirects the console.
        /// </summary>
        private readonly TextWriter _oldOut = Console.Out;
        private readonly TextWriter _oldError = Console.Error;
        private readonly List<IMachine> _machines = new List<IMachine>();
        #endregion

        public HostRun()
        {
            _syncOut = TextWriter.Synchronized(_out);
            _syncError = TextWriter.Synchronized(_error);
            Console.SetOut(_syncOut);
            Console.SetError(_syncError);
            // Clears every station row so earlier tests leave none behind. Settings are not reset,
            // which is why each test uses its own crib.
            STATION.Table.Clear();
            ATRLiteManager.Global.MostRecentIssueBin = null;
            ATRLiteManager.Global.GetPendingTransactionsInProgress().Clear();
        }

        public T Start<T>(int crib, int doorTimeout, params string[] bins) where T : IMachine, new()
        {
            foreach (string bin in bins)
            {
                // Every seeded bin starts with quantity 1.
                STATION.Table.Rows.Add(crib, bin, 1);
            }
            ((Settings)Settings.Default.GetCribSettings(crib, typeof(T))).DoorTimeout = doorTimeout;
            T machine = new T();
            machine.Crib = crib;
            machine.Initialize();
            _machines.Add(machine);
            return machine;
        }

        /// <summary>
        /// Waits up to 20 seconds for at least the expected number of relay lines, then gives them all
        /// without the port name.
        /// </summary>
        public string[] Relays(int expected)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 20 ms for up to 20 seconds. After a timeout it returns whatever lines
            // exist, and with 0 expected it returns at once.
            while (Lines(_syncOut, _out).Length < expected && watch.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(20);
            }
            // Cuts each line from "relay" onward, dropping the port name. A line without "relay"
            // makes IndexOf give -1, and Substring then throws.
            return Lines(_syncOut, _out).Select(line => line.Substring(line.IndexOf("relay"))).ToArray();
        }

        public string[] Errors
        {
            get { return Lines(_syncError, _error); }
        }

        public static int Quantity(string cribBin)
        {
            return STATION.GetReadOnlyList("CRIBBIN = {0}", null, cribBin).Single().BINQUANTITY;
        }

        private static string[] Lines(TextWriter sync, StringWriter writer)
        {
            // Reads the buffer under a lock on the synchronized wrapper that every write goes
            // through.
            lock (sync)
            {
                // An empty buffer gives an empty array.
                return writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public void Dispose()
        {
            // Machines are disposed before the console is restored, so output written while
            // disposing is still captured.
            _machines.ForEach(machine => machine.Dispose());
            Console.SetOut(_oldOut);
            Console.SetError(_oldError);
        }
    }
}
