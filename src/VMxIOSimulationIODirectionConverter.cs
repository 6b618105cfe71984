/*
 * Maps an element's direction and current value to a control from the viewlet's resource
 * dictionary. Inputs get one control, and outputs get an active or an inactive one depending on
 * their value. Anything else gets null. ConvertBack isn't supported, so the binding works one way
 * only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    [ValueConversion(typeof(VMxIOSimulationElement), typeof(object))]
    public class VMxIOSimulationIODirectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ResourceDictionary resDict = new ResourceDictionary();
            // A new dictionary is loaded from the assembly's resources on every conversion, even
            // before the arguments are checked.
            resDict.Source = new Uri("/VMxIOSimulationViewlet;component/Resources/VMxIOSimulationResourceDictionary.xaml", UriKind.RelativeOrAbsolute);

            // Return null if the arguments are not valid.
            if (values == null || values.Length != 2)
                return null;

            // Return null if any required argument is missing.
            if((!(values[0] is VMxIODirection)) || (!(values[1] is bool)))
                return null;

            VMxIODirection vmxIODirection = (VMxIODirection)values[0];
            bool currentValueState = (bool)values[1];

            object returnValue = null;

            // Unknown matches no case, so the result stays null.
            switch (vmxIODirection)
            {
                case VMxIODirection.Input: returnValue = resDict["IODirectionInputControl"];
                    break;

                case VMxIODirection.Output: returnValue = resDict["IODirectionInactiveOutputControl"];
                    if (currentValueState) returnValue = resDict["IODirectionActiveOutputControl"];
                    break;
            }

            return returnValue;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
