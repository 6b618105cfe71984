/*
 * Blocks a row edit whose simulation element has an Unknown direction; the validated value is
 * taken as the row's binding group, and only its first item is checked.
 */
using System.Windows.Controls;


namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    public class VMxIOSimulationElementValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var bindingGroup = (System.Windows.Data.BindingGroup)value;
            if (null == bindingGroup)
            {
                // With no group to inspect, the edit counts as valid.
                return ValidationResult.ValidResult;
            }

            // only first one is used since only one element is displayed
            IVMxIOSimulationElement vmxSimElement = bindingGroup.Items[0] as IVMxIOSimulationElement;
            if (VMxIODirection.Unknown == vmxSimElement.Direction)
            {
                return new ValidationResult(false, "Invalid direction!");
            }
            return ValidationResult.ValidResult;
        }
    }
}
