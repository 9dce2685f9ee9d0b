using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace TorbeRo.Shared.DynamicProxies
{
    /// <summary>Reports the validation results of <see cref="ValidatingProxy"/> to WPF bindings.</summary>
    [Obfuscation]
    public class DataErrorInfoProxy : ValidatingProxy, IDataErrorInfo
    {
        public DataErrorInfoProxy(object proxiedObject) : base(proxiedObject) { }

        /// <summary>All error messages, one a line.</summary>
        public string Error => string.Join(Environment.NewLine, _validationResults.Values.SelectMany(results => results).Select(result => result.ErrorMessage));

        public string this[string columnName] => _validationResults.TryGetValue(columnName, out var results)
            ? string.Join(Environment.NewLine, results.Select(result => result.ErrorMessage))
            : string.Empty;

        protected void AddValidationResult(string propertyName, string errorMessage)
        {
            if (!_validationResults.TryGetValue(propertyName, out var results))
            {
                _validationResults.Add(propertyName, results = new Collection<ValidationResult>());
            }
            results.Add(new ValidationResult(errorMessage, new[] { propertyName }));
        }
    }
}
