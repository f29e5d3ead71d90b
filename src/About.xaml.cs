/*
 * The About window shows links and an OK button. Each link opens its address outside the
 * application. OK closes the window. Both link handlers run the same code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace WordPressUploader
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
	public partial class About : Window
	{
        #region Constructor Methods
        /// <summary>
        /// Builds the controls from the markup. It then sets up the shared header with a null
        /// parent and false.
        /// </summary>
        public About()
        {
            this.InitializeComponent();

            this.HeaderControl.SetNavigation(null, false);
        }
        #endregion

        #region Control Events
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the link's absolute URI rather than letting the hyperlink
            // navigate inside the window.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the request handled so no other handler acts on the same click.
            e.Handled = true;
        }

        private void Hyperlink1_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
