namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet.Properties
{
    /// <summary>
    /// Strongly typed access to the texts of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture { get; set; }

        internal static string BitNumber => ResourceManager.GetString("BitNumber", Culture);

        internal static string ByteAdress => ResourceManager.GetString("ByteAdress", Culture);

        internal static string ForExample => ResourceManager.GetString("ForExample", Culture);

        internal static string ToolTippInternalError => ResourceManager.GetString("ToolTippInternalError", Culture);
    }
}
