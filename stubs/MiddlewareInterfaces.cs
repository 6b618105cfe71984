// Stand-in for the simulation host's middleware interfaces: the viewlet, event and service
// contracts, with only the members and values the viewlet uses.
using System.Collections.Generic;
using System.Windows.Media;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    public interface IMWViewlet
    {
        string Name { get; }

        string WindowTitle { get; }

        Visual Visual { get; }

        bool Load(string projectFilePath);

        bool Save(string projectFilePath);

        bool UpdateViewletSize(double Width, double Height);
    }

    public interface IVCEventListener
    {
        void OnVCEvent(object sender, IVMxEventArgsV1 args);
    }

    public enum VMxEventTypeEnum
    {
        SimLoadProject,
        SimSaveProject,
        ePreviewProjectFileLoaded,
        ePreviewProjectClosed,
        eSchedulingCycleDone,
        eChangeDrivenReadCycleDone,
        eResetCycleDataCommitted,
        eErrorOccurred,
        eStateChanged,
    }

    /// <summary>
    /// Simulation states, sent as the LParam of eStateChanged.
    /// </summary>
    public enum VMxStateChangeEnum
    {
        eNoProject,
        eIsReadingProject,
        eRunNotPossible,
        eProjectReady,
        eRTPlaying,
    }

    public struct VMxEventV1
    {
        public VMxEventTypeEnum EventType;
        public uint LParam;
    }

    public interface IVMxEventArgsV1
    {
        VMxEventV1 Event { get; }
    }

    /// <summary>
    /// Job lists of the OA (open architecture) access: the IDs whose written values the host takes
    /// over into the controller at its next cycle.
    /// </summary>
    public interface IVMxOACommandServiceV1
    {
        bool CreateJobList(string jobListName, ulong byteSize);

        bool DeleteJobList(string jobListName);

        bool InsertJobs(string jobListName, uint[] ids);
    }

    public interface IVMxOADataDictionaryAccessServiceV1
    {
        IVCResult<uint> GetSymbolID(string symbolName);

        bool WriteValue(uint id, object value);

        IVCResult<object> ReadValue(uint id);
    }
}

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    public interface IMWServiceProvider
    {
        IMWProjectService ProjectService { get; }

        IMWChangedDrivenReadService ChangedDrivenReadService { get; }

        IVMxOACommandServiceV1 OACommandService { get; }

        IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService { get; }
    }

    public interface IMWProjectService
    {
        string GetProjectFilePath();

        string GetShadowProjectFilePath();

        void MarkProjectAsDirty();

        bool WriteIOSimulationData(string projectFilePath, string storageName, string fileName, string text);

        IVCResult<string> ReadIOSimulationData(string projectFilePath, string storageName, string fileName);
    }

    public interface IMWChangedDrivenReadService
    {
        /// <summary>
        /// Registers a participant that monitors the named symbols of a module; returns its ID.
        /// </summary>
        IVCResult<int> RegisterMonitoringElements(string moduleName, IEnumerable<string> symbolNames);

        void UnregisterMonitoringDictIDs(int participantId);

        IVCResult<int> GetMonitoringDictID(string moduleName, string symbolName);

        /// <summary>
        /// The monitored IDs whose value changed since the participant's last call.
        /// </summary>
        IList<int> GetChangedDictIDs(int participantId);
    }
}
