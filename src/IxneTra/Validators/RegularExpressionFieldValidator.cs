/*
 * WPF validation rule that fails any blank input and otherwise requires ValidationExpression to
 * match, reporting ErrorMessage in both failure cases.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace WordPressUploader.IxneTra.Validators
{
    public class RegularExpressionFieldValidator : ValidationRule
    {


        public string ErrorMessage
        {
            get;
            set;
        }



        public string ValidationExpression
        {
            get;
            set;
        }



        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult valResult = new ValidationResult(true, null);
            Regex rgexObj = new Regex(this.ValidationExpression);
            // Whitespace-only text also fails, before the pattern is tried.
            if ((value == null) || (value.ToString() == string.Empty)||(value.ToString().Trim()=="")
                )
            {

                valResult = new ValidationResult(false, this.ErrorMessage);

            }
            else
            {

                // Match succeeds on a hit anywhere in the text, so an unanchored pattern like \d+
                // accepts "abc1"; ^ and $ are needed to make the whole value match.
                if (!rgexObj.Match(value.ToString()).Success)
                {

                    valResult = new ValidationResult(false, this.ErrorMessage);

                }
            }


            return valResult;

        }

    }
}
