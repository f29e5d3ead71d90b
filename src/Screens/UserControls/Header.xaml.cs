using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WordPressUploader.Screens.UserControls
{
    /// <summary>
    /// Interaction logic for Header.xaml
    /// </summary>
    public partial class Header : UserControl
    {
        WPUParent navigationWindow;

        public string Title
        {
            get
            {
                return lblScreenTitle.Content.ToString();
            }
            set
            {
                lblScreenTitle.Content = value;
            }        
        }

        public Header()
        {
            InitializeComponent();
        }

        #region "Functions"

        /// <summary>
        /// Link the user control with the navigation window such that this user control can 
        /// pass navigation to it and can also listen to navigation changes passed to it
        /// </summary>
        /// <param name="navigationWindow"></param>
        public void SetNavigation(WPUParent navigationWindow)
        {
            // Defaults to showing Close and About.
            this.SetNavigation(navigationWindow, true);
        }

        /// <summary>
        /// Link the user control with the navigation window such that this user control can 
        /// pass navigation to it and can also listen to navigation changes passed to it
        /// </summary>
        /// <param name="navigationWindow"></param>
        public void SetNavigation(WPUParent navigationWindow, bool showCloseButton)
        {
            // With no window, no button can act, so navigation, Close and About are hidden. The
            // previously stored window is kept.
            if (navigationWindow == null)
            {
                btNext.Visibility = System.Windows.Visibility.Hidden;
                btPrevious.Visibility = System.Windows.Visibility.Hidden;
                btClose.Visibility = System.Windows.Visibility.Hidden;
                btAboutUs.Visibility = btClose.Visibility;

                return;
            }


            // The buttons reflect CanGoForward and CanGoBack only at the time of the call.
            // Unavailable buttons are disabled and dimmed to 0.3 opacity, so this must be called
            // again after each navigation to refresh them.
            btNext.IsEnabled = navigationWindow.CanGoForward;
            btNext.Opacity = (navigationWindow.CanGoForward) ? 1 : 0.3;
            btNext.Cursor = (navigationWindow.CanGoForward) ? Cursors.Hand : Cursors.Arrow;

            btPrevious.IsEnabled = navigationWindow.CanGoBack;
            btPrevious.Opacity = (navigationWindow.CanGoBack) ? 1 : 0.3;
            btPrevious.Cursor = (navigationWindow.CanGoBack) ? Cursors.Hand : Cursors.Arrow;

            this.navigationWindow = navigationWindow;

            btClose.Visibility = (showCloseButton) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // About always follows Close's visibility.
            btAboutUs.Visibility = btClose.Visibility;
        } 

        /// <summary>
        /// Shows or hides the navigation buttons on the header
        /// </summary>
        /// <param name="show"></param>
        public void ShowNavigation(bool show)
        {   
            // Changes visibility only; the enabled state stays as SetNavigation left it.
            btNext.Visibility = (show) ? Visibility.Visible : Visibility.Hidden;
            btPrevious.Visibility = (show) ? Visibility.Visible : Visibility.Hidden;
        } 

        #endregion

        #region "Events"

        private void btPrevious_Click(object sender, RoutedEventArgs e)
        {
            navigationWindow.GoBack();

        }

        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            navigationWindow.GoForward();

        }


        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the whole application, not just this window.
            Application.Current.Shutdown();
        }

        private void windowHandle_MouseMove(object sender, MouseEventArgs e)
        {
            // The transparent background rectangle acts as a drag handle. DragMove works only
            // while the left button is down, hence this check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                windowHandle.ReleaseMouseCapture();
                Window.GetWindow(this).DragMove();
            }
        }

        private void btAboutUs_Click(object sender, RoutedEventArgs e)
        {
            About aboutUs = new About();
            // Setting Owner keeps the modal About dialog tied to the wizard window.
            aboutUs.Owner = navigationWindow;
            aboutUs.ShowDialog();

        } 

        #endregion


    }


}
