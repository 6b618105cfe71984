/*
 * Wraps the host's OA command and data dictionary services in one station object that the rows
 * use. A symbol name is first resolved by ReadIdentity into an ID, and that identity is what
 * SetValue, GetValue and InsertJob take. Initialize has to succeed before InsertJob or
 * InsertJobArray can add IDs, since the host refuses jobs for a list that does not exist. A
 * missing provider or service is traced and reported as false or a failed result, not thrown.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// Access to the controller through the host's OA services.
    /// </summary>
    public interface IVMxIOOAStation
    {
        bool Initialize();

        bool Finalize();

        IVCResult<IVMxIOOAElementIdentity> ReadIdentity(string symbolName);

        bool SetValue<T>(IVMxIOOAElementIdentity identity, T value);

        IVCResult<T> GetValue<T>(IVMxIOOAElementIdentity identity);

        bool InsertJob(IVMxIOOAElementIdentity identity);

        bool InsertJobArray(uint[] ids);
    }

    /// <summary>
    /// Writes and reads values through the host's data dictionary and hands the IDs to write to the
    /// controller to the host's job list, which Initialize creates and Finalize deletes.
    /// </summary>
    public class VMxIOOAStation : IVMxIOOAStation
    {
        /// <summary>
        /// May be null; each method checks it and the service it needs before use, traces an error
        /// and fails instead of throwing.
        /// </summary>
        private readonly IVMxIOOAStationDataProvider _dataProvider;

        public VMxIOOAStation(IVMxIOOAStationDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        public bool Initialize()
        {
            if (_dataProvider?.OACommandService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command service!");
                return false;
            }
            // Name and byte size both come from the provider, so stations with the same provider
            // values name the same list on the host; on the in-memory host creating a name that
            // already exists fails.
            return _dataProvider.OACommandService.CreateJobList(_dataProvider.JobListName, _dataProvider.JobListByteSize);
        }

        public bool Finalize()
        {
            if (_dataProvider?.OACommandService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command service!");
                return false;
            }
            // On the in-memory host this fails when the list is already gone, so a second Finalize
            // returns false.
            return _dataProvider.OACommandService.DeleteJobList(_dataProvider.JobListName);
        }

        public IVCResult<IVMxIOOAElementIdentity> ReadIdentity(string symbolName)
        {
            if (_dataProvider?.DataDictionaryAccessService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access data dictionary!");
                // A default-constructed result counts as failure, so callers get Succeeded false
                // and a null identity.
                return new VCResult<IVMxIOOAElementIdentity>();
            }

            // On the in-memory host, for example, PLC.%I0.1 resolves to ID 2, and a name outside
            // its I, E, Q and A areas fails.
            IVCResult<uint> id = _dataProvider.DataDictionaryAccessService.GetSymbolID(symbolName);
            if (!id.Succeeded)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Unknown symbol {0}!", symbolName);
                return new VCResult<IVMxIOOAElementIdentity>();
            }
            // The identity keeps the name exactly as passed, next to the host's ID.
            return new VCResult<IVMxIOOAElementIdentity>(new VMxIOOAElementIdentity(id.Value, symbolName), true);
        }

        public bool SetValue<T>(IVMxIOOAElementIdentity identity, T value)
        {
            if (_dataProvider?.DataDictionaryAccessService == null || identity == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access data dictionary or identity!");
                return false;
            }
            // The value goes to the host as object; the in-memory host accepts only bool, so
            // SetValue with another type fails there.
            return _dataProvider.DataDictionaryAccessService.WriteValue(identity.ID, value);
        }

        public IVCResult<T> GetValue<T>(IVMxIOOAElementIdentity identity)
        {
            if (_dataProvider?.DataDictionaryAccessService == null || identity == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access data dictionary or identity!");
                return new VCResult<T>();
            }

            IVCResult<object> result = _dataProvider.DataDictionaryAccessService.ReadValue(identity.ID);
            // A value that was read fine but is not a T, such as a bool bit read as int, or a null
            // value, still gives a failed result.
            if (!result.Succeeded || !(result.Value is T value))
            {
                return new VCResult<T>();
            }
            return new VCResult<T>(value, true);
        }

        public bool InsertJob(IVMxIOOAElementIdentity identity)
        {
            // A null identity fails without calling the host; otherwise the single ID goes through
            // InsertJobArray and its checks.
            return identity != null && InsertJobArray(new[] { identity.ID });
        }

        public bool InsertJobArray(uint[] ids)
        {
            if (_dataProvider?.OACommandService == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command service!");
                return false;
            }
            // All IDs go to the host in one call; the in-memory host then adds all of them or
            // none.
            return _dataProvider.OACommandService.InsertJobs(_dataProvider.JobListName, ids);
        }
    }
}
