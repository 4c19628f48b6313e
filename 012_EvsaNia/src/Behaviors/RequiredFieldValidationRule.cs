/*
 * Accepts every value and serves only as the rule object attached to errors raised through
 * Validation.MarkInvalid.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvsaNia.Behaviors
{
    public class RequiredFieldValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return ValidationResult.ValidResult;
        }
    }
}
