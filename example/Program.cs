// The start: does the host's part for the viewlet on the host stand-in of stubs/. It loads the
// viewlet for the project file named on the command line, shows it in a window and sends it the
// host's events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet;
using VMxHostStandIn;

namespace VMxIOSimulationExample
{
    internal static class Program
    {
        /// <summary>
        /// WPF creates its windows and controls only on a single-threaded apartment thread, so Main
        /// has to run as one.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Exactly one argument, the project file path, is accepted; anything else prints the
            // usage and exits with code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: VMxIOSimulationExample <project file>");
                return 2;
            }

            var host = new VMxHostServiceProvider(args[0]);
            var viewlet = new VMxIOSimulationViewlet(host, new VMxHostDispatcher());
            IVCEventListener listener = viewlet;
            // Every host event reaches the viewlet through its IVCEventListener side, with the
            // host as sender and LParam 0 unless one is given.
            void Send(VMxEventTypeEnum eventType, uint lParam = 0) => listener.OnVCEvent(host, new VMxHostEventArgs(eventType, lParam));

            var frame = new Border { Child = (UIElement)viewlet.Visual };
            var window = new Window { Title = viewlet.WindowTitle, Content = frame, Width = 640, Height = 400 };
            frame.SizeChanged += (sender, e) => viewlet.UpdateViewletSize(e.NewSize.Width, e.NewSize.Height);

            // Every 100 ms the host runs its cycle, taking queued jobs into its PLC image, and
            // only then tells the viewlet that the scheduling and change-driven read cycles are
            // done.
            var cycle = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            cycle.Tick += (sender, e) =>
            {
                host.RunCycle();
                Send(VMxEventTypeEnum.eSchedulingCycleDone);
                Send(VMxEventTypeEnum.eChangeDrivenReadCycleDone);
            };

            window.Loaded += (sender, e) =>
            {
                Send(VMxEventTypeEnum.ePreviewProjectFileLoaded);
                Send(VMxEventTypeEnum.SimLoadProject);
                Send(VMxEventTypeEnum.eStateChanged, (uint)VMxStateChangeEnum.eProjectReady);
                // The cycle starts only after the load events and the eProjectReady state have
                // been sent.
                cycle.Start();
            };
            window.Closing += (sender, e) =>
            {
                // The timer is stopped first so that no cycle event reaches the viewlet after the
                // save and close events.
                cycle.Stop();
                Send(VMxEventTypeEnum.SimSaveProject);
                Send(VMxEventTypeEnum.ePreviewProjectClosed);
            };

            return new Application().Run(window);
        }
    }
}
