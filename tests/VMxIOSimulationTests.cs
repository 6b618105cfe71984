/*
 * Exercises the viewlet's rows, element manager and OA station against the in-memory host of
 * VMxHostStandIn, each test with a fresh host and so an empty PLC image and no job lists. A row is
 * built as AddRow builds it, its address is typed, and Until waits for the row to take the address
 * up before anything is asserted. Input values reach the PLC image only through a write plus an
 * inserted job followed by RunCycle, while outputs the PLC sets reach a row only when it reads
 * them back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet;
using VMxHostStandIn;
using Xunit;

namespace VMxIOSimulationViewlet.Tests
{
    /// <summary>
    /// Rows, element managers and the OA station as the view model joins them, on the host stand-in.
    /// </summary>
    public class VMxIOSimulationTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own host, PLC image
        /// and job lists; the null project path is never read because no test touches the project
        /// service.
        /// </summary>
        private readonly VMxHostServiceProvider _host = new VMxHostServiceProvider(null);
        /// <summary>
        /// Symbol names in the order rows hand them to UpdateOutputRegistration; a concurrent queue
        /// since the test thread reads it while rows may still be taking up their addresses.
        /// </summary>
        private readonly ConcurrentQueue<string> _registeredOutputs = new ConcurrentQueue<string>();

        [Fact]
        public void TypedAddress_GivesDirectionAndHostIdentity_OrTooltipError()
        {
            IVMxIOOAStation station = InitializedStation();
            VMxIOSimulationElement output = AddRow(station, "%Q16.4");
            VMxIOSimulationElement input = AddRow(station, "%E0.1");
            VMxIOSimulationElement invalid = AddRow(station, "%Q16.8");
            // The three rows settle independently: the output once registered, the input once it
            // has an ID, the invalid one once it shows its error.
            Until(() => _registeredOutputs.Count == 1 && input.ID != 0 && invalid.HasErrors);

            Assert.Equal(VMxIODirection.Output, output.Direction);
            Assert.False(output.HasErrors);
            // On this host Q16.4 gets 1 + 262144 (the output area) + 16 × 8 + 4 = 262277, and the
            // row's symbol carries the PLC. prefix the typed address lacked.
            Assert.Equal(_host.DataDictionaryAccessService.GetSymbolID("PLC.%Q16.4").Value, output.ID);
            Assert.Equal("PLC.%Q16.4", output.SymbolName);
            Assert.Equal(new[] { "PLC.%Q16.4" }, _registeredOutputs);
            Assert.Equal(VMxIODirection.Input, input.Direction);
            // E0.1 is the same bit as I0.1 on this host, so the input row ends with ID 1 + 0 × 8 +
            // 1 = 2.
            Assert.Equal(_host.DataDictionaryAccessService.GetSymbolID("PLC.%I0.1").Value, input.ID);
            // With bit 8 the address is rejected: the tooltip text is the one error on
            // DisplaySymbol, and the row keeps direction Unknown and ID 0.
            Assert.Equal(new[] { VMxIOSimulationDefinition.VMxIOSimulationToolTipText }, invalid.GetErrors("DisplaySymbol").Cast<string>());
            Assert.Equal(VMxIODirection.Unknown, invalid.Direction);
            Assert.Equal(0u, invalid.ID);

            // The errors change on the context the address was typed on, where the UI reads them.
            var uiContext = new PostingContext();
            SynchronizationContext errorsContext = null;
            invalid.ErrorsChanged += (sender, e) => errorsContext = SynchronizationContext.Current;
            SynchronizationContext testContext = SynchronizationContext.Current;
            // The test's own context is restored right after the set, so later code on the test
            // thread runs without uiContext; the wait then checks that ErrorsChanged ran with
            // uiContext current.
            SynchronizationContext.SetSynchronizationContext(uiContext);
            invalid.DisplaySymbol = "%Q16.9";
            SynchronizationContext.SetSynchronizationContext(testContext);
            Until(() => errorsContext == uiContext);

            // An empty address is not an error: the row goes back to Unknown and ID 0 without a
            // tooltip.
            input.DisplaySymbol = string.Empty;
            Until(() => input.Direction == VMxIODirection.Unknown);
            Assert.False(input.HasErrors);
            Assert.Equal(0u, input.ID);
        }

        [Fact]
        public void Identity_StaysZero_ForSymbolUnknownToHost_OrRowWithoutStation()
        {
            // M is not one of the host's areas I, E, Q and A, so the identity read fails.
            Assert.False(InitializedStation().ReadIdentity("PLC.%M0.1").Succeeded);

            VMxIOSimulationElement row = new VMxIOSimulationElement();
            bool settled = false;
            // Without a station the ID never changes, so the test waits on the CurrentValue
            // notification as the sign that the row finished taking up the address.
            row.PropertyChanged += (sender, e) => settled |= e.PropertyName == nameof(row.CurrentValue);
            row.DisplaySymbol = "%I0.1";
            Until(() => settled);

            Assert.Equal(VMxIODirection.Input, row.Direction);
            Assert.Equal(0u, row.ID);
            // Without a station the row has nothing to write through and reports failure.
            Assert.False(row.SetCurrentValueToOA());

            // An output whose identity can't be read is not registered for monitoring.
            var withoutHost = new VMxIOOAStation(new StationData(null, VMxIOSimulationDefinition.VMxIOSimulationJobListByteSize));
            VMxIOSimulationElement output = AddRow(withoutHost, "%Q16.4");
            // 0 means the row has not decided yet; -1 is what an output ends with when its
            // identity can't be read, and then no registration happens.
            Until(() => output.DictionaryID != 0);
            Assert.Equal(-1, output.DictionaryID);
            Assert.Empty(_registeredOutputs);
        }

        [Fact]
        public void InputSet_ReachesPlcImage_AfterHostCycle()
        {
            IVMxIOOAStation station = InitializedStation();
            VMxIOSimulationElement input = AddRow(station, "%I0.1");
            Until(() => input.ID != 0);
            var manager = new VMxIOSimulationElementManager(station, new List<IVMxIOSimulationElement> { input });

            input.CurrentValue = true;
            Assert.True(manager.InsertValueToCommit(input.ID));
            // A job the host refuses fails the commit, which keeps the value for the next one.
            Assert.True(station.Finalize());
            Assert.False(manager.WriteElementValues());
            Assert.True(station.Initialize());
            Assert.True(manager.WriteElementValues());
            Assert.True(manager.WriteJobList());
            // The written value and the job alone leave the bit unchanged until the host's cycle
            // takes the value into the image; E0.1 reads the same bit as I0.1.
            Assert.False(PlcBit(station, "PLC.%E0.1"));

            _host.RunCycle();
            Assert.True(PlcBit(station, "PLC.%E0.1"));
        }

        [Fact]
        public void WriteJobList_InsertsEachInputIdOnce_AndCommitRefusesIdZero()
        {
            // Room for two IDs: a third one, an output's or a repeated input's, overflows the list.
            IVMxIOOAStation station = InitializedStation(2 * 4);
            var rows = new List<IVMxIOSimulationElement>
            {
                AddRow(station, "%I0.1"), AddRow(station, "%E0.1"), AddRow(station, "%I0.2"), AddRow(station, "%Q0.1"), AddRow(station, string.Empty),
            };
            // I0.1 and E0.1 both resolve to ID 2 and I0.2 to ID 3; the wait also covers the
            // output's registration so that row has settled before the manager sees it.
            Until(() => rows.Take(3).All(row => row.ID != 0) && _registeredOutputs.Count == 1);
            var manager = new VMxIOSimulationElementManager(station, rows);
            // ID 0, the ID of a row without a valid address, is never accepted for commit.
            Assert.False(manager.InsertValueToCommit(0));

            station.SetValue(station.ReadIdentity("PLC.%I0.1").Value, true);
            station.SetValue(station.ReadIdentity("PLC.%I0.2").Value, true);
            // Success shows that only IDs 2 and 3 went in, using 2 × 4 = 8 bytes; ID 0 from the
            // empty row would also have made the host refuse the whole call.
            Assert.True(manager.WriteJobList());
            _host.RunCycle();

            Assert.True(PlcBit(station, "PLC.%I0.1"));
            Assert.True(PlcBit(station, "PLC.%I0.2"));
        }

        [Fact]
        public void OutputSetByPlc_IsReadBack()
        {
            VMxIOSimulationElement output = AddRow(InitializedStation(), "%Q16.4");
            Until(() => _registeredOutputs.Count == 1);

            // A names the same bits as Q on this host, so this sets the row's Q16.4; the row's
            // value follows only when UpdateOutputValue reads it.
            _host.SetOutput("PLC.%A16.4", true);
            Assert.False(output.CurrentValue);
            Assert.True(output.UpdateOutputValue());
            Assert.True(output.CurrentValue);
        }

        [Fact]
        public void Station_Fails_WhenServiceMissing_OrHostRefuses()
        {
            var withoutHost = new VMxIOOAStation(new StationData(null, VMxIOSimulationDefinition.VMxIOSimulationJobListByteSize));
            Assert.False(withoutHost.Initialize());
            Assert.False(withoutHost.ReadIdentity("PLC.%I0.1").Succeeded);
            Assert.False(withoutHost.GetValue<bool>(new VMxIOOAElementIdentity(1, "PLC.%I0.0")).Succeeded);
            Assert.False(withoutHost.InsertJobArray(new[] { 1u }));

            var station = new VMxIOOAStation(new StationData(_host, VMxIOSimulationDefinition.VMxIOSimulationJobListByteSize));
            IVMxIOOAElementIdentity bit = station.ReadIdentity("PLC.%I0.1").Value;
            // Before Initialize the host has no job list of that name, so it refuses the job.
            Assert.False(station.InsertJob(bit));
            Assert.True(station.Initialize());
            Assert.True(station.InsertJob(bit));
            // The bit is stored as a bool, so reading it as int fails although the read itself
            // succeeds.
            Assert.False(station.GetValue<int>(bit).Succeeded);
            Assert.True(station.Finalize());
            Assert.False(station.InsertJob(bit));
            // The list is already gone, so a second Finalize fails.
            Assert.False(station.Finalize());
        }

        private IVMxIOOAStation InitializedStation(ulong jobListByteSize = VMxIOSimulationDefinition.VMxIOSimulationJobListByteSize)
        {
            var station = new VMxIOOAStation(new StationData(_host, jobListByteSize));
            // Every station the helper builds starts with its job list created; a failure here
            // fails the test at once.
            Assert.True(station.Initialize());
            return station;
        }

        /// <summary>
        /// A row the user adds: the view model hands it the station and the output registration,
        /// then the user types the address.
        /// </summary>
        private VMxIOSimulationElement AddRow(IVMxIOOAStation station, string address)
        {
            // Station and registration are set before the address, as the view model does, so they
            // are in place when the row takes the address up; the callback records the name and
            // returns 1 each time.
            var row = new VMxIOSimulationElement
            {
                OAStation = station,
                UpdateOutputRegistration = symbolName => { _registeredOutputs.Enqueue(symbolName); return 1; },
            };
            row.DisplaySymbol = address;
            return row;
        }

        private static bool PlcBit(IVMxIOOAStation station, string symbolName)
        {
            // An unknown symbol gives a null identity, GetValue then fails, and its default Value
            // reads as false instead of throwing.
            return station.GetValue<bool>(station.ReadIdentity(symbolName).Value).Value;
        }

        /// <summary>
        /// Rows take up a typed address asynchronously.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            // SpinUntil returns false after 5000 ms, so a row that never settles fails the test
            // instead of hanging it.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        /// <summary>
        /// A UI thread's context as far as a row sees it: what is posted to it runs with it current.
        /// </summary>
        private sealed class PostingContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                // Each posted callback runs on a thread-pool thread with this context current and
                // clears it afterwards, so a handler can tell that it ran here.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SetSynchronizationContext(this);
                    callback(state);
                    SetSynchronizationContext(null);
                });
            }
        }

        /// <summary>
        /// The station's data, as the view model provides it, from the host's services.
        /// </summary>
        private sealed class StationData : IVMxIOOAStationDataProvider
        {
            private readonly IMWServiceProvider _host;

            public StationData(IMWServiceProvider host, ulong jobListByteSize)
            {
                _host = host;
                JobListByteSize = jobListByteSize;
            }

            /// <summary>
            /// With a null host both services are null, which is how tests build a station without
            /// host access.
            /// </summary>
            public IVMxOACommandServiceV1 OACommandService => _host?.OACommandService;

            public IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService => _host?.DataDictionaryAccessService;

            /// <summary>
            /// Every station shares this one name, so stations on one host share one job list.
            /// </summary>
            public string JobListName => VMxIOSimulationDefinition.VMxIOSimulationJobListName;

            public ulong JobListByteSize { get; }
        }
    }
}
