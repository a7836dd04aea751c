/*
 * Lets the user pick a local folder, share it over the network under a chosen name, and grant
 * listed contacts read or full-control rights on it, or change or remove an existing share. A
 * change of folder path queues LoadShareNames on a thread-pool thread. That method fills
 * m_userAssociationTable and the share name combo box on the UI thread, and selecting a name then
 * ticks that share's users in the contacts grid. The Share and Unshare buttons validate the inputs
 * and run the Win32ShareWrapper call through an asynchronous delegate while a modal WaitForm is
 * shown. They collect the results with EndInvoke and update the table, the combo box and the UNC
 * path box. Contacts come from ContactManager through a BackgroundWorker, and control updates made
 * from worker threads go through Invoke-based setters.
 */
using System;
using System.IO;
using System.Management;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;


namespace EasyShare
{
    /// <summary>
    /// Form for setting NTFS permissions for the given folder
    /// </summary>
    public class EasyShareForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Contact store shared by the worker-thread contact load, the thread-pool share count
        /// updates and ManageContactsForm, which receives this same instance.
        /// </summary>
        private ContactManager m_objContactManager = new ContactManager();
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox FolderPathTextBox;
        private System.Windows.Forms.Button FolderBrowseButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox ShareDescriptionTextBox;
        private System.Windows.Forms.GroupBox ShareDetailsGroupBox;
        private System.Windows.Forms.GroupBox PermissionsGroupBox;
        /// <summary>
        /// Cells are looked up by the column Name strings "SelectColumn", "AliasColumn",
        /// "NameColumn", "ReadColumn" and "FullControlColumn", so renaming a column in the designer
        /// makes those lookups throw at run time.
        /// </summary>
        private System.Windows.Forms.DataGridView ContactsDataGrid;
        private System.Windows.Forms.Button ShareButton;
        private System.Windows.Forms.Button RemoveButton;
        /// <summary>
        /// Runs LoadContacts off the UI thread. It is started on Load and from the Reload link,
        /// which first checks IsBusy because RunWorkerAsync throws InvalidOperationException while
        /// a run is in progress.
        /// </summary>
        private System.ComponentModel.BackgroundWorker ContactsLoadWorkerThread;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
        private System.Windows.Forms.ContextMenuStrip ContactGridContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.LinkLabel ReloadContactsLinkLabel;
        private System.Windows.Forms.LinkLabel ManageContactsLinkLabel;
        private System.Windows.Forms.DataGridViewCheckBoxColumn SelectColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn AliasColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn NameColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ReadColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn FullControlColumn;
        private System.Windows.Forms.LinkLabel AboutLinkLabel;
        private System.Windows.Forms.ToolStripMenuItem checkContactsToolStripMenuItem;
        private System.Windows.Forms.TextBox ShareUNCPathTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.LinkLabel CopySharePathToClipboardLinkLabel;
        private System.ComponentModel.BackgroundWorker LoadSharesBackgroundWorker;
        /// <summary>
        /// Its text is the share name used by Share and Unshare; both TextChanged and
        /// SelectedIndexChanged are wired to ShareNamesCombobox_TextChanged.
        /// </summary>
        private System.Windows.Forms.ComboBox ShareNamesCombobox;
        /// <summary>
        /// Maps each share name of the current folder to the users it grants. LoadShareNames fills
        /// it, and create, modify and remove update it, all on the UI thread.
        /// </summary>
        private Dictionary<string, User[]> m_userAssociationTable = new Dictionary<string, User[]>();
        

        #region Form implementation

        /// <summary>
        /// Used without a folder argument: the path box starts empty and the form keeps its
        /// designer start position.
        /// </summary>
        public EasyShareForm()
        {
            InitializeComponent();
            SetLogFilePath();
        }

        /// <summary>
        /// Accepts a path that may arrive wrapped in double quotes, for example "C:\Data" with its
        /// quotes becomes C:\Data. A relative path is resolved against the current directory by
        /// GetFullPath, which throws on an empty or malformed path before the existence check.
        /// </summary>
        public EasyShareForm(string folderPath)
        {
            InitializeComponent();
            folderPath = folderPath.Trim('"');
            folderPath = Path.GetFullPath(folderPath);
            if(Directory.Exists(folderPath))
            {
                // Setting Text raises FolderPathTextBox_TextChanged, which starts loading the
                // folder's shares; a path that does not exist leaves the box empty and no load
                // starts.
                FolderPathTextBox.Text = folderPath;
            }
            SetLogFilePath();
            // Only this constructor positions the form at the mouse cursor.
            SetDisplayPosition();
        }
    
        /// <summary>
        /// Places the form's top-left corner at the mouse cursor and pulls it left or up just
        /// enough to keep it inside the primary screen's working area. Example: with a right edge
        /// of 1920, a form width of 390 and a cursor X of 1700, the sum 2090 exceeds 1920, so X
        /// drops by 170 to 1530. The left and top edges are not adjusted, and other monitors are
        /// not consulted.
        /// </summary>
        private void SetDisplayPosition()
        {
            // Without Manual, the form ignores Location and uses its default start position.
            this.StartPosition = FormStartPosition.Manual;
            Point cursorPosition = Cursor.Position;
            if ((cursorPosition.X + this.Width) > 
                System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right)
            {
                cursorPosition.X -= ((cursorPosition.X + this.Width) - 
                    System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right);
            }
            if((cursorPosition.Y + this.Height) > 
                System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom)
            {
                cursorPosition.Y -= ((cursorPosition.Y + this.Height) - 
                    Screen.PrimaryScreen.WorkingArea.Bottom);
            }
            this.Location = cursorPosition;
        }

        /// <summary>
        /// Sends Trace output, such as the Trace.WriteLine in ShareButton_Click, also to Error.txt
        /// beside the executing assembly. Trace.Listeners is process-wide, and each call adds
        /// another listener to it.
        /// </summary>
        private static void SetLogFilePath()
        {
            DefaultTraceListener listener = new DefaultTraceListener();
            string executablePath = 
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            listener.LogFileName = executablePath + Path.DirectorySeparatorChar + "Error.txt";
            Trace.Listeners.Add(listener);
        }


        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-invokes itself on the status
        /// strip's thread and returns; on the UI thread it colours the label red for errors or
        /// black otherwise, then sets the text.
        /// </summary>
        private void ShowStatusMessage(string message,bool isError)
        {
            if(statusStrip.InvokeRequired)
            {
                ShowStatusMessageDelegate statusMessageDelegate = 
                    new ShowStatusMessageDelegate(ShowStatusMessage);
                // Invoke is synchronous, so the calling worker thread waits here until the UI
                // thread has updated the label.
                statusStrip.Invoke(statusMessageDelegate, new object[] {message, isError});
                return;
            }

            if(isError)
            {
                StatusLabel.ForeColor = Color.Red;
            }
            else
            {
                StatusLabel.ForeColor = Color.Black;
            }
            StatusLabel.Text = message;
        }

