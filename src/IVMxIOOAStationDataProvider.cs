using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// What the OA station needs from its owner: the host's services and its job list.
    /// </summary>
    public interface IVMxIOOAStationDataProvider
    {
        IVMxOACommandServiceV1 OACommandService { get; }

        IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService { get; }

        string JobListName { get; }

        ulong JobListByteSize { get; }
    }
}
