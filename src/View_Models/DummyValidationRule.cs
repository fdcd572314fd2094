/*
 * Validation rule that accepts every value, returning ValidResult whatever is passed in.
 */
using System.Windows.Controls;
using System.Globalization;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
{
    public class DummyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return ValidationResult.ValidResult;
        }
    }
}
