/*
 * Queues unique ids of input simulation elements whose values need committing, then writes those
 * values to an OA station. Callers add ids with InsertValueToCommit; WriteElementValues later
 * works through the queue under the same lock, making the last matching input element push its
 * current value for each id. The queue is cleared only when every id succeeds. WriteJobList
 * separately sends the distinct ids of all input elements to the station as a job array. Id
 * lookups go through GetInputElementsByID, which filters the provider by id and input direction
 * and rejects id 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

/**
 * Class VMxIOSimulationElementManager
 * Handle VMxIOSimulationElement value commit and send to io consumer.
 */

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    public class VMxIOSimulationElementManager : IVMxIOSimulationElementManager
    {
        private readonly IVMxIOOAStation _oaStation;
        /// <summary>
        /// Pending ids with no duplicates, shared by InsertValueToCommit and WriteElementValues and
        /// touched only under _valueCommitLock.
        /// </summary>
        private readonly List<uint> _valueCommitList;
        /// <summary>
        /// Queried with LINQ on each lookup rather than cached, so every call reads the provider's
        /// current contents.
        /// </summary>
        private readonly IEnumerable<IVMxIOSimulationElement> _simulationElementsProvider;

        //Locks
        private readonly object _valueCommitLock = new object();

        public VMxIOSimulationElementManager(IVMxIOOAStation oaStation, IEnumerable<IVMxIOSimulationElement> simulationElementsProvider)
        {
            _oaStation = oaStation;
            _simulationElementsProvider = simulationElementsProvider;

            _valueCommitList = new List<uint>();
        }

        #region Interface IVMxIOSimulationElementManager

        public bool InsertValueToCommit(uint elementUniqueId)
        {
            // Id 0 can never be written, because GetInputElementsByID rejects it, and WriteJobList
            // leaves it out of the job array.
            if (elementUniqueId == 0)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid unique element id!");
                return false;
            }

            if (_valueCommitList == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access value commit list!");
                return false;
            }

            // Holding the lock across Contains and Add stops two threads from queuing the same id
            // twice. It also keeps the list from changing while WriteElementValues is iterating
            // it, which would make that foreach throw.
            lock (_valueCommitLock)
            {
                // A linear scan keeps the entries unique, so queuing id 7 three times leaves a
                // single 7.
                if (!_valueCommitList.Contains(elementUniqueId))
                {
                    _valueCommitList.Add(elementUniqueId);
                }
            }

            return true;
        }

        public bool WriteElementValues()
        {
            if (_valueCommitList == null)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't access value commit list!");
                return false;
            }

            // The lock covers the whole loop and the Clear, so an id inserted during a write waits
            // and is never cleared unwritten.
            lock (_valueCommitLock)
            {
                foreach (var id in _valueCommitList)
                {
                    // get corresponding elements
                    var result = GetInputElementsByID(id);

                    if (!result.Succeeded)
                    {
                        VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read input elements!");
                        return false;
                    }

                    // Value is a deferred query, so Count() and Last() each enumerate the provider
                    // again. When several input elements share an id, only the last one in
                    // provider order writes its value. An id with no input elements is skipped yet
                    // still cleared with the rest.
                    var inputs = result.Value;
                    if (inputs == null)
                    {
                        VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access input elements!");
                        return false;
                    }

                    // set current value
                    if (inputs.Count() != 0 && !inputs.Last().SetCurrentValueToOA())
                    {
                        // Like the returns above, this keeps every queued id for the next commit.
                        VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't write current value!");
                        return false;
                    }
                }

                // Reached only after every id succeeded. After any failure, ids already written
                // stay queued and are written again on the next call.
                _valueCommitList.Clear();
            }

            return true;
        }

        public bool WriteJobList()
        {
            // Both the provider and the station are needed, so a missing one fails before any
            // query runs.
            if (_simulationElementsProvider == null || _oaStation == null)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't access elements!");
                return false;
            }

            /*
             * Insert only elements with direction input into job array.
             * Unique element id 0 will be excluded --> for outputs!
             */
            uint[] orderedIdArray = null;
            try
            {
                // ToArray forces evaluation inside the try, so enumeration errors are caught here.
                // Example: inputs with ids 3, 0, 3, 5 and an output with id 4 give [3, 5], ordered
                // by first appearance.
                orderedIdArray = _simulationElementsProvider.Where(elem => elem.Direction == VMxIODirection.Input)
                                                            .Where(elem => elem.ID != 0)
                                                            .Select(elem => elem.ID)
                                                            .Distinct()
                                                            .ToArray();
            }
            catch (ArgumentNullException ex)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}!", ex.ToString());
                return false;
            }
            catch (InvalidOperationException ex)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}!", ex.ToString());
                return false;
            }

            // Having no input elements counts as success, and the station is not called.
            if (orderedIdArray == null || orderedIdArray.Length == 0)
            {
                return true;
            }

            // insert array into job list
            if (!_oaStation.InsertJobArray(orderedIdArray))
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't update job list!!");
                return false;
            }

            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false both when no input element carries the id and when the lookup fails, for
        /// example for id 0. Callers cannot tell these cases apart.
        /// </summary>
        public bool HasSimulationElementsWithID(uint itemUniqueId)
        {
            // search for element
            var result = GetInputElementsByID(itemUniqueId);

            if (!result.Succeeded)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read input elements!");
                return false;
            }

            var inputs = result.Value;
            if (inputs == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access input elements!");
                return false;
            }

            return inputs.Count() > 0;
        }

        /// <summary>
        /// search all input elements with unique item id matching the parameter
        /// </summary>
        private VCResult<IEnumerable<IVMxIOSimulationElement>> GetInputElementsByID(uint searchId)
        {
            if (searchId == 0)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Invalid search id!");
                return new VCResult<IEnumerable<IVMxIOSimulationElement>>();
            }

            if (_simulationElementsProvider == null)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't access element list!");
                return new VCResult<IEnumerable<IVMxIOSimulationElement>>();
            }

            IEnumerable<IVMxIOSimulationElement> result;
            try
            {
                // Where is deferred, so this try only catches argument errors. Exceptions raised
                // while the provider is enumerated surface later, in the callers' Count() or
                // Last(), outside this handler.
                result = _simulationElementsProvider.Where(x => x.ID == searchId && x.Direction == VMxIODirection.Input);
            }
            catch (ArgumentNullException ex)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}!", ex.ToString());
                return new VCResult<IEnumerable<IVMxIOSimulationElement>>();
            }
            catch (InvalidOperationException ex)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}!", ex.ToString());
                return new VCResult<IEnumerable<IVMxIOSimulationElement>>();
            }

            return new VCResult<IEnumerable<IVMxIOSimulationElement>>(result, true);
        }

        #endregion
    }
}
