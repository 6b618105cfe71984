using System.Windows.Controls;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// The IO table: one editable grid row per element of the view model's ElementList.
    /// </summary>
    public partial class VMxIOSimulationViewletUI : UserControl
    {
        public VMxIOSimulationViewletUI(VMxIOSimulationViewletViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
