namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// Direction of an IO table row, taken from the marker letter of its address.
    /// </summary>
    public enum VMxIODirection
    {
        Unknown = 0,
        Input,
        Output
    }
}
