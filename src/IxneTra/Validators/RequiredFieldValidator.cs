/*
 * WPF validation rule that fails with ErrorMessage when the value is null or its string form is
 * empty or only whitespace; anything else passes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace WordPressUploader.IxneTra.Validators
{
    public class RequiredFieldValidator : ValidationRule
    {
        public string ErrorMessage
        {
            get;
            set;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult valResult = new ValidationResult(true, null);
            // Any object is judged by its ToString text, so a non-string value passes unless that
            // text is blank.
            if ((value == null) || (value.ToString() == string.Empty) || (value.ToString().Trim() == ""))
            {
                valResult = new ValidationResult(false, ErrorMessage);

            }
            return valResult;
        }

    }
}
