using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace WordPressUploader.IxneTra.Validators
{
    /// <summary>
    /// Forces validation on a list of controls by pushing their bound values to the source.
    /// </summary>
    public class ValidationUtility
    {
        /// <summary>
        /// Only TextBox.Text and ComboBox.Text bindings are updated. Other control types, and
        /// controls with no binding, are ignored.
        /// </summary>
        public static void UpdateValidationDisplay(ArrayList list)
        {
            //Loop through ArrayList
            foreach (Control ctr in list)
            {
                //First check if it's type TextBox
                if (ctr is TextBox)
                {
                    //Cast Control to TextBox
                    TextBox tb = (TextBox)ctr;
                    //Get bind expression
                    BindingExpression be = tb.GetBindingExpression(TextBox.TextProperty);
                    //Validate null
                    if (be != null)
                    {
                        //Update data source, updating data source does validation and put it's in the class we want load it up for display
                        be.UpdateSource();
                    }
                }
                else if (ctr is ComboBox)
                {
                    //Cast Control to ComboBox
                    ComboBox cb = (ComboBox)ctr;
                    //Get bind expression
                    BindingExpression be = cb.GetBindingExpression(ComboBox.TextProperty);
                    //Validate null
                    if (be != null)
                    {
                        //Update data source, updating data source does validation and put it's in the class we want load it up for display
                        be.UpdateSource();
                    }
                }
            }
        }
    }


}
