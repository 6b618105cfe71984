namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// Root of iosimulation.xml, the IO table as stored in the project.
    /// </summary>
    public class Siemens840evovc
    {
        public IOSimulation IOSimulation { get; set; }
    }

    public class IOSimulation
    {
        public Element[] Elements { get; set; }
    }

    /// <summary>
    /// One stored row: its comment and its address as the user typed it.
    /// </summary>
    public class Element
    {
        public string Comment { get; set; }

        public string Adress { get; set; }
    }

    public static class VMxIOSimulationXSDTypeConverter
    {
        public static Element ToElementXSDType(VMxIOSimulationElement element)
        {
            if (element == null)
            {
                return null;
            }
            return new Element { Comment = element.Comment, Adress = element.DisplaySymbol };
        }
    }
}
