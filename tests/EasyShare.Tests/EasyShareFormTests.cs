/*
 * Drives EasyShareForm through its controls against real shares and the contacts store. The tests
 * cover loading a shared folder, filling the grid from contacts, creating, modifying and removing
 * shares, input refusals, name checking, saving contacts and the wait dialog. Each test gets empty
 * stores and its own folder from the field initializer. The form's background work is awaited by
 * polling the status text or button captions with PumpUntil. Message boxes are answered through
 * TestWindow.Answering, whose return counts them. Shares are set up directly with
 * Win32ShareWrapper, and results are read back with GetAllShareNames.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EasyShare.Tests
{
    /// <summary>
    /// The jobs of the window, driven through its controls.
    /// </summary>
    public class EasyShareFormTests
    {
        /// <summary>
        /// Runs for each test instance, deleting Contacts.xml and Shares.xml and making a new temp
        /// folder.
        /// </summary>
        private readonly string m_folder = TestWindow.ResetStoresAndMakeFolder();

        /// <summary>
        /// Creates the share without the form. The assertion makes a failed setup fail here rather
        /// than in later checks. The UNC path and warnings are discarded.
        /// </summary>
        private static void ShareFolder(string folder, string shareName, params User[] users)
        {
            string uncPath = null;
            string[] warnings = null;
            Assert.True(Win32ShareWrapper.CreateDirectoryShare(folder, shareName, "", users, ref uncPath, ref warnings));
        }

        /// <summary>
        /// Read is always granted; full control only when asked for.
        /// </summary>
        private static User RootUser(bool fullControl)
        {
            return new User { UserName = TestWindow.Root, AllowRead = true, AllowFullControl = fullControl };
        }

        /// <summary>
        /// Setting the path text is expected to start the form's load of that folder's shares, and
        /// "Share information loaded" in the status marks its end.
        /// </summary>
        private EasyShareForm OpenOnFolder()
        {
            EasyShareForm form = TestWindow.Open(new EasyShareForm());
            TestWindow.Find<TextBox>(form, "FolderPathTextBox").Text = m_folder;
            TestWindow.PumpUntil(() => TestWindow.Status(form) == "Share information loaded");
            return form;
        }

        [Fact]
        public void StartOnASharedFolderShowsItsShareAndMarksItsUsers()
        {
            // Takes the first ':'-separated field of the second /etc/passwd line, prefixed with
            // the machine name, to get a second real account besides root.
            string otherAccount = Environment.MachineName + "\\" + File.ReadLines("/etc/passwd").Skip(1).First().Split(':')[0];
            new ContactManager().SaveContact(TestWindow.Root, "me");
            ShareFolder(m_folder, "Docs", RootUser(true),
                new User { UserName = otherAccount, AllowRead = true });

            // The path is passed quoted, as on a command line. The assertion below expects the
            // text box to show it without quotes.
            EasyShareForm form = TestWindow.Open(new EasyShareForm("\"" + m_folder + "\""));
            // The caption turns from "Share" to "Modify" once the form has found a share at the
            // folder.
            TestWindow.PumpUntil(() => TestWindow.Find<Button>(form, "ShareButton").Text == "Modify");

            Assert.Equal(m_folder, TestWindow.Find<TextBox>(form, "FolderPathTextBox").Text);
            Assert.Equal("Docs", TestWindow.Find<ComboBox>(form, "ShareNamesCombobox").Text);
            Assert.True(TestWindow.Find<Button>(form, "RemoveButton").Enabled);
            DataGridViewRow[] rows = TestWindow.Grid(form).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToArray();
            Assert.Equal(new[] { TestWindow.Root, otherAccount }, rows.Select(r => (string)r.Cells["NameColumn"].Value));
            // Row 0 is root, given full control, so Select, Read and FullControl are all checked.
            // Row 1 is the other account, with read only.
            Assert.Equal(new object[] { true, true, true }, new[] { "SelectColumn", "ReadColumn", "FullControlColumn" }.Select(c => rows[0].Cells[c].Value));
            Assert.Equal(new object[] { true, true, false }, new[] { "SelectColumn", "ReadColumn", "FullControlColumn" }.Select(c => rows[1].Cells[c].Value));

            // Typed again after another folder, the folder's share is selected and known once more.
            TextBox folderPath = TestWindow.Find<TextBox>(form, "FolderPathTextBox");
            // The parent folder has no share, so the caption returns to "Share". Typing the folder
            // again must find "Docs" and enable Remove once more.
            folderPath.Text = Path.GetDirectoryName(m_folder);
            TestWindow.PumpUntil(() => TestWindow.Find<Button>(form, "ShareButton").Text == "Share");
            folderPath.Text = m_folder;
            TestWindow.PumpUntil(() => TestWindow.Find<Button>(form, "ShareButton").Text == "Modify");
            Assert.True(TestWindow.Find<Button>(form, "RemoveButton").Enabled);
            form.Close();
        }

        [Fact]
        public void SavedContactsFillTheGridMostSharedFirstAndReloadReadsThemAgain()
        {
            ContactManager contactManager = new ContactManager();
            contactManager.SaveContact("HOST\\ann", "Ann");
            contactManager.SaveContact("HOST\\bob", "Bob");
            contactManager.IncrementShareCount(new[] { new User { UserName = "HOST\\bob" } });
            EasyShareForm form = TestWindow.Open(new EasyShareForm());
            DataGridView grid = TestWindow.Grid(form);
            // Bob's share count of 1 puts him before Ann. Only two rows are taken because the grid
            // also holds its new-row placeholder.
            Assert.Equal(new object[] { "Bob", "Ann" }, grid.Rows.Cast<DataGridViewRow>().Take(2).Select(r => r.Cells["AliasColumn"].Value));
            // A contact row comes in with Read checked although it was never shared.
            Assert.Equal(true, grid.Rows[1].Cells["ReadColumn"].Value);

            contactManager.SaveContact("HOST\\cy", "Cy");
            TestWindow.ClickLink(form, "ReloadContactsLinkLabel");
            // Three contacts plus the new-row placeholder give 4. Cy has no shares and comes after
            // both earlier contacts.
            TestWindow.PumpUntil(() => grid.Rows.Count == 4);
            Assert.Equal("HOST\\cy", grid.Rows[2].Cells["NameColumn"].Value);
            form.Close();
        }

        [Fact]
        public void ShareCreatesTheShareForTheSelectedUsersAndWarnsOfUnknownNames()
        {
            new ContactManager().SaveContact(TestWindow.Root, "me");
            EasyShareForm form = OpenOnFolder();
            string shareName = Path.GetFileName(m_folder);
            Assert.Equal(shareName, TestWindow.Find<ComboBox>(form, "ShareNamesCombobox").Text);
            Assert.Equal("Share", TestWindow.Find<Button>(form, "ShareButton").Text);
            TestWindow.Grid(form).Rows[0].Cells["SelectColumn"].Value = true;
            // MACHINE\rootnobody is no account, and it is added selected, so the share is asked
            // for with a name that cannot be resolved.
            TestWindow.AddUserRow(form, TestWindow.Root + "nobody", false);

            // Every message box raised during the share is answered Yes.
            TestWindow.Click(form, "ShareButton", DialogResult.Yes);

            // The unresolvable name turns the result into warnings rather than a failure. Only
            // root, read only, ends up in the share's permissions.
            Assert.Equal("Share created with warnings", TestWindow.Status(form));
            string uncPath = @"\\" + Environment.MachineName + @"\" + shareName;
            Assert.Equal(uncPath, TestWindow.Find<TextBox>(form, "ShareUNCPathTextBox").Text);
            Assert.Equal("Modify", TestWindow.Find<Button>(form, "ShareButton").Text);
            User user = Win32ShareWrapper.GetAllShareNames(m_folder).Single(s => s.ShareName == shareName).UsersList.Single();
            Assert.True(user.AllowRead && !user.AllowFullControl);
            string log = Path.Combine(Path.GetDirectoryName(typeof(EasyShareForm).Assembly.Location), "Error.txt");
            // The warning is written to Error.txt beside the assembly, with the name logged
            // without its machine part.
            Assert.Contains("Name-'rootnobody' could not be found", File.ReadAllText(log));
            DataTable contacts = null;
            // The share count need not be written by the time the click returns, so a new manager
            // polls until root's count is 1.
            TestWindow.PumpUntil(() => new ContactManager().GetAllContacts(ref contacts) && (int)contacts.Rows[0]["ShareCount"] == 1);

            Assert.True(TestWindow.Find<LinkLabel>(form, "CopySharePathToClipboardLinkLabel").Enabled);
            TestWindow.ClickLink(form, "CopySharePathToClipboardLinkLabel");
            Assert.Equal(uncPath, Clipboard.GetText());
            form.Close();
        }

        [Fact]
        public void ModifyReplacesThePermissionsOfTheShare()
        {
            ShareFolder(m_folder, "Docs", RootUser(false));
            EasyShareForm form = OpenOnFolder();
            // Loading the folder finds "Docs" and turns the caption to Modify before the grid is
            // edited.
            TestWindow.PumpUntil(() => TestWindow.Find<Button>(form, "ShareButton").Text == "Modify");
            // Read is still checked from the loaded share; FullControl is added on top.
            TestWindow.Grid(form).Rows[0].Cells["FullControlColumn"].Value = true;

            TestWindow.Click(form, "ShareButton");

            Assert.Equal("Share modified successfully", TestWindow.Status(form));
            // Modify replaces the permission list, so exactly one entry holding both rights is
            // expected.
            User user = Win32ShareWrapper.GetAllShareNames(m_folder).Single().UsersList.Single();
            Assert.True(user.AllowRead && user.AllowFullControl);
            form.Close();
        }

        [Fact]
        public void UnshareRemovesTheShareAndOffersTheNextOrTheFolderName()
        {
            ShareFolder(m_folder, "First", RootUser(false));
            ShareFolder(m_folder, "Second", RootUser(false));
            EasyShareForm form = OpenOnFolder();
            ComboBox shareNames = TestWindow.Find<ComboBox>(form, "ShareNamesCombobox");
            // With two shares on the folder, "First" is selected when it loads.
            TestWindow.PumpUntil(() => shareNames.Text == "First");

            // Removing the selected share moves the combo to the next one, and "Second" stays on
            // disk.
            TestWindow.Click(form, "RemoveButton");
            Assert.Equal("Second", shareNames.Text);
            Assert.Equal(new[] { "Second" }, Win32ShareWrapper.GetAllShareNames(m_folder).Select(s => s.ShareName));

            TestWindow.Click(form, "RemoveButton");
            Assert.Equal("Share successfully deleted", TestWindow.Status(form));
            // With no share left, the combo falls back to the folder's own name. The form returns
            // to its unshared state: Share caption, with Remove and the copy link disabled.
            Assert.Equal(Path.GetFileName(m_folder), shareNames.Text);
            Assert.Empty(Win32ShareWrapper.GetAllShareNames(m_folder));
            Assert.Equal("Share", TestWindow.Find<Button>(form, "ShareButton").Text);
            Assert.False(TestWindow.Find<Button>(form, "RemoveButton").Enabled);
            Assert.False(TestWindow.Find<LinkLabel>(form, "CopySharePathToClipboardLinkLabel").Enabled);
            form.Close();
        }

        [Fact]
        public void ShareIsRefusedWithAMessageUntilPathNameAndUsersAreGiven()
        {
            string otherFolder = TestWindow.ResetStoresAndMakeFolder();
            ShareFolder(otherFolder, "Taken", RootUser(false));
            EasyShareForm form = TestWindow.Open(new EasyShareForm());
            TextBox folderPath = TestWindow.Find<TextBox>(form, "FolderPathTextBox");
            ComboBox shareNames = TestWindow.Find<ComboBox>(form, "ShareNamesCombobox");

            // With no folder path, the share is refused. Click returns the number of boxes
            // answered, so each refusal here must show exactly one.
            Assert.Equal(1, TestWindow.Click(form, "ShareButton"));
            // A folder that does not exist.
            folderPath.Text = m_folder + "-missing";
            Assert.Equal(1, TestWindow.Click(form, "ShareButton"));
            folderPath.Text = m_folder;
            TestWindow.PumpUntil(() => TestWindow.Status(form) == "Share information loaded");
            // An empty share name.
            shareNames.Text = "";
            Assert.Equal(1, TestWindow.Click(form, "ShareButton"));
            // "Taken" is used at the other folder, so the name is refused.
            shareNames.Text = "Taken";
            Assert.Equal(1, TestWindow.Click(form, "ShareButton"));
            shareNames.Text = "Mine";
            // A selected row with an empty name is refused as well, and the next assertion shows
            // nothing was created.
            TestWindow.AddUserRow(form, "", false);
            Assert.Equal(1, TestWindow.Click(form, "ShareButton"));
            Assert.Empty(Win32ShareWrapper.GetAllShareNames(m_folder));

            // Row 0 is the empty-name row, as the reset store gives no contacts. Unchecking it
            // leaves no user selected, and the form asks first: Cancel stops the share.
            TestWindow.Grid(form).Rows[0].Cells["SelectColumn"].Value = false;
            Assert.Equal(1, TestWindow.Click(form, "ShareButton", DialogResult.Cancel));
            Assert.Empty(Win32ShareWrapper.GetAllShareNames(m_folder));
            // OK goes ahead, creating "Mine" with an empty user list.
            TestWindow.Click(form, "ShareButton", DialogResult.OK);
            Assert.Empty(Win32ShareWrapper.GetAllShareNames(m_folder).Single(s => s.ShareName == "Mine").UsersList);
            form.Close();
        }

        [Fact]
        public void CheckNamesReportsTheHighlightedNamesThatAreNotAccounts()
        {
            EasyShareForm form = TestWindow.Open(new EasyShareForm());
            DataGridViewRow rootRow = TestWindow.AddUserRow(form, TestWindow.Root, false);
            DataGridViewRow noDomainRow = TestWindow.AddUserRow(form, "root", false);
            DataGridViewRow unknownRow = TestWindow.AddUserRow(form, TestWindow.Root + "nobody", false);
            DataGridViewRow aliasOnlyRow = TestWindow.AddUserRow(form, null, false);
            aliasOnlyRow.Cells["AliasColumn"].Value = "Al";
            DataGridViewRow rootAgainRow = TestWindow.AddUserRow(form, TestWindow.Root, false);
            ToolStripItem checkNames = TestWindow.Grid(form).ContextMenuStrip.Items["checkContactsToolStripMenuItem"];

            // Root is a valid account. "root" lacks the machine part, rootnobody is no account,
            // and the alias-only row has no name. The second root row stays unselected.
            rootRow.Selected = noDomainRow.Selected = unknownRow.Selected = aliasOnlyRow.Selected = true;
            Assert.Equal(1, TestWindow.Answering(DialogResult.OK, checkNames.PerformClick));
            Match invalidNames = Regex.Match(TestWindow.Status(form), @"^Username\(s\) - \((.*)\) are not valid$");
            // The status lists the invalid names separated by commas, with the alias-only row
            // giving an empty string. Sorting by length makes the check independent of the order
            // the form joins them in.
            Assert.Equal(new[] { "", "root", TestWindow.Root + "nobody" },
                invalidNames.Groups[1].Value.Split(',').OrderBy(n => n.Length));

            // A name given twice is checked like any other.
            noDomainRow.Selected = unknownRow.Selected = aliasOnlyRow.Selected = false;
            rootAgainRow.Selected = true;
            // The same name, selected through its second row, passes again.
            Assert.Equal(1, TestWindow.Answering(DialogResult.OK, checkNames.PerformClick));
            Assert.Equal("All user names are valid", TestWindow.Status(form));
            form.Close();
        }

        [Fact]
        public void SaveKeepsTheHighlightedRowsAsContacts()
        {
            EasyShareForm form = TestWindow.Open(new EasyShareForm());
            // The spaces around the name are trimmed before saving, since the store later holds
            // "HOST\ann".
            DataGridViewRow savedRow = TestWindow.AddUserRow(form, " HOST\\ann ", false);
            savedRow.Cells["AliasColumn"].Value = "Ann";
            DataGridViewRow bobRow = TestWindow.AddUserRow(form, "HOST\\bob", false);
            bobRow.Cells["AliasColumn"].Value = "Bob";
            DataGridViewRow noAliasRow = TestWindow.AddUserRow(form, "HOST\\cy", false);
            DataGridViewRow aliasOnlyRow = TestWindow.AddUserRow(form, null, false);
            aliasOnlyRow.Cells["AliasColumn"].Value = "Al";
            ToolStripItem save = TestWindow.Grid(form).ContextMenuStrip.Items["saveToolStripMenuItem"];
            TestWindow.Grid(form).ClearSelection();
            savedRow.Selected = noAliasRow.Selected = true;

            save.PerformClick();

            Assert.Equal("Contact(s) saved successfully", TestWindow.Status(form));
            DataTable contacts = null;
            Assert.True(new ContactManager().GetAllContacts(ref contacts));
            // Only the two highlighted rows are stored. Cy has no alias, which joins as an empty
            // text after the bar.
            Assert.Equal(new[] { "HOST\\ann|Ann", "HOST\\cy|" },
                contacts.Rows.Cast<DataRow>().Select(r => r["Name"] + "|" + r["Alias"]).OrderBy(c => c));

            // A row with no name is no contact; the other highlighted rows are still saved.
            TestWindow.Grid(form).ClearSelection();
            bobRow.Selected = aliasOnlyRow.Selected = true;
            save.PerformClick();
            // The nameless row makes the status report failure, yet Bob is still stored, bringing
            // the count to 3.
            Assert.Equal("Contact(s) save failed", TestWindow.Status(form));
            Assert.True(new ContactManager().GetAllContacts(ref contacts));
            Assert.Equal(3, contacts.Rows.Count);
            form.Close();
        }

        [Fact]
        public void AboutOpensAndClosesAndEscapeClosesTheWindow()
        {
            EasyShareForm form = TestWindow.Open(new EasyShareForm());
            Assert.Equal(1, TestWindow.Answering(DialogResult.OK, () => TestWindow.ClickLink(form, "AboutLinkLabel")));

            // OnKeyDown is protected, so reflection raises it as if Escape were pressed. The form
            // is expected to close and be disposed.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { new KeyEventArgs(Keys.Escape) });
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void WaitFormClosesItselfOnceTheOperationHasEnded()
        {
            // BeginInvoke runs the sleep on a thread-pool thread, so the dialog opens on an
            // operation still in progress.
            Action slowOperation = () => Thread.Sleep(300);
            IAsyncResult running = slowOperation.BeginInvoke(null, null);
            // Zero answered boxes means WaitForm closed itself. Answering fails the test if it
            // stays open past 10 seconds.
            Assert.Equal(0, TestWindow.Answering(DialogResult.OK,
                () => new WaitForm(running, "Operation in Progress", "Working..").ShowDialog()));
            // The dialog returned only once the operation had ended.
            Assert.True(running.IsCompleted);

            // An operation that ended before the dialog showed closes it as well.
            TestWindow.Answering(DialogResult.OK, () => new WaitForm(running, "Operation in Progress", "Working..").ShowDialog());
            // EndInvoke completes the BeginInvoke call and rethrows any exception the operation
            // raised.
            slowOperation.EndInvoke(running);
        }
    }
}
