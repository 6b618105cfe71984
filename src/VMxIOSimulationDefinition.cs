using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    public static class VMxIOSimulationDefinition
    {
        public const string VMxIOSimulationViewletName = "VMxIOSimulationViewletUI";

        //Regular expression which can be used to verify the syntax of an input string which represents a valid PLC address which can be handled by VMxIO
        //The displayed syntax will be: %<Byteaddress>.<Bitaddress>\n%Q16.4
        public const string VMxIOSimulationRegExprCheckString = @"^%([QAIE])([0-9]|[1-9][0-9]|[1-9][0-9][0-9]|[1-9][0-9][0-9][0-9]|1[0-9][0-9][0-9][0-9]|2[0-9][0-9][0-9][0-9]|3[0-1][0-9][0-9][0-9]|32[0-6][0-9][0-9]|327[0-5][0-9]|3276[0-7])\.[0-7]$";

        public const string VMxIOSimulationPlcSymbolPrefix = "PLC.";

        public const string VMxIOSimulationSynPlcModuleName = "PLCSimAdv";
        /// <summary>
        /// Value is in milliseconds: 20000 is 20 seconds.
        /// </summary>
        public const int VMxIOSimulationMSTimeoutForInitializing = 20000;

        public const string VMxIOSimulationJobListName = "VMxIOSimulationJobList";
        /// <summary>
        /// 4 * 1024 = 4096 bytes.
        /// </summary>
        public const ulong VMxIOSimulationJobListByteSize = 4 * 1024;

        /// <summary>
        /// Built at runtime from the localized resources, so it is static rather than const.
        /// </summary>
        public static string VMxIOSimulationToolTipText = string.Format("%[QAIE]<{0}>.<{1}>\n{2} %Q16.4",
                            Properties.Resources.ByteAdress, Properties.Resources.BitNumber, Properties.Resources.ForExample);

        public const string STORAGE_IO_SIMULATION = "IOSimulation";
        public const string IO_SIMULATION_XML = @"iosimulation.xml";
    }
}
