namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// Identity of a symbol in the host's data dictionary.
    /// </summary>
    public interface IVMxIOOAElementIdentity
    {
        uint ID { get; }

        string SymbolName { get; }
    }

    public class VMxIOOAElementIdentity : IVMxIOOAElementIdentity
    {
        public VMxIOOAElementIdentity(uint id, string symbolName)
        {
            ID = id;
            SymbolName = symbolName;
        }

        public uint ID { get; }

        public string SymbolName { get; }
    }
}
