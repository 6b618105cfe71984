/*
 * Contract for marking rows by ID for commit, then writing their values and the job list.
 */
namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    public interface IVMxIOSimulationElementManager
    {
        bool InsertValueToCommit(uint elementUniqueId);

        bool WriteElementValues();

        bool WriteJobList();

        bool HasSimulationElementsWithID(uint itemUniqueId);
    }
}
