/*
 * A yes/no dialog whose constructor fills in the title and message text; the two buttons close it
 * and set DialogResult to false or true.
 */
using System.Windows;
using System.Windows.Controls;

namespace WordPressUploader.IxneTra.Presentation
{
    /// <summary>
    /// Interaction logic for WPUMessageBox.xaml
    /// </summary>
    public partial class WPUMessageBox : Window
    {
        public WPUMessageBox(string title, string message)
        {
            InitializeComponent();

            Title = title;
            // txtMessage is created by InitializeComponent, so this assignment must come after
            // that call.
            txtMessage.Text = message;
        }

        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns this value.
            DialogResult = false;
        }

        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
