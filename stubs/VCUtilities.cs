// Stand-in for the virtual commissioning utilities library: tracer, result type and
// property-changed base class, with only the members the viewlet calls.
using System.ComponentModel;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public static class VCTracer
    {
        public static void Trace(string level, string text)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("[{0}] {1}", level, text));
        }

        public static void Text(string level, string format, params object[] args)
        {
            Trace(level, string.Format(format, args));
        }
    }

    /// <summary>
    /// A value with its success flag; a default-constructed result is a failure.
    /// </summary>
    public class VCResult<T> : IVCResult<T>
    {
        public VCResult()
        {
        }

        public VCResult(T value, bool succeeded)
        {
            Value = value;
            Succeeded = succeeded;
        }

        public bool Succeeded { get; }

        public T Value { get; }
    }

    public class VCPropertyChangedSource : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void ChangedProperty(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    public interface IVCResult<T>
    {
        bool Succeeded { get; }

        T Value { get; }
    }

    /// <summary>
    /// The host's dispatcher, handed to the viewlet; the viewlet calls none of its members.
    /// </summary>
    public interface IVCDispatcher
    {
    }
}
