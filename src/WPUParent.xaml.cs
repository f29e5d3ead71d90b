/*
 * Hosts the wizard pages in a navigation window and carries one UploaderObj between them. When a
 * page is shown, Navigated hands it the shared object and this window for navigation. When a page
 * is left, Navigating copies the page's object back and cancels the move if the page is invalid
 * and its section is not skipped. Closing the window while on the FTP page first calls that page's
 * EndThread.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WordPressUploader.IxneTra.Presentation;
using WordPressUploader.IxneTra.UploaderCore;
using WordPressUploader.Screens;

namespace WordPressUploader
{
    /// <summary>
    /// Interaction logic for WPUParent.xaml
    /// </summary>
    public partial class WPUParent : NavigationWindow
    {
        /// <summary>
        /// The wizard's single data object. It is replaced by the UploadDataContext of the page
        /// being left, so edits carry forward to the next page.
        /// </summary>
        UploaderObj currentDataObject;
        public WPUParent()
        {
            InitializeComponent();
            currentDataObject = new UploaderObj();
            DropShadowWindow.DropShadowToWindow(this);
        }

        private void NavigationWindow_Closing(object sender, CancelEventArgs e)
        {
            Page currentPage = Content as Page;
            if (currentPage is FTPInfoPage)
            {
                ((FTPInfoPage)currentPage).EndThread();
            }
        }

        private void NavigationWindow_Navigated(object sender, NavigationEventArgs e)
        {
            // Content is already the new page here, so it receives the object as updated by the
            // page just left.
            if (Content is FTPInfoPage)
            {
                FTPInfoPage currentPage = (FTPInfoPage)Content;

                currentPage.UploadDataContext = currentDataObject;
                currentPage.SetNavigation(this);
            }
            else if (Content is MySQLSourceInfoPage)
            {
                MySQLSourceInfoPage currentPage = (MySQLSourceInfoPage)Content;

                currentPage.UploadDataContext = currentDataObject;
                currentPage.SetNavigation(this);
            }
            else if (Content is MySQLDestInfoPage)
            {
                MySQLDestInfoPage currentPage = (MySQLDestInfoPage)Content;
                currentPage.UploadDataContext = currentDataObject;
                currentPage.SetNavigation(this);

            }
        }

        private void NavigationWindow_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Content is still the page being left. The check ignores direction, so invalid fields
            // block Back as well as Next.
            if (Content is FTPInfoPage)
            {
                FTPInfoPage currentPage = (FTPInfoPage)Content;

                currentDataObject = currentPage.UploadDataContext;

                // Skipping FTP lets invalid FTP fields through; setting e.Cancel keeps the user on
                // this page.
                if (!currentPage.IsValid() && !currentDataObject.SkipFTP)
                {
                    MessageBox.Show("Please enter all the required details before proceeding further.", "Missing Fields", MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                }
            }
            else if (Content is MySQLSourceInfoPage)
            {
                MySQLSourceInfoPage currentPage = (MySQLSourceInfoPage)Content;

                currentDataObject = currentPage.UploadDataContext;

                // Both MySQL pages are bypassed by the same SkipMySQL flag.
                if (!currentPage.IsValid() && !currentDataObject.SkipMySQL)
                {
                    MessageBox.Show("Please enter all the required details before proceeding further.", "Missing Fields", MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                }
            }
            else if (Content is MySQLDestInfoPage)
            {
                MySQLDestInfoPage currentPage = (MySQLDestInfoPage)Content;

                currentDataObject = currentPage.UploadDataContext;

                if (!currentPage.IsValid() && !currentDataObject.SkipMySQL)
                {
                    MessageBox.Show("Please enter all the required details before proceeding further.", "Missing Fields", MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                }
            }
        }

    }
}
