using System;
using System.ComponentModel;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// One row of the IO table as the view model and the element managers see it.
    /// </summary>
    public interface IVMxIOSimulationElement : INotifyPropertyChanged
    {
        IVMxIOOAStation OAStation { get; set; }

        Func<string, int> UpdateOutputRegistration { get; set; }

        VMxIODirection Direction { get; }

        uint ID { get; }

        bool CurrentValue { get; set; }

        bool SetCurrentValueToOA();
    }
}
