/*
 * Page where the destination MySQL server details are entered and a database on that server is
 * chosen. When a text box loses focus, its text is copied into the shared UploaderObj. Once host,
 * user and password are all non-blank and the boxes are still editable, a thread starts that lists
 * the server's databases. The result comes back on the UI thread through BindDatabases, which
 * either fills the combo box and locks the boxes, or shows the error and keeps them editable.
 * Reset clears both the boxes and the destination settings, and OK moves to FTPInfoPage only when
 * no checked control has a validation error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using WordPressUploader.IxneTra.UploaderCore;
using WordPressUploader.Screens.UserControls;

namespace WordPressUploader.Screens
{
    /// <summary>
    /// Interaction logic for MySQLDestInfoPage.xaml
    /// </summary>
    public partial class MySQLDestInfoPage : Page
    {
        /// <summary>
        /// Holds only the most recently started connection thread; each qualifying focus loss
        /// starts a new one.
        /// </summary>
        Thread workerThread;

        UploaderObj DataObject { get; set; }

        public MySQLDestInfoPage()
        {
            InitializeComponent();
        }

        public UploaderObj UploadDataContext
        {
            get { return this.DataObject; }
            set
            {
                try
                {
                    this.DataObject = value;
                    // Making the object the DataContext lets the page's bindings, including their
                    // validation, read it.
                    this.DataContext = this.DataObject;
                    // When a destination username is already set (not null), the earlier host,
                    // user, password and database are put back and the combo is enabled. After
                    // Reset the values are empty strings, which still pass this null check.
                    if (DataObject.MySQLDestUsername != null)
                    {
                        this.txtDestHost.Text = DataObject.MySQLDestHost;
                        this.txtDestUsername.Text = DataObject.MySQLDestUsername;
                        this.txtDestPwd.Text = DataObject.MySQLDestPassword;
                        this.cbDestDatabase.IsEnabled = true;
                        this.cbDestDatabase.SelectedValue = DataObject.MySQLDestDatabase;
                    }
                }
                catch (Exception ex)
                {
                    UploaderWorker.Log("log.txt", "MySQL Destination Credentials: UploadDataContext Property", ex);
                }
            }
        }

        public void SetNavigation(WPUParent parent)
        {
            this.HeaderControl.SetNavigation(parent);
        }

        void StartConnectionThread()
        {
            try
            {
                // The database query runs on this worker thread and the task holds its list or its
                // failure; the delegate then runs on the UI thread through Dispatcher.Invoke.
                // Passing false makes GetAllDatabases connect with the destination credentials.
                Task<DataView> databases = new Task<DataView>(() => UploaderWorker.GetAllDatabases(DataObject, false));
                databases.RunSynchronously();
                ProgressDelegate delegateProgress = () =>
                {
                    BusyProcess(String.Empty, false);
                    BindDatabases(databases);
                    return true;
                };
                // Invoke blocks this worker thread until the UI delegate has run, so the busy
                // state is cleared and the list is bound before the thread ends.
                this.Dispatcher.Invoke(delegateProgress);
            }
            catch (Exception ex)
            {
                UploaderWorker.Log("log.txt", "MySQL Destination Credentials: StartConnectionThread Function", ex);
            }
        }

        /// <summary>
        /// When busy is true the credential boxes and OK are disabled and the status text is shown
        /// with a wait cursor; when false all of that is undone and the status is hidden.
        /// </summary>
        void BusyProcess(string status, bool busy)
        {
            this.txtDestHost.IsEnabled = !busy;
            this.txtDestPwd.IsEnabled = !busy;
            this.txtDestUsername.IsEnabled = !busy;
            this.btOK.IsEnabled = !busy;
            this.lblProgress.Content = status;
            if (busy)
            {
                this.lblProgress.Visibility = Visibility.Visible;
                this.Cursor = Cursors.Wait;
            }
            else
            {
                this.lblProgress.Visibility = Visibility.Hidden;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns false at the first of the three boxes or the combo that carries a WPF validation
        /// error.
        /// </summary>
        public bool IsValid()
        {
            if (Validation.GetHasError(txtDestUsername))
                return false;
            if (Validation.GetHasError(txtDestPwd))
                return false;
            if (Validation.GetHasError(txtDestHost))
                return false;
            if (Validation.GetHasError(cbDestDatabase))
                return false;
            return true;
        }

        private void TextBoxes_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox)
                {
                    TextBox source = (TextBox)sender;
                    // Pushes the box's text to its bound source now, so DataObject holds the new
                    // credentials before the connection thread reads them.
                    BindingExpression be = source.GetBindingExpression(TextBox.TextProperty);
                    if (be != null)
                    {
                        be.UpdateSource();
                    }
                }

                // After a successful listing all three boxes are read-only, so later focus losses
                // start no connection until Reset makes them editable again.
                if (!txtDestUsername.IsReadOnly || !txtDestPwd.IsReadOnly || !txtDestHost.IsReadOnly)
                {
                    // Because of Trim, a box holding only spaces counts as empty and starts
                    // nothing.
                    if (this.txtDestHost.Text.Trim() != string.Empty && this.txtDestUsername.Text.Trim() != string.Empty && this.txtDestPwd.Text.Trim() != string.Empty)
                    {
                        BusyProcess("Please wait while we connect to MySQL Server Instance....", true);
                        workerThread = new Thread(StartConnectionThread);
                        workerThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                UploaderWorker.Log("log.txt", "MySQL Destination Credentials: TextBoxes_LostFocus Function", ex);
            }
        }

        void BindDatabases(Task<DataView> databases)
        {
            try
            {
                cbDestDatabase.Items.Clear();
                // A failed query throws here.
                DataView databaseList = databases.GetAwaiter().GetResult();
                // With zero databases the combo is emptied and disabled and OK stays off, with no
                // message shown.
                if (databaseList.Count > 0)
                {
                    txtDestHost.IsReadOnly = true;
                    txtDestPwd.IsReadOnly = true;
                    txtDestUsername.IsReadOnly = true;
                    // SHOW DATABASES returns a single column named Database. It serves as both the
                    // shown text and the SelectedValue, which UploadDataContext later sets by
                    // name.
                    cbDestDatabase.DisplayMemberPath = "Database";
                    cbDestDatabase.SelectedValuePath = "Database";
                    cbDestDatabase.ItemsSource = databaseList;
                    cbDestDatabase.IsEnabled = true;
                    btReset.Visibility = Visibility.Visible;
                    btOK.IsEnabled = true;
                }
                else
                {
                    cbDestDatabase.ItemsSource = null;
                    cbDestDatabase.IsEnabled = false;
                    btReset.Visibility = Visibility.Hidden;
                    btOK.IsEnabled = false;
                }
            }
            catch (MySql.Data.MySqlClient.MySqlException ex)
            {
                // Focus goes back to the password box. The boxes stay editable on failure, so
                // correcting one and leaving it tries the connection again.
                MessageBox.Show(ex.Message, "MySQL Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                txtDestPwd.Focus();
                btReset.Visibility = Visibility.Hidden;
                btOK.IsEnabled = false;
                UploaderWorker.Log("log.txt", "MySQL Destination Credentials: BindDatabases Function (MySQL Exception)", ex);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtDestPwd.Focus();
                btReset.Visibility = Visibility.Hidden;
                btOK.IsEnabled = false;
                UploaderWorker.Log("log.txt", "MySQL Destination Credentials: BindDatabases Function (General Exception)", ex);
            }
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                FTPInfoPage page = new FTPInfoPage();
                this.NavigationService.Content = page;
            }
            else
            {
                MessageBox.Show("Please enter all the required details before proceeding further.", "Missing Fields", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears and unlocks the boxes and writes empty strings, not null, to the four destination
        /// settings. OK stays disabled until a new listing succeeds.
        /// </summary>
        private void btReset_Click(object sender, RoutedEventArgs e)
        {
            this.txtDestPwd.Text = string.Empty;
            this.txtDestHost.Text = string.Empty;
            this.txtDestUsername.Text = string.Empty;
            txtDestHost.IsReadOnly = false;
            txtDestPwd.IsReadOnly = false;
            txtDestUsername.IsReadOnly = false;
            cbDestDatabase.ItemsSource = null;
            cbDestDatabase.IsEnabled = false;
            btReset.Visibility = Visibility.Hidden;
            DataObject.MySQLDestHost = String.Empty;
            DataObject.MySQLDestPassword = String.Empty;
            DataObject.MySQLDestUsername = String.Empty;
            DataObject.MySQLDestDatabase = String.Empty;
            btOK.IsEnabled = false;
        }

        private void cbDestDatabase_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK follows the combo's validation state, so choosing any database without an error
            // enables it.
            btOK.IsEnabled = !Validation.GetHasError(cbDestDatabase);
        }

        /// <summary>
        /// Parameterless delegate type for Dispatcher.Invoke; the bool it returns is never read.
        /// </summary>
        delegate bool ProgressDelegate();
    }
}
