using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// One row of the IO table: a user-typed address, its validation errors, the resolved station
    /// identity and the live bit value.
    /// </summary>
    public class VMxIOSimulationElement : IVMxIOSimulationElement, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();
        private IVMxIOOAElementIdentity _identity;

        private VMxIODirection _direction;
        private bool _currentValue;
        private string _comment;
        private string _symbol;
        private string _displaySymbol;
        private int _dictionaryId;

        public event PropertyChangedEventHandler PropertyChanged;

        #region private methods and functions

        /// <summary>
        /// Helper function to call INotifyPropertyChanged events on other properties which have been changed during
        /// setting values
        /// </summary>
        /// <param name="propertyChanged"></param>
        protected void ChangedProperty([CallerMemberName] string propertyChanged = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyChanged));
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public bool HasErrors => (_validationErrors.Count > 0);

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
            {
                return null;
            }
            else
            {
                return _validationErrors[propertyName];
            }
        }

        #endregion // helper functions

        #region properties

        /// <summary>
        /// The PLC address which will be provided by the user as a string
        /// </summary>
        public string DisplaySymbol
        {
            get
            {
                return _displaySymbol;
            }
            set
            {
                if (_displaySymbol != value)
                {
                    // Marked uninitialized until a new identity is read for the changed address.
                    IsInitialized = false;
                    _displaySymbol = value;
                    ChangedProperty();
                    // Validation, direction and identity lookup run asynchronously; failures land
                    // in ErrorHandler instead of being thrown to the binding.
                    SUTask.FireAndForgetSafeAsync(OnDisplaySymbolChangedAsync(), ErrorHandler);
                }
            }
        }

        /// <summary>
        /// The direction of the current OA element (in or out signal)
        /// </summary>
        public VMxIODirection Direction
        {
            get
            {
                return _direction;
            }
            private set
            {
                if (_direction != value)
                {
                    _direction = value;
                    ChangedProperty();
                }
            }
        }

        /// <summary>
        /// The user defined comment.
        /// </summary>
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                ChangedProperty();
            }
        }

        /// <summary>
        /// True if the signal input/output is currently set to true.
        /// </summary>
        public bool CurrentValue
        {
            get
            {
                return _currentValue;
            }
            set
            {
                if (_currentValue != value)
                {
                    _currentValue = value;
                    ChangedProperty();
                }
            }
        }

        /// <summary>
        /// True if all values have been read from the OA station.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// The ID of the current element if identity could be read and there were no errors during setting address.
        /// </summary>
        public uint ID
        {
            get
            {
                // Yields 0 whenever the address is empty, invalid or unresolved, so 0 means no
                // usable element.
                return (!HasErrors && !string.IsNullOrWhiteSpace(DisplaySymbol) && _identity != null) ? _identity.ID : 0u;
            }
        }

        public int DictionaryID
        {
            get
            {
                // Same rule as ID: 0 when the address is empty or invalid, otherwise the
                // registration result, which is -1 when no registration function is set.
                return (!HasErrors && !string.IsNullOrWhiteSpace(DisplaySymbol)) ? _dictionaryId : 0;
            }
        }

        /// <summary>
        /// Reference to current OA station
        /// Assumption: All IVMxIOSimulationElements use the same OA station.
        /// </summary>
        public IVMxIOOAStation OAStation { get; set; } = null;

        public Func<string, int> UpdateOutputRegistration { get; set; } = null;

        /// <summary>
        /// The SymbolName of the current OA element.
        /// </summary>
        public string SymbolName => _identity?.SymbolName;

        #endregion

        public VMxIOSimulationElement()
        {
        }

        /// <summary>
        /// Constructor the VMxIO class.
        /// </summary>
        /// <param name="oaStation">OA access station</param>
        /// <param name="comment">Comment to be set for the simulation element.</param>
        /// <param name="displaySymbol">Symbol to be set for the simulation element.</param>
        /// <param name="updateOutputRegistration">Function reference to update the output dictionary.</param>
        public VMxIOSimulationElement(IVMxIOOAStation oaStation, string comment, string displaySymbol, Func<string, int> updateOutputRegistration)
        {
            OAStation = oaStation ?? throw new ArgumentNullException(nameof(oaStation));
            Comment = comment ?? string.Empty;
            UpdateOutputRegistration = updateOutputRegistration ?? throw new ArgumentNullException(nameof(updateOutputRegistration));

            DisplaySymbol = displaySymbol ?? string.Empty;
        }

        public override string ToString()
        {
            return string.Format("VMxIOSimulationElement: Symbol={0}, Comment={1}, Value={2}", _symbol, Comment, CurrentValue);
        }

        /// <summary>
        /// This function will set a symbol value to the OA station.
        /// In principle it inserts a job.
        /// The return value will be false in case of any error.
        /// </summary>
        /// <returns>True if the set job was successful. Otherwise false</returns>
        public bool SetCurrentValueToOA()
        {
            // Only inputs are written; calling this for outputs or unknown directions reports
            // success with no effect.
            if (Direction != VMxIODirection.Input)
            {
                return true;
            }

            if (OAStation == null || _identity == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access station or identity!");
                return false;
            }

            // The value is stored first and only takes effect once a job for the identity is
            // inserted; both must succeed.
            if (!OAStation.SetValue(_identity, CurrentValue))
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Failed to set value for symbol {0}!", _symbol);
                return false;
            }

            if (!OAStation.InsertJob(_identity))
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Failed to insert job {0}!", _symbol);
                return false;
            }

            VCTracer.Text(SLBTraceLevelProvider.T1(), "Value for symbol {0} has been set to {1}!", _symbol, CurrentValue.ToString());
            return true;
        }

        /// <summary>
        /// This function receives the current value for the symbol via OA access.
        /// The return value will be false in case of any error.
        /// </summary>
        /// <returns>True if the reading was successful. Otherwise false.</returns>
        public bool UpdateOutputValue()
        {
            // Only outputs are read back; other directions report success without touching
            // CurrentValue.
            if (Direction != VMxIODirection.Output)
            {
                return true;
            }

            if (OAStation == null || _identity == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access oastation or Identity!");
                return false;
            }

            IVCResult<bool> currentValue = OAStation.GetValue<bool>(_identity);
            if (!currentValue.Succeeded)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "Can't read value for {0}!", _symbol);
                return false;
            }

            CurrentValue = currentValue.Value;
            return true;
        }

        /// <summary>
        /// Handler if symbol is changed. Assumption: The symbol string is also checked by the middleware!
        /// </summary>
        private async Task OnDisplaySymbolChangedAsync()
        {
            // Order matters: direction depends on the validation errors, and the symbol is only
            // rebuilt once both are known.
            await ValidateDisplaySymbolAsync().ConfigureAwait(true);

            await Task.Run(() =>
            {
                UpdateDirection();
            }).ConfigureAwait(true);

            if (!HasErrors && !string.IsNullOrWhiteSpace(DisplaySymbol))
            {
                // Example: a display symbol of "%Q16.4" becomes the station symbol "PLC.%Q16.4".
                string newSymbol = VMxIOSimulationDefinition.VMxIOSimulationPlcSymbolPrefix + DisplaySymbol;
                // Re-entering the same address does not repeat the identity lookup or output
                // registration.
                if (newSymbol != _symbol)
                {
                    _symbol = newSymbol;
                    OnSymbolChanged();
                }
            }
        }

        /// <summary>
        /// Check if name string is valid.
        /// Display a tool tip if name string is not valid.
        /// </summary>
        private async Task ValidateDisplaySymbolAsync()
        {
            ICollection<string> validationErrors = null;
            // The pattern match runs off the calling thread; a timeout or bad pattern counts as
            // invalid without adding an error text. The errors are changed back on the calling
            // context, where the UI reads them.
            if (!await Task.Run(() =>
            {
                return GetDisplaySymbolError(DisplaySymbol, out validationErrors);

            }).ConfigureAwait(true))
            {
                // An invalid result with an empty error list still stores the key, so HasErrors
                // becomes true.
                _validationErrors["DisplaySymbol"] = validationErrors;
                RaiseErrorsChanged("DisplaySymbol");
            }
            else if (_validationErrors.ContainsKey("DisplaySymbol"))
            {
                _validationErrors.Remove("DisplaySymbol");
                RaiseErrorsChanged("DisplaySymbol");
            }
        }

        /// <summary>
        /// This function receives the identity information for a given symbol via OA access.
        /// The return value will be false in case of any error.
        /// </summary>
        /// <returns>True if the reading was successful. Otherwise false.</returns>
        private bool UpdateOAIdentity()
        {
            if (OAStation == null)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access oa station!");
                return false;
            }

            // Needs a valid, non-blank symbol; on a failed read the old identity is cleared, so
            // later reads and writes fail until a new symbol resolves.
            if (HasErrors || string.IsNullOrWhiteSpace(_symbol))
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid Symbol");
                return false;
            }

            IVCResult<IVMxIOOAElementIdentity> result = OAStation.ReadIdentity(_symbol);
            if (!result.Succeeded)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read identity information!");
                _identity = null;
                return false;
            }
            IsInitialized = true;
            _identity = result.Value;
            return true;
        }

        /// <summary>
        /// Handler if a symbol is changed.
        /// </summary>
        private void OnSymbolChanged()
        {
            VCTracer.Text(SLBTraceLevelProvider.T1(), "Symbol changed to {0}", _symbol);

            if (HasErrors)
            {
                VCTracer.Trace(SLBTraceLevelProvider.Err(), "Symbol not valid!");
                return;
            }

            // Only an output with a resolved identity keeps a read value; every other case shows
            // false.
            if (UpdateOAIdentity() && Direction == VMxIODirection.Output)
            {
                if (!UpdateOutputValue())
                {
                    VCTracer.Trace(SLBTraceLevelProvider.Err(), "Can't update current value!");
                    return;
                }
            }
            else
            {
                CurrentValue = false; // reset since no further actions
                ChangedProperty(nameof(CurrentValue));
            }

            if (VMxIODirection.Output != Direction)
            {
                return; // nothing else to do
            }
            // Registration for output elements runs only when the identity and the value were read
            // above; the result is -1 when the identity is unknown or no registration function is set.
            _dictionaryId = _identity == null ? -1 : UpdateOutputRegistration?.Invoke(_identity.SymbolName) ?? -1;
        }

        /// <summary>
        /// This function will check the display symbol. If it could be checked, the direction of the IO element will be set.
        /// Otherwise an invalid direction.
        /// </summary>
        private void UpdateDirection()
        {
            // The length check guards the index below; for example "%Q16.4" has the direction
            // letter at index 1.
            if (string.IsNullOrWhiteSpace(DisplaySymbol) || HasErrors || DisplaySymbol.Length < 2)
            {
                Direction = VMxIODirection.Unknown;
                return;
            }

            char directionMarker = DisplaySymbol[1];

            switch (directionMarker)
            {
                // Both marker letter sets are accepted, matching the character class in the
                // address pattern.
                case 'Q':
                case 'A':
                    Direction = VMxIODirection.Output;
                    break;

                case 'I':
                case 'E':
                    Direction = VMxIODirection.Input;
                    break;

                default:
                    VCTracer.Text(SLBTraceLevelProvider.Err(), "Unknown marker {0}", directionMarker);
                    Direction = VMxIODirection.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Function checks an input string as a valid PLC symbol for the IO Simulation. If it is valid, it will return true
        /// If not false will be returned and a collection with error texts will be returned.
        /// </summary>
        /// <param name="expression"> string which will be chacked</param>
        /// <param name="validationErrors">collection with strings of error messages</param>
        /// <returns>True/False</returns>
        private bool GetDisplaySymbolError(string expression, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();
            if (string.IsNullOrEmpty(expression))
            {
                // An empty address counts as valid so a new row can stay blank without an error
                // tooltip.
                return true;
            }

            Match match;
            try
            {
                match = Regex.Match(expression, VMxIOSimulationDefinition.VMxIOSimulationRegExprCheckString);
            }
            catch (ArgumentException ex)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());
                return false;
            }
            catch (RegexMatchTimeoutException ex)
            {
                VCTracer.Text(SLBTraceLevelProvider.Err(), "RegexMatchTimeoutException: {0}", ex.ToString());
                return false;
            }

            if (!match.Success)
            {
                validationErrors.Add(VMxIOSimulationDefinition.VMxIOSimulationToolTipText);
            }

            return validationErrors.Count == 0;
        }

        /// <summary>
        /// Error handling for exception in async functions.
        /// </summary>
        /// <param name="ex"> catched exception</param>
        private void ErrorHandler(Exception ex)
        {
            VCTracer.Text(SLBTraceLevelProvider.Err(), "Catch Exception in Async Task: {0}", ex.ToString());
            // An existing validation error is kept rather than replaced by the internal error
            // text.
            if (_validationErrors.ContainsKey("DisplaySymbol"))
            {
                return;
            }

            _validationErrors["DisplaySymbol"] = new List<string>() { Resources.ToolTippInternalError };
            RaiseErrorsChanged("DisplaySymbol");
            // Recomputing the direction with an error present forces it to Unknown.
            UpdateDirection();
        }
    }
}
