/*
 * Hosts the IO simulation view. The constructor builds the view model and the UI around it, and
 * the host's events, load and save calls and resize requests are passed on to them. On a project
 * load or save event, the element list is first loaded from or saved to a project path, and then
 * the view model gets the event too.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.Windows.Media;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    public class VMxIOSimulationViewlet : IMWViewlet, IVCEventListener
    {
        private readonly VMxIOSimulationViewletViewModel _vmxIOSimulationViewModel;
        private readonly VMxIOSimulationViewletUI _vmxIOSimulationViewletUI;

        private readonly IMWServiceProvider _serviceProvider;
        private readonly IVCDispatcher _dispatcher;

        /// <summary>
        /// The view model is created before the UI because the UI is built around it; the service
        /// provider is also kept here for project paths.
        /// </summary>
        public VMxIOSimulationViewlet(IMWServiceProvider vcServiceProvider, IVCDispatcher dispatcher)
        {
            _vmxIOSimulationViewModel = new VMxIOSimulationViewletViewModel(vcServiceProvider);
            _vmxIOSimulationViewletUI = new VMxIOSimulationViewletUI(_vmxIOSimulationViewModel);

            _serviceProvider = vcServiceProvider;
            _dispatcher = dispatcher;
        }

        public string Name => VMxIOSimulationDefinition.VMxIOSimulationViewletName;

        public string WindowTitle => "Siemens.Automation.Sinumerik.One.VMx.Open.PLCIOTable";

        /// <summary>
        /// Access the root visual of the viewlet.
        /// </summary>
        public Visual Visual => _vmxIOSimulationViewletUI;

        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (_vmxIOSimulationViewModel == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access view model!");
                return;
            }

            // Load reads from the project file path, but Save writes to the shadow project file
            // path. Other event types skip both and only reach the view model below.
            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.SimLoadProject:
                    Load(_serviceProvider.ProjectService.GetProjectFilePath());
                    break;
                case VMxEventTypeEnum.SimSaveProject:
                    Save(_serviceProvider.ProjectService.GetShadowProjectFilePath());
                    break;
            }

            // This runs after the load or save, so the view model handles the event with the
            // elements already loaded or saved.
            _vmxIOSimulationViewModel.OnVCEvent(sender, args);
        }

        public bool Load(string projectFilePath)
        {
            if (_vmxIOSimulationViewModel == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access view model!");
                return false;
            }
            _vmxIOSimulationViewModel.LoadElements(projectFilePath);
            return true;
        }

        public bool Save(string projectFilePath)
        {
            if (_vmxIOSimulationViewModel == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access view model!");
                return false;
            }
            _vmxIOSimulationViewModel.SaveElements(projectFilePath);
            return true;
        }

        /// <summary>
        /// Height and Width are set directly on the UI, replacing any automatic sizing. The result
        /// is false only when the UI is missing.
        /// </summary>
        public bool UpdateViewletSize(double Width, double Height)
        {
            if (_vmxIOSimulationViewletUI == null)
            {
                return false;
            }
            else
            {
                _vmxIOSimulationViewletUI.Height = Height;
                _vmxIOSimulationViewletUI.Width = Width;
            }

            return true;
        }
    }
}
