/*
 * Keeps an observable list of IO simulation elements for a data grid, loads it from and saves it
 * to the project as serialized XML, and drives its values from simulator events routed through
 * OnVCEvent. A project-file-loaded event initializes the OA station and sets an auto-reset event
 * that LoadElements waits on before it builds elements, so a load must follow a successful
 * initialization within the configured timeout. A change to an element's current value queues a
 * commit in the active manager. A removed input is reset to false and queued through a second
 * manager over a separate deleted list, and both managers are written at each scheduling cycle.
 * Output elements are registered with the change-driven read service, and its cycle-done event
 * pulls the changed dictionary IDs and refreshes the matching elements.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Data;
using System.Threading;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// Implements the station data provider interface and passes itself to the OA station it
    /// constructs.
    /// </summary>
    public sealed class VMxIOSimulationViewletViewModel : VCPropertyChangedSource, IVMxIOOAStationDataProvider
    {
        private readonly IMWServiceProvider _serviceProvider = null;
        private readonly IVMxIOOAStation _oaStation = null;
        private readonly IVMxIOSimulationElementManager _activeElementsManager = null;
        private readonly IVMxIOSimulationElementManager _deletedElementsManager = null;
        /// <summary>
        /// Holds removed input elements until a scheduling cycle has written their reset values;
        /// only _deletedElementsManager works on it, and it is cleared after all four writes of a
        /// cycle succeed.
        /// </summary>
        private readonly IList<IVMxIOSimulationElement> _deletedElementList = null;
        /// <summary>
        /// Shared by WPF collection synchronization and by the methods here that change or walk the
        /// element and deleted lists, so UI binding and simulator-thread callbacks do not
        /// interleave.
        /// </summary>
        private readonly object _lockElementList = new object();
        /// <summary>
        /// Auto-reset: set when the OA station initializes and consumed by one successful wait in
        /// LoadElements, so each load needs its own initialization signal.
        /// </summary>
        private readonly AutoResetEvent _resetEventOAStationInitialized = new AutoResetEvent(false);
        private bool _isEnabledDatagrid = false;
        /// <summary>
        /// -1 means no participant is registered with the change-driven read service; otherwise it
        /// holds the ID returned by RegisterMonitoringElements, which is used to fetch changed
        /// dictionary IDs.
        /// </summary>
        private int _participantId = -1;
        /// <summary>
        /// Holds the last deserialized project data; ReadDataFromVCP replaces it and SaveElements
        /// rebuilds its element array before writing.
        /// </summary>
        private Siemens840evovc _ioSimulationData = null;
        
        private readonly IMWChangedDrivenReadService _changeDrivenReadService = null;

        public VMxIOSimulationViewletViewModel(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            ElementList = new ObservableCollection<VMxIOSimulationElement>();
            // Lets WPF bindings read the collection while other threads change it, as long as
            // those threads hold _lockElementList.
            BindingOperations.EnableCollectionSynchronization(ElementList, _lockElementList);
            // Subscribed before any element exists, so every add and remove, including those made
            // by LoadElements, passes through ElementList_CollectionChanged.
            ElementList.CollectionChanged += ElementList_CollectionChanged;
            // The station is built with this instance as its data provider, and both managers
            // below share it, so they are created after it.
            _oaStation = new VMxIOOAStation(this);
            _ioSimulationData = new Siemens840evovc();
            _activeElementsManager = new VMxIOSimulationElementManager(_oaStation, ElementList);
            _deletedElementList = new List<IVMxIOSimulationElement>();
            // A second manager over the deleted list lets removed inputs have their reset commits
            // written even though they are no longer in ElementList.
            _deletedElementsManager = new VMxIOSimulationElementManager(_oaStation, _deletedElementList);
            // May be null when there is no provider; UpdateOutputRegistration then returns -1 for
            // every element.
            _changeDrivenReadService = serviceProvider?.ChangedDrivenReadService;

        }
        public IVMxOACommandServiceV1 OACommandService => _serviceProvider?.OACommandService;
        public ObservableCollection<VMxIOSimulationElement> ElementList { get; }
        public string JobListName => VMxIOSimulationDefinition.VMxIOSimulationJobListName;

        public ulong JobListByteSize => VMxIOSimulationDefinition.VMxIOSimulationJobListByteSize;
        public IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService => _serviceProvider?.DataDictionaryAccessService;

        /// <summary>
        /// Set only by OnStateChanged; the setter raises a property change so the grid binding
        /// follows the simulator state.
        /// </summary>
        public bool IsEnabledDatagrid
        {
            get 
            {
                return _isEnabledDatagrid;
            }
            private set
            {
                _isEnabledDatagrid = value;
                ChangedProperty(nameof(IsEnabledDatagrid));
            }
        }

        /// <summary>
        /// Dispatches simulator events by type and ignores unknown types; the result of the
        /// change-driven read cycle is only traced, not returned to the sender.
        /// </summary>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.ePreviewProjectFileLoaded:
                    OnPreviewProjectFileLoaded();
                    break;
                case VMxEventTypeEnum.ePreviewProjectClosed:
                    OnPreviewProjectClosed();
                    break;
                case VMxEventTypeEnum.eChangeDrivenReadCycleDone:
                    if(!CheckAndReadChangedElementValues())
                    {
                        VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't check and read changed element values!");
                    }
                    break;
                case VMxEventTypeEnum.eSchedulingCycleDone:
                    OnSchedulingCycleDone();
                    break;
                case VMxEventTypeEnum.eResetCycleDataCommitted:
                    ResetIOItems();
                    break;
                case VMxEventTypeEnum.eErrorOccurred:
                    OnErrorOccurred();
                    break;
                case VMxEventTypeEnum.eStateChanged:
                    OnStateChanged(args.Event.LParam);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false only when reading or deserializing failed or when the station was not
        /// initialized within the timeout.
        /// </summary>
        public bool LoadElements(string projectFilePath)
        {            
            var result = ReadDataFromVCP(projectFilePath);
            if (result == null || result.Succeeded == false)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Could not read IO simulation data from: {0}", projectFilePath);
                return false;
            }

            // A project without IO data counts as a successful load and leaves the list empty.
            if (result.Value == false)
            {
                return true;
            }

            if (_ioSimulationData == null || _ioSimulationData.IOSimulation == null || _ioSimulationData.IOSimulation.Elements == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Wrn(), "no IO simulation data loaded");
                return true;
            }
            
            // Blocks the caller until the project-loaded event has initialized the station, up to
            // the configured timeout; a successful wait consumes the auto-reset signal.
            if(_resetEventOAStationInitialized.WaitOne(VMxIOSimulationDefinition.VMxIOSimulationMSTimeoutForInitializing) == false)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "OAStation not initialized! Cant Load IO Elements");
                return false;
            }

            // Each Add raises CollectionChanged while this lock is held, which attaches the
            // station, the output registration callback and the property handler to the new
            // element.
            lock (_lockElementList)
            {
                foreach (var elem in _ioSimulationData.IOSimulation.Elements)
                {
                    ElementList.Add(new VMxIOSimulationElement(_oaStation, elem.Comment, elem.Adress, UpdateOutputRegistration));
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the stored data from the current grid and skips elements for which the
        /// converter returns null, then serializes it into the project; the previous element array
        /// is replaced, not merged.
        /// </summary>
        public bool SaveElements(string projectFilePath)
        {
            _ioSimulationData.IOSimulation = new IOSimulation();
            List<Element> elementsList = new List<Element>();
            foreach (var item in ElementList)
            {
                Element element = VMxIOSimulationXSDTypeConverter.ToElementXSDType(item);
                if (element != null)
                {
                    elementsList.Add(element);
                }
            }

            _ioSimulationData.IOSimulation.Elements = elementsList.ToArray();
            return WriteDataToVCP(projectFilePath);
        }

        private void OnStateChanged(uint eventLParam)
        {
            // The parameter is unsigned, and a value above int.MaxValue would turn negative in the
            // (int) cast, for example 2147483648 becomes -2147483648, so such values are rejected.
            if (eventLParam > int.MaxValue)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Unknow event Parameter {0}!", eventLParam);
                return;
            }

            // States that are not listed leave the grid's enabled state as it was.
            switch ((VMxStateChangeEnum)(int)eventLParam)
            {
                case VMxStateChangeEnum.eNoProject:
                case VMxStateChangeEnum.eIsReadingProject:
                case VMxStateChangeEnum.eRunNotPossible:
                    IsEnabledDatagrid = false;
                    break;
                case VMxStateChangeEnum.eProjectReady:
                case VMxStateChangeEnum.eRTPlaying:
                    IsEnabledDatagrid = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets every element's current value to false after the reset cycle data is committed;
        /// this runs under the list lock so it does not interleave with a scheduling cycle write.
        /// </summary>
        private void ResetIOItems()
        {
            if(ElementList == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get io sim element values!");
                return;
            }

            lock (_lockElementList)
            {
                foreach (VMxIOSimulationElement element in ElementList)
                {
                    element.CurrentValue = false;
                }
            }
        }

        /// <summary>
        /// Element values of both managers are written before either job list, and the deleted list
        /// is cleared only when all four writes succeed, so a failed cycle keeps removed inputs for
        /// the next cycle.
        /// </summary>
        private bool OnSchedulingCycleDone()
        {
            if(_activeElementsManager == null || _deletedElementsManager == null || _deletedElementList == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get Elements!");
                return false;
            }

            // Removals wait for the whole cycle under the element list's lock, so a row deleted
            // meanwhile is not cleared from the deleted list before its reset is written.
            lock (_lockElementList)
            {
                if (!_activeElementsManager.WriteElementValues())
                {
                    VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't write active element values!");
                    return false;
                }

                if (!_deletedElementsManager.WriteElementValues())
                {
                    VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't write deleted element values!");
                    return false;
                }

                if (!_activeElementsManager.WriteJobList())
                {
                    VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't write active job list!");
                    return false;
                }

                if (!_deletedElementsManager.WriteJobList())
                {
                    VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't write deleted job list!");
                    return false;
                }

                _deletedElementList.Clear();
                return true;
            }
        }

        /// <summary>
        /// Finalizes the station, logging a failure but continuing, then empties the grid. Handlers
        /// are detached by hand first because Clear raises a Reset action, which
        /// ElementList_CollectionChanged does not treat as a removal.
        /// </summary>
        private void OnPreviewProjectClosed()
        {
            if(_oaStation == null || !_oaStation.Finalize())
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to destroy oa station!");
            }

            // The closed project's station is no longer initialized: a signal that no load took,
            // as for a project without IO data, must not pass the next project's load.
            _resetEventOAStationInitialized.Reset();

            if(ElementList == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access elements list!");
            }

            foreach (VMxIOSimulationElement item in ElementList)
            {
                item.PropertyChanged -= SimulationElementPropertyChanged;
            }

            ElementList.Clear();
        }

        /// <summary>
        /// Tears down the station on a simulator error but leaves the element list and the
        /// initialization signal as they are.
        /// </summary>
        private void OnErrorOccurred()
        {

            if(_oaStation == null || !_oaStation.Finalize())
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to destroy oa station!");
            }
        }

        /// <summary>
        /// Queues the element's ID for commit in the active manager, then, for inputs with a
        /// nonzero ID, copies the new value onto every other row with that ID. For example, with
        /// two rows of ID 5 where one becomes true, the other is set to true and its own change
        /// comes back here and queues ID 5 again. The loop then finds no row that differs, which
        /// ends the chain.
        /// </summary>
        private bool OnCurrentValueChanged(IVMxIOSimulationElement simulationElement)
        {
            if(simulationElement == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access changed element!");
                return false;
            }

            if (_activeElementsManager == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access commit tool!");
                return false;
            }

            if (!_activeElementsManager.InsertValueToCommit(simulationElement.ID))
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't insert value to commit for {0}", simulationElement.ID);
                return false;
            }

            // Outputs and ID 0 are committed but not copied to other rows.
            if (simulationElement.Direction != VMxIODirection.Input || simulationElement.ID == 0)
            {
                return true;
            }
            foreach (var elem in ElementList.Where(elem => elem.ID == simulationElement.ID).Where(elem => elem.CurrentValue != simulationElement.CurrentValue))
            {
                elem.CurrentValue = simulationElement.CurrentValue;
            }

            return true;
        }

        /// <summary>
        /// Only Add and Remove are handled, and Replace, Move and Reset are only traced. Only a
        /// removal marks the project dirty.
        /// </summary>
        private void ElementList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event args!");
                return;
            }

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (e.NewItems == null)
                    {
                        VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access inserted item container!");
                        break;
                    }
                    foreach (IVMxIOSimulationElement item in e.NewItems)
                    {
                        SimulationElementInserted(item);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    if (e.OldItems == null)
                    {
                        VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access removed item container!");
                        break;
                    }
                    foreach (IVMxIOSimulationElement item in e.OldItems)
                    {
                        SimulationElementRemoved(item);
                    }
                    MarkProjectAsDirty();
                    break;
                default:
                    VCTracer.Text(SLBTraceLevelProvider.T2(), "Default item action {0}!", e.Action.ToString());
                    break;
            }
        }

        /// <summary>
        /// Wires a newly added element to the shared station, the output registration callback and
        /// this view model's property handler.
        /// </summary>
        private bool SimulationElementInserted(IVMxIOSimulationElement item)
        {
            if(item == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access item!");
                return false;
            }

            item.OAStation = _oaStation;
            item.UpdateOutputRegistration = UpdateOutputRegistration;
            item.PropertyChanged += SimulationElementPropertyChanged;

            return true;
        }

        /// <summary>
        /// Called through the element's delegate with its symbol name. Each call registers the
        /// whole current set of initialized outputs with a nonempty symbol as one participant,
        /// replacing the earlier participant, then returns the monitoring dictionary ID of the
        /// requested symbol, or -1 on any failure. Registering N outputs one after another
        /// therefore performs N registrations, and the last one defines the monitored set.
        /// </summary>
        private int UpdateOutputRegistration(string symbolName)
        {
            if (string.IsNullOrEmpty(symbolName))
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "SymbolName should not be empty");
                return -1;
            }

            if (ElementList == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), " no ElementList");
                return -1;
            }
            if (_changeDrivenReadService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), " no change driven event service");
                return -1;
            }

            List<VMxIOSimulationElement> validList;
            lock (_lockElementList)
            {
                // The snapshot is taken under the lock so the service calls below run without
                // holding it.
                validList = ElementList.Where(
                    element => element.Direction == VMxIODirection.Output 
                            && element.IsInitialized 
                            && !string.IsNullOrEmpty(element.SymbolName)).ToList();
            }

            if (validList.Count == 0)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "List is empty, but at least one element should be present!");
                return -1;
            }

            // Unregisters first so only one participant is monitored at a time; if the new
            // registration fails, _participantId stays -1.
            if(_participantId != -1)
            {
                _changeDrivenReadService.UnregisterMonitoringDictIDs(_participantId);
                _participantId = -1;
            }

            var elementSymbolNames = validList.Select(element => element.SymbolName).ToList();

            var participantResult = _changeDrivenReadService.RegisterMonitoringElements(VMxIOSimulationDefinition.VMxIOSimulationSynPlcModuleName, elementSymbolNames);
            if (participantResult.Succeeded == false)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), " registering monitoring elements failed");
                return -1;
            }

            _participantId = participantResult.Value;

            var monitoringIdResult = _changeDrivenReadService.GetMonitoringDictID(VMxIOSimulationDefinition.VMxIOSimulationSynPlcModuleName, symbolName);
            if (monitoringIdResult.Succeeded == false)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get dictId of element");
                return -1;
            }
            return monitoringIdResult.Value;
        }

        /// <summary>
        /// Outputs need no reset. An input whose ID is still used by another row stays active, so
        /// its value is kept. Otherwise the element is detached, forced to false and handed to the
        /// deleted manager, so the next scheduling cycle writes false even though the row is gone.
        /// Setting false after unsubscribing keeps this change away from OnCurrentValueChanged and
        /// the active manager.
        /// </summary>
        private bool SimulationElementRemoved(IVMxIOSimulationElement item)
        {
            if(item == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access item!");
                return false;
            }

            if (item.Direction != VMxIODirection.Input)
            {
                return true;
            }

            if(_activeElementsManager == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ActiveElementsManager!");
                return false;
            }

            if (_activeElementsManager.HasSimulationElementsWithID(item.ID))
            {
                return true;
            }

            item.PropertyChanged -= SimulationElementPropertyChanged;
            item.CurrentValue = false;

            if(_deletedElementList == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access deleted element list!");
                return false;
            }

            if(_deletedElementsManager == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access deleted element manager!");
                return false;
            }

            // Locked because OnSchedulingCycleDone writes and clears this list under the same
            // lock.
            lock (_lockElementList)
            {
                _deletedElementList.Add(item);

                if (!_deletedElementsManager.InsertValueToCommit(item.ID))
                {
                    VCTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to insert commit value!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// DisplaySymbol and Comment edits only mark the project dirty, and CurrentValue edits go
        /// to commit handling. The element is taken from sender, so a sender that does not
        /// implement the element interface reaches OnCurrentValueChanged as null and is traced
        /// there.
        /// </summary>
        private void SimulationElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var simulationElement = sender as IVMxIOSimulationElement;

            if (sender == null || e?.PropertyName == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "DisplaySymbol":
                    MarkProjectAsDirty();
                    break;
                case "Comment":
                    MarkProjectAsDirty();                    
                    break;
                case "CurrentValue":
                    OnCurrentValueChanged(simulationElement);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Asks the read service which monitored dictionary IDs changed for this participant and
        /// refreshes the matching outputs. An empty list returns true before the service is asked.
        /// It stops at the first ID that fails, so later IDs are not read in this cycle.
        /// </summary>
        private bool CheckAndReadChangedElementValues()
        {
            if(ElementList == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access element list!");
                return false;
            }

            if(ElementList.Count == 0)
            {
                return true;
            }


            if(_oaStation == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access oa station!");
                return false;
            }

            var dictIDsResult = _changeDrivenReadService.GetChangedDictIDs(_participantId);
            if (dictIDsResult == null || dictIDsResult.Count == 0)
            {
                VCTracer.Trace(SLBTraceLevelProvider.T1(), "no changed dictIds!");
                return true;
            }

            foreach (var dictId in dictIDsResult)
            {
                // Each ID is cast to uint for the comparison with DictionaryID, and
                // UpdateOutputSymbolValue rejects 0.
                uint dictionaryId = (uint)dictId;
                if (!UpdateOutputSymbolValue(dictionaryId))
                {
                    VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't update plc symbol {0}!", dictionaryId);
                    return false;
                }
            }

            return true;
        }

        private void MarkProjectAsDirty()
        {
            if(_serviceProvider?.ProjectService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "can't mark project as dirty");
                return;
            }

            _serviceProvider.ProjectService.MarkProjectAsDirty();
        }

        /// <summary>
        /// Refreshes every row bound to this dictionary ID, so duplicate output rows all read the
        /// new value. It goes on after a failing row and returns false if any row failed.
        /// </summary>
        private bool UpdateOutputSymbolValue(uint dictionaryId)
        {
            if(dictionaryId == 0)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid symbol ID!");
                return false;
            }

            // The query is deferred, so it is evaluated inside the lock below.
            var elements = ElementList.Where(item => item.DictionaryID == dictionaryId);
            if (elements == null)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "No element {0} has been found!", dictionaryId);
                return false;
            }
            bool returnValue = true;

            lock (_lockElementList)
            {
                foreach (var elem in elements)
                {
                    if (!elem.UpdateOutputValue())
                    {
                        VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't update current value for {0}!", elem.DisplaySymbol);
                        returnValue = false;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Sets the initialization signal only after a successful Initialize, so a failed start
        /// makes the following LoadElements time out and return false.
        /// </summary>
        private void OnPreviewProjectFileLoaded()
        {
            if (_oaStation == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access oa station!");
                return;
            }

            if (_oaStation.Initialize() == false)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to initialize oa station!");
                return;
            }

            _resetEventOAStationInitialized.Set();

        }

        /// <summary>
        /// Serializes the whole data object to an XML string and stores it through the project
        /// service under the IO simulation storage and file names. An empty or whitespace string is
        /// refused before anything is written.
        /// </summary>
        private bool WriteDataToVCP(string projectFilePath)
        {
            if (_serviceProvider?.ProjectService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                return false;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(Siemens840evovc));
            string serializationString;
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, _ioSimulationData);
                serializationString = textWriter.ToString();
            }

            if (string.IsNullOrWhiteSpace(serializationString))
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "error: empty serialization string");
                return false;
            }

            if (!_serviceProvider.ProjectService.WriteIOSimulationData(projectFilePath, VMxIOSimulationDefinition.STORAGE_IO_SIMULATION, VMxIOSimulationDefinition.IO_SIMULATION_XML, serializationString))
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "can't write data");
                return false;
            }
            return true;
        }

        /// <summary>
        /// As LoadElements reads them, the results are: not succeeded when the service is missing
        /// or the XML cannot be read, which XmlSerializer reports as InvalidOperationException; a
        /// false value when the project holds no IO data; a true value once _ioSimulationData has
        /// been replaced.
        /// </summary>
        private IVCResult<bool> ReadDataFromVCP(string projectFilePath)
        {
            if (_serviceProvider?.ProjectService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                return new VCResult<bool>();
            }
            var dataResult = _serviceProvider.ProjectService.ReadIOSimulationData(projectFilePath, VMxIOSimulationDefinition.STORAGE_IO_SIMULATION, VMxIOSimulationDefinition.IO_SIMULATION_XML);
            if(dataResult.Succeeded == false)
            {
                VCTracer.Text(SLBTraceLevelProvider.T1(), "No IO simulation data in {0}", projectFilePath);
                return new VCResult<bool>(false, true);
            }

            string serializationString = dataResult.Value;

            XmlSerializer serializer = new XmlSerializer(typeof(Siemens840evovc));

            using (TextReader textReader = new StringReader(serializationString))
            {
                try
                {
                    // The stored data is replaced only when deserialization succeeds, so a failure
                    // leaves the previous data in place.
                    _ioSimulationData = (Siemens840evovc)serializer.Deserialize(textReader);
                }
                catch(InvalidOperationException ex)
                {
                    VCTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException occured: {0}", ex.ToString());
                    return new VCResult<bool>();
                }
            }

            return new VCResult<bool>(true, true);
        }
    }
}