        #endregion //Form implementation

        #region Contacts Grid operations

        /// <summary>
        /// Copies the Name and Alias columns of contactsTable into grid rows one by one instead of
        /// binding the table, so the Select, Read and Full columns stay unbound. Called from the
        /// contact worker thread, it re-enters itself on the UI thread.
        /// </summary>
        private void SetContactsGridDataSource(DataTable contactsTable)
        {
            if(ContactsDataGrid.InvokeRequired)
            {
                ContactsDataGrid.Invoke(
                    new Action<DataTable>(SetContactsGridDataSource), 
                    new object[] { contactsTable });
                return;
            }

            // Rows.Count includes the placeholder new row when users can add rows, so this branch
            // also runs on the first load. Clear discards any Select and permission edits, and
            // each Rows.Add raises RowsAdded, which checks Read. The selected share's users are
            // then marked again, as its shares may have loaded before the contacts.
            if(ContactsDataGrid.Rows.Count > 0)
            {
                ContactsDataGrid.Rows.Clear();
                int rowIndex;
                for(int contactIndex = 0; contactIndex < contactsTable.Rows.Count; ++contactIndex)
                {
                    // Rows.Add returns the index of the inserted row, which sits before the
                    // placeholder new row.
                    rowIndex = ContactsDataGrid.Rows.Add();
                    ContactsDataGrid.Rows[rowIndex].Cells["NameColumn"].Value = 
                        contactsTable.Rows[contactIndex]["Name"];
                    ContactsDataGrid.Rows[rowIndex].Cells["AliasColumn"].Value =
                        contactsTable.Rows[contactIndex]["Alias"];
                }
                if(m_userAssociationTable.ContainsKey(ShareNamesCombobox.Text))
                {
                    MarkAssociatedUsers(m_userAssociationTable[ShareNamesCombobox.Text]);
                }
            }

        }

        /// <summary>
        /// Runs on the ContactsLoadWorkerThread thread. GetAllContacts fills dataTable through its
        /// ref parameter and reports success; on failure the grid keeps its current rows and only
        /// the status line changes.
        /// </summary>
        private void LoadContacts()
        {
            DataTable dataTable = null;
            bool isSuccess = m_objContactManager.GetAllContacts(ref dataTable);
            if(isSuccess)
            {
                SetContactsGridDataSource(dataTable);
                ShowStatusMessage("Contacts loaded", false);
            }
            else
            {
                ShowStatusMessage("Error occurred while loading the contacts from database", true);
            }
        }

        /// <summary>
        /// Saves the trimmed name and alias of every highlighted row, not the rows whose Select box
        /// is ticked. Convert.ToString turns an empty cell's null into an empty string. Each row is
        /// attempted even after a failure, and a single failure turns the final status into an
        /// error.
        /// </summary>
        private void SaveSelectedContacts()
        {
            bool isSuccess = true;
            // SelectedRows comes from full-row selection (SelectionMode is FullRowSelect), which
            // is independent of the Select check box column.
            foreach(DataGridViewRow gridRow in ContactsDataGrid.SelectedRows)
            {
                if(!gridRow.IsNewRow)
                {
                    bool bResult = m_objContactManager.SaveContact(
                        Convert.ToString(gridRow.Cells["NameColumn"].Value).Trim(),
                        Convert.ToString(gridRow.Cells["AliasColumn"].Value).Trim());
                    if(!bResult)
                    {
                        isSuccess = false;
                    }
                }
            }

            if(isSuccess)
            {
                ShowStatusMessage("Contact(s) saved successfully", false);
            }
            else
            {
                ShowStatusMessage("Contact(s) save failed", true);
            }
        }

