/*
 * This page collects the source MySQL host, user name and password, lists the server's databases
 * and lets the user pick one. Setting UploadDataContext binds the page to the shared UploaderObj
 * and refills earlier entries. When a text box loses focus with all three fields filled, a worker
 * thread lists the databases. The result goes back to the UI thread through the Dispatcher to
 * BindDatabases. A successful listing locks the fields until Reset. OK checks binding validation
 * and moves to the destination page. Skip sets SkipMySQL and goes straight to the FTP page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using MySql.Data.MySqlClient;
using WordPressUploader.IxneTra.UploaderCore;

namespace WordPressUploader.Screens
{
    /// <summary>
    /// Interaction logic for MySQLSourceInfoPage.xaml
    /// </summary>
    public partial class MySQLSourceInfoPage : Page
    {
        #region Private Members
        /// <summary>
        /// This is the object that bindings, the database listing and later pages read credentials
        /// from.
        /// </summary>
        private UploaderObj DataObject { get; set; }
        private Thread workerThread;
        #endregion

        #region Public Properties
        /// <summary>
        /// This object holds all the data repository
        /// </summary>
        public UploaderObj UploadDataContext
        {
            get
            {
                return this.DataObject;
            }
            set
            {
                try
                {
                    this.DataObject = value;
                    // Making the object the DataContext lets the markup bindings read from and
                    // write to it.
                    this.DataContext = this.DataObject;
                    //Populate previous data
                    if (this.DataObject.MySQLSourceUsername != null)
                    {
                        // Fields are refilled only when a user name is stored. A null value throws
                        // here, and the exception is logged in the catch.
                        this.txtSourceHost.Text = this.DataObject.MySQLSourceHost;
                        this.txtSourceUsername.Text = this.DataObject.MySQLSourceUsername;
                        this.txtSourcePwd.Text = this.DataObject.MySQLSourcePassword;

                        this.cbSourceDatabase.IsEnabled = true;
                        this.cbSourceDatabase.SelectedValue = this.DataObject.MySQLSourceDatabase;
                    }
                }
                catch (Exception ex)
                {
                    IxneTra.UploaderCore.UploaderWorker.Log("log.txt", "MySQL Source Credentials: UploadDataContext Property", ex);
                }
            }
        }
        #endregion

        #region Constructor Methods
        public MySQLSourceInfoPage()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Local Methods
        public void SetNavigation(WPUParent parent)
        {
            this.HeaderControl.SetNavigation(parent);
        }

        /// <summary>
        /// Runs on the worker thread started from TextBoxes_LostFocus.
        /// </summary>
        private void StartConnectionThread()
        {
            try
            {
                // The databases are listed on this thread, so the window keeps repainting; the
                // task holds the list or the failure for BindDatabases.
                Task<DataView> databases = new Task<DataView>(() => IxneTra.UploaderCore.UploaderWorker.GetAllDatabases(this.DataObject, true));
                // A faulted task does not throw here. Its exception is kept until BindDatabases
                // reads the result, so it is reported there.
                databases.RunSynchronously();
                // Invoke blocks this thread until the UI thread has run the delegate, because
                // controls may only be touched on the UI thread.
                this.Dispatcher.Invoke(
                    new ProgressDelegate(delegate() //Anonymous method
                    {
                        // BusyProcess re-enables OK first. BindDatabases then sets OK's final
                        // state, so the order of these two calls matters.
                        this.BusyProcess(string.Empty, false);
                        this.BindDatabases(databases);

                        return true;
                    })
                );
            }
            catch (Exception ex)
            {
                IxneTra.UploaderCore.UploaderWorker.Log("log.txt", "MySQL Source Credentials: StartConnectionThread Function", ex);
            }
        }

        private void BusyProcess(string status, bool busy)
        {
            try
            {
                // The chained assignment sets all four IsEnabled values to !busy.
                this.txtSourceHost.IsEnabled =
                    this.txtSourcePwd.IsEnabled =
                        this.txtSourceUsername.IsEnabled =
                            this.btOK.IsEnabled = !busy;

                // The dimmed opacity shows that OK is disabled. The same pairing of disabled and
                // 0.5 is used throughout the page.
                this.btOK.Opacity = busy ? 0.5 : 1.0;

                this.lblProgress.Content = status;
                if (busy)
                {
                    this.lblProgress.Visibility = Visibility.Visible;
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                }
                else
                {
                    // Hidden keeps the label's layout space, so the page does not shift between
                    // states.
                    this.lblProgress.Visibility = Visibility.Hidden;
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                IxneTra.UploaderCore.UploaderWorker.Log("log.txt", "MySQL Source Credentials: BusyProcess Function", ex);
            }
        }

        public bool IsValid()
        {
            // Reads errors from whatever binding validation the markup attaches. With no failing
            // rule the page counts as valid.
            if(
                Validation.GetHasError(this.txtSourceUsername) ||
                Validation.GetHasError(this.txtSourcePwd) ||
                Validation.GetHasError(this.txtSourceHost) ||
                Validation.GetHasError(this.cbSourceDatabase)
                )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Signature of the anonymous method passed to Dispatcher.Invoke. Its return value is not
        /// used.
        /// </summary>
        private delegate bool ProgressDelegate();
        #endregion

        #region ControlEvents

        private void TextBoxes_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Entering source credentials clears an earlier skip.
                this.DataObject.SkipMySQL = false;

                //Update properties
                if (sender is TextBox)
                {
                    TextBox txtBox = (TextBox)sender;
                    BindingExpression bindingExpression = txtBox.GetBindingExpression(TextBox.TextProperty);
                    if (bindingExpression != null)
                    {
                        // Pushes the text into DataObject now, because GetAllDatabases reads the
                        // credentials from DataObject and not from the text boxes.
                        bindingExpression.UpdateSource();
                    }
                }

                // After a successful listing all three boxes are read-only, so leaving one does
                // not reconnect until Reset.
                if (!this.txtSourceUsername.IsReadOnly || !this.txtSourcePwd.IsReadOnly || !this.txtSourceHost.IsReadOnly)
                {
                    // All three must be non-blank. For example, host "localhost", user "root" and
                    // password "  " start no connection.
                    if (this.txtSourceHost.Text.Trim() != string.Empty && this.txtSourceUsername.Text.Trim() != string.Empty && this.txtSourcePwd.Text.Trim() != string.Empty)
                    {
                        this.BusyProcess("Please wait while we connect to MySQL Server Instance....", true);
                        workerThread = new Thread(new ThreadStart(this.StartConnectionThread));
                        workerThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                IxneTra.UploaderCore.UploaderWorker.Log("log.txt", "MySQL Source Credentials: TextBoxes_LostFocus Function", ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread through the Dispatcher call in StartConnectionThread.
        /// </summary>
        private void BindDatabases(Task<DataView> databases)
        {
            try
            {
                this.cbSourceDatabase.Items.Clear();
                // GetResult rethrows the task's own exception rather than an AggregateException,
                // so a MySqlException reaches its matching catch.
                DataView databaseList = databases.GetAwaiter().GetResult();
                // An empty list leaves the fields editable and OK disabled, so the user can
                // correct the credentials.
                if (databaseList.Count > 0)
                {
                    // Locks the credentials so the chosen database always matches the server that
                    // was listed.
                    this.txtSourceHost.IsReadOnly = true;
                    this.txtSourcePwd.IsReadOnly = true;
                    this.txtSourceUsername.IsReadOnly = true;

                    // Uses the "Database" column for both display and value, so SelectedValue is a
                    // database name. The setter compares MySQLSourceDatabase against that value.
                    this.cbSourceDatabase.DisplayMemberPath = "Database";
                    this.cbSourceDatabase.SelectedValuePath = "Database";
                    this.cbSourceDatabase.ItemsSource = databaseList;
                    this.cbSourceDatabase.IsEnabled = true;

                    this.btReset.Visibility = Visibility.Visible;

                    this.btOK.IsEnabled = true;
                    this.btOK.Opacity = 1.0;
                }
                else
                {
                    this.cbSourceDatabase.ItemsSource = null;
                    this.cbSourceDatabase.IsEnabled = false;

                    this.btReset.Visibility = Visibility.Hidden;

                    this.btOK.IsEnabled = false;
                    this.btOK.Opacity = 0.5;
                }
            }
            catch (MySqlException ex)
            {
                // On failure the password box gets focus and OK stays disabled until the listing
                // succeeds.
                MessageBox.Show(ex.Message, "MySQL Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                this.txtSourcePwd.Focus();
                this.btReset.Visibility = Visibility.Hidden;
                this.btOK.IsEnabled = false;
                this.btOK.Opacity = 0.5;
                IxneTra.UploaderCore.UploaderWorker.Log("log.txt", "MySQL Source Credentials: BindDatabases Function (MySQL Exception)", ex);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.txtSourcePwd.Focus();
                this.btReset.Visibility = Visibility.Hidden;
                this.btOK.IsEnabled = false;
                this.btOK.Opacity = 0.5;
                IxneTra.UploaderCore.UploaderWorker.Log("log.txt", "MySQL Source Credentials: BindDatabases Function (General Exception)", ex);
            }
        }

        /// <summary>
        /// Navigation happens only when no bound control reports a validation error.
        /// </summary>
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            this.DataObject.SkipMySQL = false;
            if (this.IsValid())
            {
                //navigate
                MySQLDestInfoPage mySQLDestInfoPage = new MySQLDestInfoPage();
                // Replaces this page's content in the host's navigation service with the
                // destination page.
                this.NavigationService.Content = mySQLDestInfoPage;
            }
            else
            {
                MessageBox.Show("Please enter all the required details before proceeding further.", "Missing Fields", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears and unlocks everything so the user can enter new credentials.
        /// </summary>
        private void btReset_Click(object sender, RoutedEventArgs e)
        {
            this.DataObject.SkipMySQL = false;
            this.txtSourcePwd.Text = string.Empty;
            this.txtSourceHost.Text = string.Empty;
            this.txtSourceUsername.Text = string.Empty;
            this.txtSourceHost.IsReadOnly = false;
            this.txtSourcePwd.IsReadOnly = false;
            this.txtSourceUsername.IsReadOnly = false;

            this.cbSourceDatabase.ItemsSource = null;
            this.cbSourceDatabase.IsEnabled = false;
            this.btReset.Visibility = Visibility.Hidden;

            // DataObject is cleared directly as well as through the text boxes. Afterwards the
            // user name is an empty string, not null, so a later UploadDataContext set refills the
            // fields with empty values.
            this.DataObject.MySQLSourceHost = string.Empty;
            this.DataObject.MySQLSourcePassword = string.Empty;
            this.DataObject.MySQLSourceUsername = string.Empty;
            this.DataObject.MySQLSourceDatabase = string.Empty;
            this.btOK.IsEnabled = false;
            this.btOK.Opacity = 0.5;
        }

        private void cbSourceDatabase_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.DataObject.SkipMySQL = false;
            // OK follows the combo box's validation state alone. Its opacity mirrors the result.
            this.btOK.IsEnabled = !Validation.GetHasError(this.cbSourceDatabase);
            this.btOK.Opacity = this.btOK.IsEnabled ? 1.0 : 0.5;
        }

        private void btSkip_Click(object sender, RoutedEventArgs e)
        {
            // The flag tells later steps that the MySQL source was skipped. Navigation bypasses
            // the destination database page.
            this.DataObject.SkipMySQL = true;
            //navigate
            FTPInfoPage ftpInfoPage = new FTPInfoPage();
            this.NavigationService.Content = ftpInfoPage;
        }
        #endregion
    }
}
