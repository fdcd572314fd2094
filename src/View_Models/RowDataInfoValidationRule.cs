/*
 * Row-level validation rule: joins the IDataErrorInfo.Error texts of the items in a binding group
 * into one failure message, such as the range errors of a CANFilter row.
 */
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using System.ComponentModel;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
{
    public class RowDataInfoValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Expects a BindingGroup, as when validating a whole row; any other value makes the
            // cast throw InvalidCastException.
            BindingGroup bindingGroup = (BindingGroup)value;

            StringBuilder errorMsg = null;
            foreach (object item in bindingGroup.Items)
            {
                IDataErrorInfo info = item as IDataErrorInfo;
                // Items without IDataErrorInfo or with an empty Error are skipped; the rest are
                // joined with ", ", so two failing items with texts A and B give "A, B".
                if (info != null && !string.IsNullOrEmpty(info.Error))
                {
                    if (errorMsg == null)
                        errorMsg = new StringBuilder();

                    errorMsg.Append((errorMsg.Length != 0 ? ", " : "") + info.Error);
                }
            }

            // A builder that was never created means no item reported an error, so the group is
            // valid.
            if (errorMsg != null)
                return new ValidationResult(false, errorMsg.ToString());

            return ValidationResult.ValidResult;
        }
    }
}
