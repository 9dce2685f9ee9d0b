/*
 * Three DataAnnotations validation attributes derived from RequiredAttribute. PathExistAttribute
 * requires a non-blank string and passes the trimmed path to CBPath.PathSpecificExist.
 * RangeVerificationAttribute checks numeric text against inclusive bounds. RequiredDependAttribute
 * applies the required check only when a dependent value equals a target value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using CYRORIO.TrayApp.TorbeRo.Base.IO;

namespace TorbeRo.Shared.DynamicProxies.Attributes
{
    [Obfuscation]
    public class PathExistAttribute : RequiredAttribute
    {
        public override bool IsValid(object value)
        {
            if (base.IsValid(value) == false)
            {
                return false;
            }
            var path = value as string;
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            return CBPath.PathSpecificExist(path.Trim());
        }

    }
    internal class RangeVerificationAttribute : RequiredAttribute
    {
        public int RangeMin { get; set; }
        public int RangeMax { get; set;  }

        public RangeVerificationAttribute(int rangeMin, int rangeMax)
        {
            RangeMax = rangeMax;
            RangeMin = rangeMin;
        }
        /// <summary>
        /// Only text that parses as an int is range-checked, so with bounds 1 to 10 "11" fails but
        /// "abc" or null passes. Overriding this method skips the inherited required check.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (int.TryParse((string)value, out int v))
            {
                if ((v < RangeMin) || (v > RangeMax))
                {
                    return new ValidationResult(ErrorMessageString);
                }
            }

            return ValidationResult.Success;
        }
    }

    [Obfuscation]
    internal class RequiredDependAttribute: RequiredAttribute, IDependAttribute
    {
        public string DependentProperty { get; set; }
        public object TargetValue { get; set; }
        public object DependPropertyValue { get; set; }

        public RequiredDependAttribute(string dependentProperty, object targetValue)
        {
            DependentProperty = dependentProperty;
            TargetValue = targetValue;
        }
        /// <summary>
        /// The named property is only checked for existence on the validated type, and a missing
        /// one gives an error formatted with its name. The compared value comes from
        /// DependPropertyValue, which must be assigned before validation because ToString is called
        /// on it. The required check runs only when the two values match case-insensitively as
        /// strings, so a TargetValue of true matches "True".
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var containerType = validationContext.ObjectType;
            var field = containerType.GetProperty(DependentProperty);
            if (field != null)
            {
                if (TargetValue == null)
                {
                    return new ValidationResult("TargetValue doesn't set");
                }
                if (DependPropertyValue.ToString().ToLower().Equals(TargetValue.ToString().ToLower()))
                {
                    ValidationResult result = base.IsValid(value, validationContext);
                    if ((result != null) && (!string.IsNullOrWhiteSpace(result.ErrorMessage)))
                    {
                        return new ValidationResult(result.ErrorMessage);
                    }
                }
            }
            else
            {
                return new ValidationResult(FormatErrorMessage(DependentProperty));
            }
            return ValidationResult.Success;
        }
    }
}
