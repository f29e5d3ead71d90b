using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WordPressUploader.IxneTra.UploaderCore;
using WordPressUploader.Screens;
using WordPressUploader.IxneTra.Presentation;
using System.Windows.Threading;
using MySql.Data.MySqlClient;
using System.Windows.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Security.Cryptography;
using Microsoft.Win32;




namespace WordPressUploader.Screens
{
    /// <summary>
    /// Interaction logic for FTPInfoPage.xaml
    /// </summary>
    public partial class FTPInfoPage : Page
    {

        /// <summary>
        /// Set by btOK_Click for each check. EndThread aborts it only if it is still alive.
        /// </summary>
        Thread workerThread;

        private delegate bool ProgressDelegate();

        WPUParent parent;

        #region "Concrete Attributes"

        /// <summary>
        /// Backing store for UploadDataContext. The handlers read it directly, so it must be
        /// assigned before SetNavigation or any event handler runs.
        /// </summary>
        private WordPressUploader.IxneTra.UploaderCore.UploaderObj DataObject { get; set; }

        public WordPressUploader.IxneTra.UploaderCore.UploaderObj UploadDataContext
        {
            get { return DataObject; }
            set
            {
                // This also becomes the page's DataContext, so the XAML bindings
                // (FTPLocalDirectory, FTPRemoteHost, FTPPassword and the rest) target the same
                // object the handlers read and write.
                DataObject = value;
                this.DataContext = DataObject;
            }
        } 

        #endregion

        public FTPInfoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Links the window with a navigation window to enable navigation to occur
        /// </summary>
        /// <param name="parent"></param>
        public void SetNavigation(WPUParent parent)
        {
            // Set navigation for the user control
            this.parent = parent;
            HeaderControl.SetNavigation(parent);

            // Skip is offered only when SkipMySQL is false.
            btSkip.Visibility = DataObject.SkipMySQL? Visibility.Hidden : Visibility.Visible;

            // PasswordBox.Password cannot be bound, so the stored password is copied into both the
            // hidden bound TextBox and the PasswordBox by hand.
            txtFTPPassword.Text = DataObject.FTPPassword;
            pwdPassword.Password = DataObject.FTPPassword;

        } // SetNavigation

        #region "Validation"