        /// <summary>
        /// Checks the trimmed names of the highlighted rows through
        /// Win32ShareWrapper.GetInvalidUsers and reports the names it rejects in the status line
        /// and a message box.
        /// </summary>
        private void CheckSelectedContacts()
        {
            List<string> usersToBeChecked = new List<string>();
            foreach(DataGridViewRow gridRow in ContactsDataGrid.SelectedRows)
            {
                if(!gridRow.IsNewRow)
                {
                    usersToBeChecked.Add(Convert.ToString(gridRow.Cells["NameColumn"].Value).Trim());
                }
            }

            // The lookup runs through the delegate's BeginInvoke on a thread-pool thread so the UI
            // thread can show the wait dialog meanwhile; the two ref arguments carry the results.
            EasyShareConstants.Func<string[], string[], Dictionary<string,string>, bool> getInvalidUsersDelegate = 
                new EasyShareConstants.Func<string[],string[], Dictionary<string,string>,bool>(Win32ShareWrapper.GetInvalidUsers);
            string[] invalidUserNames = null;
            Dictionary<string, string> userMap = null;

            // Values passed by ref to BeginInvoke are only inputs; the results are copied back
            // into invalidUserNames and userMap by EndInvoke below.
            IAsyncResult asyncResult = getInvalidUsersDelegate.BeginInvoke(usersToBeChecked.ToArray(), ref invalidUserNames, 
                                            ref userMap,null, null);

            // The dialog receives asyncResult; whenever it closes, EndInvoke below still blocks
            // until the lookup ends.
            WaitForm waitFormCheckUsers = new WaitForm(asyncResult, "Operation in Progress",
                "Searching for users..");

            waitFormCheckUsers.ShowDialog();
            waitFormCheckUsers.Dispose();

            // On success invalidUserNames has to hold an array, since its Length is read next.
            bool bSuccessful = getInvalidUsersDelegate.EndInvoke(ref invalidUserNames,ref userMap,asyncResult);
            if(bSuccessful)
            {
                if(invalidUserNames.Length > 0)
                {
                    // Joins the names with commas; for example DOM\a and DOM\b become
                    // "DOM\a,DOM\b,", which is trimmed to "DOM\a,DOM\b" below.
                    StringBuilder sbInvalidUsers = new StringBuilder();
                    for(int userIndex = 0; userIndex < invalidUserNames.Length; userIndex++)
                    {
                        sbInvalidUsers.Append(invalidUserNames[userIndex]);
                        sbInvalidUsers.Append(',');
                    }

                    // Remove the extra comma that is appended.
                    if(sbInvalidUsers.Length > 0)
                    {
                        sbInvalidUsers.Remove(sbInvalidUsers.Length - 1, 1);
                    }

                    ShowStatusMessage("Username(s) - (" + 
                        sbInvalidUsers.ToString() + ") are not valid", true);
                    MessageBox.Show("Username(s) - (" + 
                        sbInvalidUsers.ToString() + ") are not valid." +
                        Environment.NewLine +Environment.NewLine  +
                        " Please enter usernames in the format '<domain_name>\\<user_name>'", "Easy Share", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    ShowStatusMessage("All user names are valid", false);
                    MessageBox.Show("All selected user names are valid", "Easy Share",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                ShowStatusMessage("Error occurred while searching for users", true);
            }
        }

        /// <summary>
        /// Takes the object parameter that WaitCallback requires; the state passed in has to be a
        /// User[] or the cast throws. It runs on a thread-pool thread, and the outcome of
        /// IncrementShareCount is not checked.
        /// </summary>
        private void IncrementShareCountOfUsers(object users)
        {
            m_objContactManager.IncrementShareCount((User[])users);
        }

        #endregion //Contacts Grid operations

        #region Share State operations
        /// <summary>
        /// Builds the user list for a share from grid rows whose Select box is ticked, skipping the
        /// placeholder new row; null Read or Full cells count as false. Example: Select true, Name
        /// " DOM\bob ", Read true and Full null give a User with UserName "DOM\bob", AllowRead true
        /// and AllowFullControl false. A ticked row with an empty or blank name throws
        /// ArgumentException, which ShareButton_Click catches, so no partial list is returned.
        /// </summary>
        private List<User> GetUsersList()
        {
            List<User> users = new List<User>();
            User currentUser;
            foreach (DataGridViewRow userRow in ContactsDataGrid.Rows)
            {
                if (!userRow.IsNewRow)
                {
                    // Cell values are bool whether set by code or by the check box, so ToString
                    // gives "True" or "False", which bool.Parse accepts. A row that was never
                    // ticked holds null and is skipped.
                    if(userRow.Cells["SelectColumn"].Value != null &&
                        bool.Parse(userRow.Cells["SelectColumn"].Value.ToString()))
                    {
                        if (userRow.Cells["NameColumn"].Value != null &&
                            userRow.Cells["NameColumn"].Value.ToString().Trim() != string.Empty)
                        {
                            currentUser = new User();
                            currentUser.UserName =
                                userRow.Cells["NameColumn"].Value.ToString().Trim();
                            if (userRow.Cells["ReadColumn"].Value != null &&
                                bool.Parse(userRow.Cells["ReadColumn"].Value.ToString()))
                            {
                                currentUser.AllowRead = true;
                            }
                            else
                            {
                                currentUser.AllowRead = false;
                            }
                            if (userRow.Cells["FullControlColumn"].Value != null &&
                                bool.Parse(userRow.Cells["FullControlColumn"].Value.ToString()))
                            {
                                currentUser.AllowFullControl = true;
                            }
                            else
                            {
                                currentUser.AllowFullControl = false;
                            }
                            users.Add(currentUser);
                        }
                        else
                        {
                            throw new ArgumentException("User name cannot be empty");
                        }
                    }
                }
            }
            return users;
        }
        #endregion //Share State operations

        #region Util Methods

        /// <summary>
        /// Numbers the warnings from 1, one per line, each followed by Environment.NewLine, the
        /// last included. Example: {"a","b"} gives "1. a", a newline, "2. b", a newline. An empty
        /// array gives an empty string.
        /// </summary>
        private string GetWarningMessage(string [] warnings)
        {
            StringBuilder sbWarnings = new StringBuilder();
            for(int warningIndex = 0; warningIndex < warnings.Length; warningIndex++)
            {
                sbWarnings.Append(warningIndex + 1);
                sbWarnings.Append(". ");
                sbWarnings.Append(warnings[warningIndex]);
                sbWarnings.Append(Environment.NewLine);
            }
            return sbWarnings.ToString();
        }


        #endregion //Util Methods

        #region Workings with share names and User association

        /// <summary>
        /// This method must be called in an another thread because
        /// the process of getting all shares from the given computer
        /// can take an indeterminate amount of time if the machine is
        /// remote.
        /// </summary>
        /// <param name="path"></param>
        private void LoadShareNames(object path)
        {
            // Runs on a thread-pool thread queued from FolderPathTextBox_TextChanged, so every
            // control access below goes through the Invoke-based setters. The association table is
            // cleared and refilled on the UI thread, where it is read, so that loads running at
            // once, or the UI, never meet it half refilled.
            Share[] shares = Win32ShareWrapper.GetAllShareNames((string)path);
            // Filled inside the delegate below on the UI thread and read afterwards on this
            // thread. Invoke is synchronous, so the array is complete by the time SetShareNames
            // receives it.
            string[] shareNames = new string[shares.Length];
            MethodInvoker fillUserAssociationTable = delegate
            {
                m_userAssociationTable.Clear();
                for(int shareIndex = 0; shareIndex < shares.Length; shareIndex++)
                {
                    shareNames[shareIndex] = shares[shareIndex].ShareName;
                    // Entries go into the table before SetShareNames selects index 0 below.
                    // That selection raises SelectedIndexChanged, which reads the table to
                    // mark users. Dictionary.Add throws on a repeated key, so the share names
                    // returned for one folder must be distinct.
                    m_userAssociationTable.Add(shares[shareIndex].ShareName, 
                        shares[shareIndex].UsersList.ToArray());
                }
            };
            // InvokeRequired is false only when this runs on the UI thread, in which case the
            // table is refilled directly.
            if(ShareNamesCombobox.InvokeRequired)
            {
                ShareNamesCombobox.Invoke(fillUserAssociationTable);
            }
            else
            {
                fillUserAssociationTable();
            }
            // With shares found, the names are listed and the first is selected; with none, a new
            // share name is proposed instead.
            if(shares.Length > 0)
            {
                SetShareNames(shareNames);
            }
            else
            {
                // Proposes the folder's last path segment as the new share name, for example
                // C:\Data\Reports gives Reports. A path ending in a separator, such as C:\, gives
                // an empty name.
                SetShareText(Path.GetFileName((string)path) );
            }

            // Reported as success whatever the number of shares found.
            ShowStatusMessage("Share information loaded", false);
        }

        private delegate void SetShareTextDelegate(string name);
        /// <summary>
        /// Clears the previous folder's share names and puts name in the editable text. The
        /// TextChanged that follows runs SetShareState, and because the table was just emptied, the
        /// caption reads Share and Unshare is disabled.
        /// </summary>
        private void SetShareText(string name)
        {
            if(ShareNamesCombobox.InvokeRequired)
            {
                SetShareTextDelegate setShareText = new SetShareTextDelegate(SetShareText);
                ShareNamesCombobox.Invoke( setShareText,new object[] {name});
            }
            else
            {
                ShareNamesCombobox.Items.Clear();
                ShareNamesCombobox.Text = name;
            }
        }

        private delegate void SetShareNamesDelegate(string[] shareNames);
        private void SetShareNames(string[] shareNames)
        {
            if(ShareNamesCombobox.InvokeRequired)
            {
                SetShareNamesDelegate setShareNames = new SetShareNamesDelegate(SetShareNames);
                ShareNamesCombobox.Invoke(setShareNames, new object[]{shareNames});
            }
            else
            {
                // Clearing first drops the names of the previously loaded folder.
                ShareNamesCombobox.Items.Clear();
                ShareNamesCombobox.Items.AddRange(shareNames);
                // Selecting index 0 raises SelectedIndexChanged, whose handler sets the caption and
                // marks that share's users.
                if(ShareNamesCombobox.Items.Count > 0)
                {
                    ShareNamesCombobox.SelectedIndex = 0;
                }
            }
        }

        private delegate void SetRemoveButtonStateDelegate(bool isEnabled);
        /// <summary>
        /// Sets the Unshare button's Enabled state from any thread, re-calling itself through
        /// Invoke when off the UI thread.
        /// </summary>
        private void SetRemoveButtonState(bool isEnabled)
        {
            if(RemoveButton.InvokeRequired)
            {
                SetRemoveButtonStateDelegate setRemoveButtonState = 
                    new SetRemoveButtonStateDelegate(SetRemoveButtonState);
                RemoveButton.Invoke(setRemoveButtonState, new object[] {isEnabled});
            }
            else
            {
                RemoveButton.Enabled = isEnabled;
            }
        }

        /// <summary>
        /// This method is called when the name of the shares is selected from the 
        /// an already existing share dropdown box. The permissions of the users associated
        /// with that share are obtained and the grid view with such userss is populated
        /// with the user names, which are selected, and their corresponding permissions.
        /// </summary>
        /// <param name="userList">User who have permissions </param>
        private void MarkAssociatedUsers(User[] userList)
        {
            // Layout is suspended while many cells change and resumed with a forced layout at the
            // end.
            ContactsDataGrid.SuspendLayout();
            // Mark all the users as unselected
            foreach (DataGridViewRow userRow in ContactsDataGrid.Rows)
            {
                // Every row, the placeholder included, starts unticked, so only this share's users
                // end up ticked; Read and Full on other rows keep their values.
                userRow.Cells["SelectColumn"].Value = false;
            }

            int newUserRow;
            // Each user is matched to the first row whose trimmed name is equal to it, ignoring
            // case. For example, a row holding "dom\Bob " matches the user DOM\BOB. The user's own
            // name is not trimmed before comparing.
            for (int userIndex = 0; userIndex < userList.Length; userIndex++)
            {
                bool isContactPresent = false;
                foreach (DataGridViewRow userRow in ContactsDataGrid.Rows)
                {
                    if (userRow.Cells["NameColumn"].Value != null &&
                        userRow.Cells["NameColumn"].Value.ToString().Trim().ToUpper() ==
                        userList[userIndex].UserName.ToUpper())
                    {
                        userRow.Cells["SelectColumn"].Value = true;
                        userRow.Cells["FullControlColumn"].Value =
                            userList[userIndex].AllowFullControl;
                        userRow.Cells["ReadColumn"].Value =
                            userList[userIndex].AllowRead;
                        isContactPresent = true;
                        break;
                    }
                }
                // A user with no contact row is appended as an unsaved row, so the share's
                // existing grants stay visible and are sent again on Modify.
                if (!isContactPresent)
                {
                    // Rows.Add raises RowsAdded, which ticks Read; the assignment below then
                    // replaces that with the share's actual value.
                    newUserRow = ContactsDataGrid.Rows.Add();
                    ContactsDataGrid.Rows[newUserRow].Cells["NameColumn"].Value =
                        userList[userIndex].UserName;
                    ContactsDataGrid.Rows[newUserRow].Cells["SelectColumn"].Value = true;
                    ContactsDataGrid.Rows[newUserRow].Cells["FullControlColumn"].Value =
                        userList[userIndex].AllowFullControl;
                    ContactsDataGrid.Rows[newUserRow].Cells["ReadColumn"].Value =
                        userList[userIndex].AllowRead;
                }
            }
            ContactsDataGrid.ResumeLayout(true);
        }

        /// <summary>
        /// This method is called whenever the Share's name's combobox's text changes.
        /// We take the list of users associated with the selcted share, and handle
        /// the enabling / disabling of Share / Remove buttons accordingly.
        /// </summary>
        private void SetShareState()
        {
            // The lookup is exact and case-sensitive on the untrimmed combo text; for example
            // "docs" or "Docs " does not match the key Docs.
            string selectedShareName = ShareNamesCombobox.Text;
            if (m_userAssociationTable.ContainsKey(selectedShareName))
            {
                ShareButton.Text = "Modify";
                RemoveButton.Enabled = true;
            }
            else
            {
                ShareButton.Text = "Share";
                RemoveButton.Enabled = false;
            }
        }

        #endregion

        #region Share modification and Addition Logic
        /// <summary>
        /// Replaces the permissions of an existing share through
        /// Win32ShareWrapper.AssignPermissionsToUsers, run asynchronously behind a modal WaitForm.
        /// On success it queues the share count update, shows the share's UNC path, reports any
        /// warnings and stores the new user list for the share.
        /// </summary>
        private void ModifyShare(string shareName, List<User> usersList)
        {
            string[] warnings = null;
            // Func here is the nested bool-returning delegate declared at the end of this class,
            // which hides System.Func; its third parameter is ref and carries the warnings back.
            Func<string, User[], string[]> assignPermissionsDelegate =
                new Func<string, User[], string[]>(Win32ShareWrapper.AssignPermissionsToUsers);
            // The trailing nulls are the AsyncCallback and state object that BeginInvoke appends;
            // completion is picked up by EndInvoke instead.
            IAsyncResult asyncResult = assignPermissionsDelegate.BeginInvoke(
                shareName, usersList.ToArray(), ref warnings, null, null);

            WaitForm waitFormAssignPermissions = new WaitForm(asyncResult,
                "Operation in Progress", "Modifying share permissions...");
            waitFormAssignPermissions.ShowDialog();
            waitFormAssignPermissions.Dispose();


            // EndInvoke waits for completion, rethrows any exception raised by the call and copies
            // the warnings out.
            bool bResult = assignPermissionsDelegate.EndInvoke(ref warnings,asyncResult);
            if (bResult)
            {
                // ToArray gives the pool thread its own array, separate from usersList.
                ThreadPool.QueueUserWorkItem(new WaitCallback(IncrementShareCountOfUsers), usersList.ToArray());
                // Builds \\MACHINE\share from the local machine name, for example PC01 and Docs
                // give \\PC01\Docs; the TextChanged handler then enables the Copy link.
                ShareUNCPathTextBox.Text = String.Format("\\\\{0}\\{1}",
                    Environment.MachineName, shareName);
                // On success warnings is expected to be an array, possibly empty; its Length picks
                // the plain message or the warning prompt.
                if (warnings.Length == 0)
                {
                    ShowStatusMessage("Share modified successfully", false);
                    MessageBox.Show("Share modified successfully",
                        "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    ShowStatusMessage("Share modified with warnings", false);
                    DialogResult dlgResult = MessageBox.Show(
                        "Share modified with warnings. Do you wish to see the warnings generated?", "Easy Share",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dlgResult == DialogResult.Yes)
                    {
                        string warningMessage = GetWarningMessage(warnings);
                        MessageBox.Show(warningMessage, "Easy Share - Warnings",
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None);
                    }
                }
                // Only an existing key is updated. A share name missing from the table is not
                // added here, so SetShareState leaves the caption at Share.
                if(m_userAssociationTable.ContainsKey(shareName))
                {
                    m_userAssociationTable[shareName] = usersList.ToArray();
                }
                // Set the Share State
                SetShareState();
            }
            else
            {
                ShowStatusMessage("Share modification failed", true);
                MessageBox.Show("Share modification failed", "Easy Share",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates a share for folderPath under shareName, with the trimmed description and the
        /// given users, through Win32ShareWrapper.CreateDirectoryShare run asynchronously behind a
        /// modal WaitForm. On success it adds the name to the combo box and the table, so the form
        /// treats it as an existing share from then on.
        /// </summary>
        private void CreateShare(string folderPath,string shareName,List<User> usersList)
        {
            string[] warnings = null;
            string shareUNCPath = null;

            // Resolves to the nested six-parameter delegate at the end of this class; its last two
            // parameters are ref and return the UNC path and the warnings.
            Func<string, string, string, User[], string, string[]> createShareDelegate =
             new Func<string, string, string, User[], string, string[]>(
                Win32ShareWrapper.CreateDirectoryShare);
            // The description is read here on the UI thread and passed as a value, so the worker
            // never touches the control.
            IAsyncResult asyncResult = createShareDelegate.BeginInvoke(folderPath, shareName,
                ShareDescriptionTextBox.Text.Trim(), usersList.ToArray(), ref  shareUNCPath,
                ref warnings, null, null);

            WaitForm waitFormCreateShare = new WaitForm(asyncResult, "Operation in Progress",
                "Creating share and setting permissions...");
            waitFormCreateShare.ShowDialog();
            waitFormCreateShare.Dispose();

            // EndInvoke is the only place where shareUNCPath and warnings receive the call's
            // results.
            bool bResult = createShareDelegate.EndInvoke(ref shareUNCPath, ref warnings,asyncResult);
            if (bResult)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(IncrementShareCountOfUsers), usersList.ToArray());
                // The UNC path shown is the one the wrapper returned, whereas ModifyShare builds
                // it from the machine name.
                ShareUNCPathTextBox.Text = shareUNCPath;
                if (warnings.Length == 0)
                {
                    ShowStatusMessage("Share successfully created", false);
                    MessageBox.Show("Share successfully created",
                        "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    ShowStatusMessage("Share created with warnings", false);
                    DialogResult dlgResult = MessageBox.Show(
                        "Share created with warnings. Do you wish to see the warnings generated?",
                        "Easy Share", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dlgResult == DialogResult.Yes)
                    {
                        string warningMessage = GetWarningMessage(warnings);
                        MessageBox.Show(warningMessage, "Easy Share - Warnings",
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None);
                    }
                }

                // If the share is being added , then we add it manually into the hashtable.
                ShareNamesCombobox.Items.Add(shareName);
                // The entry must be in the table before SelectedItem is set on the next line.
                // Setting SelectedItem raises SelectedIndexChanged, whose handler looks the name up
                // to switch the caption to "Modify" and mark the share's users. Dictionary.Add
                // throws if the name is already a key.
                m_userAssociationTable.Add(shareName, usersList.ToArray());
                ShareNamesCombobox.SelectedItem = shareName;

                // Set the Share State
                SetShareState();
            }
            else
            {
                ShowStatusMessage("Share creation failed", true);
                MessageBox.Show("Share creation failed",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion //Share modification and Addtion Logic

        #region Form events
        /// <summary>
        /// Starts the contact load as soon as the form loads; the grid is filled through Invoke
        /// once the worker has read the contacts.
        /// </summary>
        private void EasyShareForm_Load(object sender, System.EventArgs e)
        {
            ContactsLoadWorkerThread.RunWorkerAsync();
        }

        /// <summary>
        /// Starts the dialog on the current folder only when that folder exists; choosing OK sets
        /// the path box, which triggers the share load.
        /// </summary>
        private void FolderBrowseButton_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Select the folder which you want to share..";
            folderBrowserDialog.ShowNewFolderButton = true;
            if (Directory.Exists(FolderPathTextBox.Text.Trim()))
            {
                folderBrowserDialog.SelectedPath = FolderPathTextBox.Text.Trim();
            }
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                FolderPathTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Validates in order that a path is given, that the path exists and that a share name is
        /// given. If IsShareNameAvailable reports the name taken, it has to be in use at this
        /// folder, which means modify; otherwise the click is refused. For example, Docs in use at
        /// D:\Other while the path is C:\Data gives the error and changes nothing. Collecting users
        /// fails on a ticked row without a name, and an empty selection needs confirmation first.
        /// </summary>
        private void ShareButton_Click(object sender, System.EventArgs e)
        {
            bool shouldCreate = true;

            string folderPath = FolderPathTextBox.Text.Trim();
            string shareName = ShareNamesCombobox.Text.Trim();
            if (folderPath == String.Empty)
            {
                MessageBox.Show("Please enter the path of the folder to be shared",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!Directory.Exists(folderPath))
            {
                MessageBox.Show("Please enter a valid path for the folder to be shared",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (shareName == String.Empty)
            {
                MessageBox.Show("Please enter a share name",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // These checks run synchronously on the UI thread and alone decide between create and
            // modify; the Share or Modify caption is not consulted.
            if(!Win32ShareWrapper.IsShareNameAvailable(shareName))
            {
                shouldCreate = false;
                if (!Win32ShareWrapper.IsShareNameUsedAtPath(shareName, folderPath))
                {
                    MessageBox.Show("Specified share name is already being used for sharing another folder. Please choose a different share name",
                        "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            List<User> usersList;
            try
            {
                usersList = GetUsersList();

            }
            catch (ArgumentException argumentException)
            {
                // The exception text goes to the trace listeners, Error.txt included, while the
                // user sees a plain message.
                Trace.WriteLine("User name selected was empty : " + argumentException.ToString());
                MessageBox.Show("Please enter usernames for all selected contacts",
                    "Easy Share", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // If none of the users are selected ask if user needs to continue..
            if (usersList.Count == 0)
            {
                DialogResult confirmShareCreation = MessageBox.Show("No users are selected for association. Share will be created with default privileges. OK?",
                    "Easy Share", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (confirmShareCreation == DialogResult.Cancel)
                {
                    return;
                }
            }
            // shouldCreate stays true only when IsShareNameAvailable returned true.
            if (shouldCreate)
            {
                CreateShare(folderPath, shareName, usersList);
            }
            else
            {
                ModifyShare(shareName,usersList);
            }
        }

        /// <summary>
        /// Deletes the named share after the same three input checks, and only once the name is
        /// confirmed to share this exact folder. On success it clears the UNC path, drops the name
        /// from the combo box and the table, and selects the next share or proposes the folder
        /// name. It then refreshes the caption and the Unshare state.
        /// </summary>
        private void RemoveButton_Click(object sender, System.EventArgs e)
        {
            string folderPath = FolderPathTextBox.Text.Trim();
            string shareName = ShareNamesCombobox.Text.Trim();
            if (folderPath == String.Empty)
            {
                MessageBox.Show("Please enter the local path of the share to be deleted",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!Directory.Exists(folderPath))
            {
                MessageBox.Show("Please enter a valid local path of the share to be deleted",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (shareName == String.Empty)
            {
                MessageBox.Show("Please enter the name of share to be deleted",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Deletion goes ahead only when IsShareNameUsedAtPath finds this name sharing this
            // folder.
            if (!Win32ShareWrapper.IsShareNameUsedAtPath(shareName, folderPath))
            {
                MessageBox.Show("Specified share name is not present on the given local path. Cannot delete share",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Func<string> here is the nested one-parameter delegate returning bool, not
            // System.Func<string>.
            Func<string> removeShareDelegate = new Func<string>(Win32ShareWrapper.RemoveShare);
            IAsyncResult asyncResult = removeShareDelegate.BeginInvoke(shareName,null,null);

            // As with the other operations, EndInvoke below blocks until the removal finishes.
            WaitForm waitFormRemoveShare = new WaitForm(asyncResult, "Operation in Progress",
                "Deleting share...");
            waitFormRemoveShare.ShowDialog();
            waitFormRemoveShare.Dispose();

            bool bResult = removeShareDelegate.EndInvoke(asyncResult);
            if (bResult)
            {
                ShareUNCPathTextBox.Text = string.Empty;

                ShowStatusMessage("Share successfully deleted", false);
                MessageBox.Show("Share successfully deleted",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // When names remain, selecting index 0 raises SelectedIndexChanged, which marks
                // the grid again for that share.
                ShareNamesCombobox.Items.Remove(shareName);
                m_userAssociationTable.Remove(shareName);
                if (ShareNamesCombobox.Items.Count > 0)
                {
                    ShareNamesCombobox.SelectedIndex = 0;
                }
                else
                {
                    // With no shares left, the text falls back to the folder's last path segment,
                    // as in LoadShareNames.
                    ShareNamesCombobox.Text = Path.GetFileName(folderPath);
                }

                // Set the Share State
                SetShareState();
            }
            else
            {
                ShowStatusMessage("Share deletion failed", true);
                MessageBox.Show("Share deletion failed",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// DoWork handler running on a pool thread; both calls reach the controls only through
        /// Invoke.
        /// </summary>
        private void ContactsLoadWorkerThread_LoadContacts(object sender, DoWorkEventArgs e)
        {
            ShowStatusMessage("Loading contacts...", false);
            LoadContacts();
        }

        /// <summary>
        /// The wait cursor covers the synchronous save of the highlighted rows.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            SaveSelectedContacts();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// A click while a load is running is ignored, not queued.
        /// </summary>
        private void ReloadContactsLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (!ContactsLoadWorkerThread.IsBusy)
            {
                ContactsLoadWorkerThread.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Ticks Read on every added row, whether added by code or through the placeholder row.
        /// e.RowIndex is the first new row and e.RowCount how many were added; for example RowIndex
        /// 4 and RowCount 2 tick rows 4 and 5.
        /// </summary>
        private void ContactsDataGrid_RowsAdded(object sender, System.Windows.Forms.DataGridViewRowsAddedEventArgs e)
        {
            for (int rowIndex = 0; rowIndex < e.RowCount; ++rowIndex)
            {
                ContactsDataGrid.Rows[e.RowIndex + rowIndex].Cells["ReadColumn"].Value = true;
            }
        }

        private void checkContactsToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            CheckSelectedContacts();
            this.Cursor = Cursors.Default;
        }

        private void AboutLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            EasyShareAboutBox aboutBox = new EasyShareAboutBox();
            aboutBox.ShowDialog();
        }

        /// <summary>
        /// Passes this form's ContactManager, so edits go to the same store; the grid keeps its
        /// rows until Reload runs.
        /// </summary>
        private void ManageContactsLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ManageContactsForm manageContactsForm = new ManageContactsForm(this.m_objContactManager);
            manageContactsForm.ShowDialog();
        }

        private void ShareNameTextBox_TextChanged(object sender, System.EventArgs e)
        {
            ShareUNCPathTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Copies only a non-empty path; the link is also disabled whenever the box is empty.
        /// </summary>
        private void CopySharePathToClipboardLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            string shareUNCPath = ShareUNCPathTextBox.Text;
            if (shareUNCPath != null && shareUNCPath != string.Empty)
            {
                Clipboard.SetText(ShareUNCPathTextBox.Text, TextDataFormat.UnicodeText);
            }

        }

        /// <summary>
        /// Keeps the Copy link enabled only while there is a path to copy.
        /// </summary>
        private void ShareUNCPathTextBox_TextChanged(object sender, System.EventArgs e)
        {
            CopySharePathToClipboardLinkLabel.Enabled =
                (ShareUNCPathTextBox.Text != null && ShareUNCPathTextBox.Text != string.Empty);
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so Escape reaches this handler whichever
        /// control has focus; Handled stops the control from processing it as well.
        /// </summary>
        private void EasyShareForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        /// <summary>
        /// Runs on every edit, and each edit that forms an existing directory queues its own load.
        /// Typing C:\Data, for example, can queue loads for C:\ and for C:\Data, and whichever
        /// finishes last fills the combo box.
        /// </summary>
        private void FolderPathTextBox_TextChanged(object sender, EventArgs e)
        {
            if(Directory.Exists(FolderPathTextBox.Text.Trim()))
            {
                ShowStatusMessage("Loading share information...",false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(LoadShareNames),
                    FolderPathTextBox.Text.Trim());
            }
        }

        private void LoadSharesBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadShareNames(FolderPathTextBox.Text.Trim());
        }

        private void ShareNamesCombobox_TextChanged(object sender, EventArgs e)
        {
            // Caption and Remove state follow every text change, typed or selected. It also runs on
            // SelectedIndexChanged: Mono raises no TextChanged when a selection brings back the
            // text that the last selection gave. Users are marked only for a known share, so
            // typing a new name leaves the grid as it was.
            SetShareState();

            string selectedShareName = ShareNamesCombobox.Text;
            if (m_userAssociationTable.ContainsKey(selectedShareName))
            {
                MarkAssociatedUsers(m_userAssociationTable[selectedShareName]);
            }
        }
        
        #endregion  //Form Events

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Components such as the context menu strip are disposed only on an explicit Dispose,
			// not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EasyShareForm));
            this.label1 = new System.Windows.Forms.Label();
            this.FolderPathTextBox = new System.Windows.Forms.TextBox();
            this.FolderBrowseButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.ShareDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.ShareDetailsGroupBox = new System.Windows.Forms.GroupBox();
            this.ShareNamesCombobox = new System.Windows.Forms.ComboBox();
            this.CopySharePathToClipboardLinkLabel = new System.Windows.Forms.LinkLabel();
            this.ShareUNCPathTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.PermissionsGroupBox = new System.Windows.Forms.GroupBox();
            this.ReloadContactsLinkLabel = new System.Windows.Forms.LinkLabel();
            this.ManageContactsLinkLabel = new System.Windows.Forms.LinkLabel();
            this.ContactsDataGrid = new System.Windows.Forms.DataGridView();
            this.SelectColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.AliasColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ReadColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.FullControlColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ContactGridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.checkContactsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ShareButton = new System.Windows.Forms.Button();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.ContactsLoadWorkerThread = new System.ComponentModel.BackgroundWorker();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.AboutLinkLabel = new System.Windows.Forms.LinkLabel();
            this.LoadSharesBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.ShareDetailsGroupBox.SuspendLayout();
            this.PermissionsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ContactsDataGrid)).BeginInit();
            this.ContactGridContextMenuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(47, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Local Path:";
            // 
            // FolderPathTextBox
            // 
            this.FolderPathTextBox.Location = new System.Drawing.Point(114, 18);
            this.FolderPathTextBox.Name = "FolderPathTextBox";
            this.FolderPathTextBox.Size = new System.Drawing.Size(159, 20);
            this.FolderPathTextBox.TabIndex = 0;
            this.FolderPathTextBox.TextChanged += new System.EventHandler(this.FolderPathTextBox_TextChanged);
            // 
            // FolderBrowseButton
            // 
            this.FolderBrowseButton.Location = new System.Drawing.Point(279, 18);
            this.FolderBrowseButton.Name = "FolderBrowseButton";
            this.FolderBrowseButton.Size = new System.Drawing.Size(34, 20);
            this.FolderBrowseButton.TabIndex = 0;
            this.FolderBrowseButton.Text = "...";
            this.FolderBrowseButton.UseVisualStyleBackColor = true;
            this.FolderBrowseButton.Click += new System.EventHandler(this.FolderBrowseButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(39, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(69, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Share Name:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(42, 86);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Share Desc:";
            // 
            // ShareDescriptionTextBox
            // 
            this.ShareDescriptionTextBox.Location = new System.Drawing.Point(114, 83);
            this.ShareDescriptionTextBox.Name = "ShareDescriptionTextBox";
            this.ShareDescriptionTextBox.Size = new System.Drawing.Size(199, 20);
            this.ShareDescriptionTextBox.TabIndex = 2;
            // 
            // ShareDetailsGroupBox
            // 
            this.ShareDetailsGroupBox.Controls.Add(this.ShareNamesCombobox);
            this.ShareDetailsGroupBox.Controls.Add(this.CopySharePathToClipboardLinkLabel);
            this.ShareDetailsGroupBox.Controls.Add(this.ShareUNCPathTextBox);
            this.ShareDetailsGroupBox.Controls.Add(this.label4);
            this.ShareDetailsGroupBox.Controls.Add(this.ShareDescriptionTextBox);
            this.ShareDetailsGroupBox.Controls.Add(this.label3);
            this.ShareDetailsGroupBox.Controls.Add(this.label2);
            this.ShareDetailsGroupBox.Controls.Add(this.FolderBrowseButton);
            this.ShareDetailsGroupBox.Controls.Add(this.FolderPathTextBox);
            this.ShareDetailsGroupBox.Controls.Add(this.label1);
            this.ShareDetailsGroupBox.Location = new System.Drawing.Point(11, 24);
            this.ShareDetailsGroupBox.Name = "ShareDetailsGroupBox";
            this.ShareDetailsGroupBox.Size = new System.Drawing.Size(353, 152);
            this.ShareDetailsGroupBox.TabIndex = 0;
            this.ShareDetailsGroupBox.TabStop = false;
            this.ShareDetailsGroupBox.Text = "Share Details";
            // 
            // ShareNamesCombobox
            // 
            this.ShareNamesCombobox.FormattingEnabled = true;
            this.ShareNamesCombobox.Location = new System.Drawing.Point(114, 51);
            this.ShareNamesCombobox.Name = "ShareNamesCombobox";
            this.ShareNamesCombobox.Size = new System.Drawing.Size(199, 21);
            this.ShareNamesCombobox.TabIndex = 1;
            this.ShareNamesCombobox.TextChanged += new System.EventHandler(this.ShareNamesCombobox_TextChanged);
            this.ShareNamesCombobox.SelectedIndexChanged += new System.EventHandler(this.ShareNamesCombobox_TextChanged);
            // 
            // CopySharePathToClipboardLinkLabel
            // 
            this.CopySharePathToClipboardLinkLabel.AutoSize = true;
            this.CopySharePathToClipboardLinkLabel.Enabled = false;
            this.CopySharePathToClipboardLinkLabel.Location = new System.Drawing.Point(279, 118);
            this.CopySharePathToClipboardLinkLabel.Name = "CopySharePathToClipboardLinkLabel";
            this.CopySharePathToClipboardLinkLabel.Size = new System.Drawing.Size(31, 13);
            this.CopySharePathToClipboardLinkLabel.TabIndex = 8;
            this.CopySharePathToClipboardLinkLabel.TabStop = true;
            this.CopySharePathToClipboardLinkLabel.Text = "Copy";
            this.CopySharePathToClipboardLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CopySharePathToClipboardLinkLabel_LinkClicked);
            // 
            // ShareUNCPathTextBox
            // 
            this.ShareUNCPathTextBox.Location = new System.Drawing.Point(114, 115);
            this.ShareUNCPathTextBox.Name = "ShareUNCPathTextBox";
            this.ShareUNCPathTextBox.ReadOnly = true;
            this.ShareUNCPathTextBox.Size = new System.Drawing.Size(159, 20);
            this.ShareUNCPathTextBox.TabIndex = 6;
            this.ShareUNCPathTextBox.TextChanged += new System.EventHandler(this.ShareUNCPathTextBox_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(45, 118);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(63, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Share Path:";
            // 
            // PermissionsGroupBox
            // 
            this.PermissionsGroupBox.Controls.Add(this.ReloadContactsLinkLabel);
            this.PermissionsGroupBox.Controls.Add(this.ManageContactsLinkLabel);
            this.PermissionsGroupBox.Controls.Add(this.ContactsDataGrid);
            this.PermissionsGroupBox.Location = new System.Drawing.Point(11, 182);
            this.PermissionsGroupBox.Name = "PermissionsGroupBox";
            this.PermissionsGroupBox.Size = new System.Drawing.Size(353, 196);
            this.PermissionsGroupBox.TabIndex = 1;
            this.PermissionsGroupBox.TabStop = false;
            this.PermissionsGroupBox.Text = "Permissions";
            // 
            // ReloadContactsLinkLabel
            // 
            this.ReloadContactsLinkLabel.AutoSize = true;
            this.ReloadContactsLinkLabel.Location = new System.Drawing.Point(68, 167);
            this.ReloadContactsLinkLabel.Name = "ReloadContactsLinkLabel";
            this.ReloadContactsLinkLabel.Size = new System.Drawing.Size(41, 13);
            this.ReloadContactsLinkLabel.TabIndex = 2;
            this.ReloadContactsLinkLabel.TabStop = true;
            this.ReloadContactsLinkLabel.Text = "Reload";
            this.ReloadContactsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ReloadContactsLinkLabel_LinkClicked);
            // 
            // ManageContactsLinkLabel
            // 
            this.ManageContactsLinkLabel.AutoSize = true;
            this.ManageContactsLinkLabel.Location = new System.Drawing.Point(10, 167);
            this.ManageContactsLinkLabel.Name = "ManageContactsLinkLabel";
            this.ManageContactsLinkLabel.Size = new System.Drawing.Size(52, 13);
            this.ManageContactsLinkLabel.TabIndex = 1;
            this.ManageContactsLinkLabel.TabStop = true;
            this.ManageContactsLinkLabel.Text = "Manage..";
            this.ManageContactsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ManageContactsLinkLabel_LinkClicked);
            // 
            // ContactsDataGrid
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ContactsDataGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.ContactsDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ContactsDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SelectColumn,
            this.AliasColumn,
            this.NameColumn,
            this.ReadColumn,
            this.FullControlColumn});
            this.ContactsDataGrid.ContextMenuStrip = this.ContactGridContextMenuStrip;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ContactsDataGrid.DefaultCellStyle = dataGridViewCellStyle2;
            this.ContactsDataGrid.Location = new System.Drawing.Point(13, 16);
            this.ContactsDataGrid.Name = "ContactsDataGrid";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ContactsDataGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.ContactsDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ContactsDataGrid.Size = new System.Drawing.Size(330, 148);
            this.ContactsDataGrid.TabIndex = 0;
            this.ContactsDataGrid.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.ContactsDataGrid_RowsAdded);
            // 
            // SelectColumn
            // 
            this.SelectColumn.HeaderText = "Select";
            this.SelectColumn.Name = "SelectColumn";
            this.SelectColumn.Width = 40;
            // 
            // AliasColumn
            // 
            this.AliasColumn.HeaderText = "Alias";
            this.AliasColumn.Name = "AliasColumn";
            this.AliasColumn.Width = 80;
            // 
            // NameColumn
            // 
            this.NameColumn.HeaderText = "Name (with domain)";
            this.NameColumn.Name = "NameColumn";
            this.NameColumn.Width = 150;
            // 
            // ReadColumn
            // 
            this.ReadColumn.HeaderText = "Read";
            this.ReadColumn.Name = "ReadColumn";
            this.ReadColumn.Width = 40;
            // 
            // FullControlColumn
            // 
            this.FullControlColumn.HeaderText = "Full";
            this.FullControlColumn.Name = "FullControlColumn";
            this.FullControlColumn.Width = 40;
            // 
            // ContactGridContextMenuStrip
            // 
            this.ContactGridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkContactsToolStripMenuItem,
            this.saveToolStripMenuItem});
            this.ContactGridContextMenuStrip.Name = "ContactGridContextMenuStrip";
            this.ContactGridContextMenuStrip.Size = new System.Drawing.Size(150, 48);
            // 
            // checkContactsToolStripMenuItem
            // 
            this.checkContactsToolStripMenuItem.Name = "checkContactsToolStripMenuItem";
            this.checkContactsToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.checkContactsToolStripMenuItem.Text = "Check Names";
            this.checkContactsToolStripMenuItem.Click += new System.EventHandler(this.checkContactsToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // ShareButton
            // 
            this.ShareButton.Location = new System.Drawing.Point(100, 384);
            this.ShareButton.Name = "ShareButton";
            this.ShareButton.Size = new System.Drawing.Size(84, 23);
            this.ShareButton.TabIndex = 2;
            this.ShareButton.Text = "Share";
            this.ShareButton.UseVisualStyleBackColor = true;
            this.ShareButton.Click += new System.EventHandler(this.ShareButton_Click);
            // 
            // RemoveButton
            // 
            this.RemoveButton.Enabled = false;
            this.RemoveButton.Location = new System.Drawing.Point(190, 384);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new System.Drawing.Size(84, 23);
            this.RemoveButton.TabIndex = 3;
            this.RemoveButton.Text = "Unshare";
            this.RemoveButton.UseVisualStyleBackColor = true;
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // ContactsLoadWorkerThread
            // 
            this.ContactsLoadWorkerThread.WorkerSupportsCancellation = true;
            this.ContactsLoadWorkerThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ContactsLoadWorkerThread_LoadContacts);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 414);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(374, 22);
            this.statusStrip.TabIndex = 12;
            this.statusStrip.Text = "statusStrip1";
            // 
            // StatusLabel
            // 
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(38, 17);
            this.StatusLabel.Text = "Ready";
            // 
            // AboutLinkLabel
            // 
            this.AboutLinkLabel.AutoSize = true;
            this.AboutLinkLabel.Location = new System.Drawing.Point(329, 8);
            this.AboutLinkLabel.Name = "AboutLinkLabel";
            this.AboutLinkLabel.Size = new System.Drawing.Size(35, 13);
            this.AboutLinkLabel.TabIndex = 13;
            this.AboutLinkLabel.TabStop = true;
            this.AboutLinkLabel.Text = "About";
            this.AboutLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AboutLinkLabel_LinkClicked);
            // 
            // LoadSharesBackgroundWorker
            // 
            this.LoadSharesBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.LoadSharesBackgroundWorker_DoWork);
            // 
            // EasyShareForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 436);
            this.Controls.Add(this.AboutLinkLabel);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.ShareDetailsGroupBox);
            this.Controls.Add(this.RemoveButton);
            this.Controls.Add(this.PermissionsGroupBox);
            this.Controls.Add(this.ShareButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EasyShareForm";
            this.Text = "Easy Folder Share";
            this.Load += new System.EventHandler(this.EasyShareForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EasyShareForm_KeyDown);
            this.ShareDetailsGroupBox.ResumeLayout(false);
            this.ShareDetailsGroupBox.PerformLayout();
            this.PermissionsGroupBox.ResumeLayout(false);
            this.PermissionsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ContactsDataGrid)).EndInit();
            this.ContactGridContextMenuStrip.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Delegates

        /// <summary>
        /// Nested delegate, not System.Func: four value parameters, two ref parameters and a bool
        /// result; used for CreateDirectoryShare.
        /// </summary>
        private delegate bool Func<T1, T2, T3, T4, T5, T6>(T1 p1, T2 p2, T3 p3, T4 p4, ref T5 p5, ref T6 p6);
        /// <summary>
        /// One parameter and a bool result; used for RemoveShare.
        /// </summary>
        private delegate bool Func<T1>(T1 p1);
        /// <summary>
        /// Two value parameters, one ref parameter and a bool result; used for
        /// AssignPermissionsToUsers.
        /// </summary>
        private delegate bool Func<T1, T2, T3>(T1 p1, T2 p2, ref T3 p3);
        /// <summary>
        /// Lets ShowStatusMessage marshal itself onto the UI thread.
        /// </summary>
        private delegate void ShowStatusMessageDelegate(string message, bool isError);

        #endregion
    }
}
