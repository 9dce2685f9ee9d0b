using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using TorbeRo.Shared.DynamicProxies.Attributes;

namespace TorbeRo.Shared.DynamicProxies
{
    /// <summary>
    /// The <see cref="EditableProxy">proxy</see> that provides object validation
    /// </summary>
    //ReSharper disable once HollowTypeName
    [Obfuscation]
    public class ValidatingProxy : EditableProxy
    {
        #region Protected Fields
        /// <summary>
        /// The validation results for validated object properties
        /// </summary>
        protected Dictionary<string, Collection<ValidationResult>> _validationResults = new Dictionary<string, Collection<ValidationResult>>();
        #endregion


        #region Protected Methods
        /// <summary>
        /// Sets a property on the proxied object with object validation
        /// </summary>
        /// <param name="propertyName">The name of the property to set</param>
        /// <param name="value">The value of the specified property</param>
        protected override void SetMember(string propertyName, object value)
        {
            // Validation only records results; the value is stored even when it fails.
            if (ValidateOnChange)
            {
                Validate(propertyName, value);
            }
            base.SetMember(propertyName, value);
        }

        /// <summary>
        /// Gets the property's validation attributes
        /// </summary>
        /// <param name="propertyInfo">The information about the property to get validation attributes for</param>
        /// <returns>The collection validation attributes for specified property</returns>
        protected virtual IEnumerable<ValidationAttribute> GetValidationAttributes(PropertyInfo propertyInfo)
        {
            var validationAttributes = new List<ValidationAttribute>();
            // Attributes inherited from base declarations count too, since inherit is true.
            foreach (var attribute in propertyInfo.GetCustomAttributes(typeof(ValidationAttribute), true))
            {
                validationAttributes.Add((ValidationAttribute)attribute);
            }
            return validationAttributes;
        }
        
        /// <summary>
        /// Validates the specified property to the specified value
        /// </summary>
        /// <param name="propertyInfo">The information about property to validate</param>
        /// <param name="value">The value for the property to validate against</param>
        /// <returns>A value indicating whether the property value is valid of not</returns>
        protected virtual bool Validate(PropertyInfo propertyInfo, object value)
        {
            var validationAttributes = GetValidationAttributes(propertyInfo);

            // A property without attributes is reported valid, and any entry already stored for it
            // is left as it is.
            if (!validationAttributes.Any())
            {
                return true;
            }

            foreach (var attribute in validationAttributes)
            {
                //NOTE: for the DependentValue validation attribute we are getting the dependent property values
                // - otherwise we don't have any other option to easily have updated the attribute value
                var dependAttribute = attribute as IDependAttribute;
                // The attribute instance carries the dependent property's value, so it is
                // refreshed with the current value just before validating.
                if (dependAttribute != null)
                {
                    object propetyValue;
                    TryGetMember(dependAttribute.DependentProperty, out propetyValue);
                    dependAttribute.DependPropertyValue = propetyValue;
                }
            }

            // The context instance is the proxied object, not the proxy. Attributes that inspect
            // it see the object's stored values, not values staged during an edit.
            var context = new ValidationContext(ProxiedObject, null, null);
            var results = new Collection<ValidationResult>();

            // Only the listed attributes are checked, and results collects every failure.
            var valid = Validator.TryValidateValue(value, context, results, validationAttributes);

            // Passing removes the property's entry, and HasErrors counts entries.
            if (valid)
            { 
                // removing the property validation from results collection
                if (_validationResults.ContainsKey(propertyInfo.Name))
                {
                    _validationResults.Remove(propertyInfo.Name);
                    return valid;
                }
            }
            else
            {
                // if the property already has validation results
                // - we replace them with the new results
                if (_validationResults.ContainsKey(propertyInfo.Name))
                {
                    // New results replace the old ones rather than being merged with them.
                    _validationResults[propertyInfo.Name] = results;
                    return valid;
                }

                // otherwise we are adding this result to validation results collection
                _validationResults.Add(propertyInfo.Name, results);
            }
            return valid;
        }

        /// <summary>
        /// Validates the specified property with specified value
        /// </summary>
        /// <param name="propertyName">The name of the proeprty to validate</param>
        /// <param name="value">The value of the property to validate against</param>
        /// <returns>A value indicating whether the property value is valid of not</returns>
        protected virtual bool Validate(string propertyName, object value)
        {
            return Validate(GetPropertyInfo(propertyName), value);
        }
        #endregion
        
        #region Constructors
        /// <summary>
        /// Constructs a new ValidatingProxy class
        /// </summary>
        public ValidatingProxy()
        {
            // Validation on change is on unless a caller switches it off.
            ValidateOnChange = true;
        }
        
        /// <summary>
        /// Constructs a new ValidatingProxy class proxing the specified <see cref="object"/>
        /// </summary>
        /// <param name="proxiedObject">The object to be proxied by the <see cref="ValidatingProxy"/></param>
        public ValidatingProxy(object proxiedObject)
            : base(proxiedObject)
        {
            ValidateOnChange = true;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Validates the specified property
        /// </summary>
        /// <param name="propertyInfo">The information about property to validte</param>
        /// <returns>A value indicating whether the property value is valid of not</returns>
        public virtual bool Validate(PropertyInfo propertyInfo)
        {
            // This reads through GetMember, so during an edit the staged value is what gets
            // validated.
            return Validate(propertyInfo, GetMember(propertyInfo.Name));
        }

        /// <summary>
        /// Validates the specified property
        /// </summary>
        /// <param name="propertyName">The name of the property to validate</param>
        /// <returns>A value indicating whether the property value is valid of not</returns>
        public virtual bool Validate(string propertyName)
        {
            return Validate(GetPropertyInfo(propertyName));
        }

        /// <summary>
        /// Validates the entire object
        /// </summary>
        /// <returns>A value indicating whether the entire object is valid of not</returns>
        public virtual bool Validate()
        {
            // Only public properties of the proxied object's type that carry validation attributes
            // are checked.
            var properties = ProxiedObject.GetType().GetProperties().Where(pi => pi.GetCustomAttributes(typeof(ValidationAttribute), true).Length > 0);
            var res = true;
            foreach (var propertyInfo in properties)
            {
                // &= is used rather than && so every property is validated and all errors are
                // recorded, even after the first failure.
                res &= Validate(propertyInfo);
            }
            return res;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets whether object should be revalidated after every property changing
        /// </summary>
        public bool ValidateOnChange { get; set; }

        /// <summary>
        /// Gets a value indicating whether validated object has the validation errors
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // Any entry counts as an error, including entries added by subclasses.
                return _validationResults.Count > 0;
            }
        }
        #endregion                
    }
}