        /// <summary>
        /// Runs on workerThread, which checks the FTP login, and does the rest through
        /// Dispatcher.Invoke. The message boxes, the window switch and BusyProcess touch elements
        /// owned by the UI thread. Invoke blocks this thread until the delegate returns.
        /// </summary>
        private void StartConnectionThread()
        {
            try
            {
                bool result = UploaderWorker.IsFTPConnectionLive(DataObject);

                ProgressDelegate ProgressDelegateObj = delegate()
                {

                    // The checks run in order, the FTP login first and then the WordPress
                    // folder. The wizard is hidden and the transfer window shown only when both
                    // pass.
                    if (!result)
                    {
                        System.Windows.MessageBox.Show("Couldn't connect to FTP. Please make sure that you have entered the correct credentials", "Couldn't Connect to FTP", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (!UploaderWorker.isValidWordpress(UploadDataContext))
                    {
                        System.Windows.MessageBox.Show("The website that you are trying to move doesn't appear to be a valid Wordpress website. Please select a valid Wordpress website.", "Invalid Wordpress Website", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        parent.Hide();
                        WorkerWindow workerWindow = new WorkerWindow(parent, DataObject);
                        workerWindow.Show();
                    }


                    // The form is re-enabled on every path, including after the transfer window
                    // has opened.
                    BusyProcess(string.Empty, false);
                    return true;

                };

                this.Dispatcher.Invoke(ProgressDelegateObj);
            }
                     
            
            catch (Exception e)
            {
                // Errors are written to log.txt, not shown to the user.
                UploaderWorker.Log("log.txt", "FTP Destination Details: UploadDataContext Property", e);
            }
        }

        /// <summary>
        /// Toggles UI processing visual aid while waiting for a function/process to complete
        /// </summary>
        /// <param name="status"></param>
        /// <param name="busy"></param>
        private void BusyProcess(string status, bool busy)
        {
            // When busy is true, the inputs and OK are disabled and status is shown with a wait
            // cursor. When busy is false, they are restored and the label is hidden.
            txtFTPDirectory.IsEnabled = !busy;
            txtRootFolder.IsEnabled = !busy;
            btRootFolder.IsEnabled = !busy;
            txtLocalAddress.IsEnabled = !busy;

            txtFTPHost.IsEnabled = !busy;
            pwdPassword.IsEnabled = !busy;
            txtFTPUsername.IsEnabled = !busy;
            ckFTPMode.IsEnabled = !busy;
            btOK.IsEnabled = !busy;

            lblWaiting.Content = status;

            if (busy)
            {
                lblWaiting.Visibility = System.Windows.Visibility.Visible;
                this.Cursor = System.Windows.Input.Cursors.Wait;
            }
            else
            {
                lblWaiting.Visibility = System.Windows.Visibility.Hidden;
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Validates the details entered by the user befoe it accepts the form
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
                       
            // Relies on the IDataErrorInfo errors from the ValidatesOnDataErrors bindings. A box
            // carries an error only after its binding has pushed a value to the source.
            if (Validation.GetHasError(txtRootFolder) || Validation.GetHasError(txtLocalAddress)
               || Validation.GetHasError(txtFTPHost) || Validation.GetHasError(txtFTPPassword)
               || Validation.GetHasError(txtFTPUsername))
            {
                return false;
            }
                       

           return true;
        } 

        #endregion
        
        #region "Event Handlers"

        /// <summary>
        /// If the text is entered in any of the textbox, reset any skip action variable
        /// check if the entered URL contains a protocol. If not, prefix http:// to the url
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxes_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any edit clears an earlier Skip choice.
                DataObject.SkipFTP = false;

                if (sender is TextBox)
                {
                    TextBox txtBox = (TextBox)sender;
                    BindingExpression be = txtBox.GetBindingExpression(TextBox.TextProperty);

                    if (be != null)
                    {
                        be.UpdateSource();
                    }

                    if (txtBox.Name == "txtLocalAddress" || txtBox.Name == "txtRemoteAddress")
                    {
                        if (txtBox.Text.Trim().Length > 7)
                        {
                            string protocol = txtBox.Text.Substring(0, 7).Trim();
                            if (protocol != string.Empty && protocol.IndexOf("http") < 0 && protocol.IndexOf("ftp") < 0)
                            {
                                txtBox.Text = "http://" + txtBox.Text;
                            }
                        }
                    }

                    if (txtBox.Name == "txtFTPHost")
                    {
                        string hostPattern = @"^ftp\.(?<host>(\S*))$";

                        // first check if the host name also has ftp. in front of it
                        string host = txtBox.Text.Trim();
                        Regex reHost = new Regex(hostPattern);
                        Match m = reHost.Match(host);

                        if (m.Success)
                        {
                            if (m.Groups.Count > 0 && m.Groups["host"].Captures.Count > 0)
                            {
                                host = "ftp://" + host;

                                txtBox.Text = host;
                            }
                        }
                        else
                        {

                            if (txtBox.Text.Trim() != string.Empty && !txtBox.Text.ToLower().StartsWith("ftp"))
                            {
                                txtBox.Text = "ftp://" + txtBox.Text.Trim();
                            }
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                UploaderWorker.Log("log.txt", "FTP Destination Details: TextBoxes_LostFocus Function", ex);
            }

        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataObject.SkipFTP = false;

                if (IsValid())
                {
                    // The form is disabled before the thread starts, so the values cannot change
                    // during the check. StartConnectionThread enables it again.
                    BusyProcess("Please wait while we are checking FTP connection status", true);

                    // Each click creates a new thread and overwrites the field, so EndThread
                    // reaches only the latest one.
                    workerThread = new Thread(new ThreadStart(StartConnectionThread));
                    workerThread.Start();

                }
                else
                {
                    System.Windows.MessageBox.Show("Please enter all the required details before proceeding further.", "Missing Fields", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                UploaderWorker.Log("log.txt", "FTP Destination Details: btOK_Click Function", ex);
            }
            
        }        

        private void btRootFolder_Click(object sender, RoutedEventArgs e)
        {
            DataObject.SkipFTP = false;

            // WPF on .NET 4 has no folder picker, so the Windows Forms dialog is used.
            System.Windows.Forms.FolderBrowserDialog fbdProject = new System.Windows.Forms.FolderBrowserDialog();

            System.Windows.Forms.DialogResult result = fbdProject.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                txtRootFolder.Text = fbdProject.SelectedPath;
            }

            // trigger manual data binding bc we are not leaving the control on a button_click event
            BindingExpression be = txtRootFolder.GetBindingExpression(TextBox.TextProperty);
            
            if (be != null)
            {

                be.UpdateSource();
            }
            

        } 

        #endregion

        public void EndThread()
        {
            try
            {

                // Does nothing when no check has started or the last one has finished.
                if (workerThread != null && workerThread.IsAlive)
                {
                    workerThread.Abort();
                }
            }
            catch (Exception ex)
            {
                UploaderWorker.Log("log.txt", "FTP Destination Details: EndThread Function", ex);
            }

        }

        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirrors every keystroke into the hidden bound TextBox, so FTPPassword and its
                // validation error stay current for IsValid.
                txtFTPPassword.Text = pwdPassword.Password;

                BindingExpression be = txtFTPPassword.GetBindingExpression(TextBox.TextProperty);

                if (be != null)
                {
                    be.UpdateSource();
                }

            }
            catch (Exception ex)
            {
                UploaderWorker.Log("log.txt", "FTP Destination Details: pwdPassword_PasswordChanged Function", ex);
            }

        }

        private void btSkip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the transfer window without the FTP and WordPress checks. Editing a box,
                // Browse or OK sets SkipFTP back to false.
                DataObject.SkipFTP = true;

                parent.Hide();
                WorkerWindow workerWindow = new WorkerWindow(parent, DataObject);
                workerWindow.Show();


            }
            catch (Exception ex)
            {
                UploaderWorker.Log("log.txt", "FTP Destination Details: btSkip_Click Function", ex);
            }
            
        }

        


    }


}
