/*
 * Tests ContactManager's contacts store: saving, ordering by share count, failing on an unreadable
 * store, and the edit dialog that writes its grid back when OK is clicked. The constructor deletes
 * the store files, so each test starts empty. SavedContacts reads through a new manager, so only
 * what reached the file is checked.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EasyShare.Tests
{
    public class ContactManagerTests
    {
        /// <summary>
        /// xUnit builds one test class instance per test, so this manager never carries state from
        /// one test to another.
        /// </summary>
        private readonly ContactManager m_contactManager = new ContactManager();

        public ContactManagerTests()
        {
            TestWindow.ResetStoresAndMakeFolder();
        }

        /// <summary>
        /// Returns each stored row as {Name, Alias} in the store's row order, read by a new manager
        /// rather than the one the test has been changing.
        /// </summary>
        private static string[][] SavedContacts()
        {
            DataTable contacts = null;
            Assert.True(new ContactManager().GetAllContacts(ref contacts));
            return contacts.Rows.Cast<DataRow>().Select(r => new[] { (string)r["Name"], (string)r["Alias"] }).ToArray();
        }

        [Fact]
        public void SavedContactsAreReadBackByANewManagerOnePerName()
        {
            Assert.True(m_contactManager.SaveContact("HOST\\ann", "Ann"));
            Assert.True(m_contactManager.SaveContact("HOST\\bob", "Bob"));
            // This name differs only in case from the first one, so it is expected to replace
            // Ann's alias rather than add a third contact. The first spelling, "HOST\ann", is
            // kept.
            Assert.True(m_contactManager.SaveContact("host\\ANN", "Annie"));

            Assert.Equal(new[] { new[] { "HOST\\ann", "Annie" }, new[] { "HOST\\bob", "Bob" } }, SavedContacts());
        }

        [Fact]
        public void IncrementShareCountPutsTheMoreSharedContactsFirst()
        {
            m_contactManager.SaveContact("HOST\\ann", "Ann");
            m_contactManager.SaveContact("HOST\\bob", "Bob");

            // "HOST\nobody" is not a saved contact and is expected to be ignored. Bob's count of 1
            // against Ann's 0 puts Bob first.
            m_contactManager.IncrementShareCount(new[] { new User { UserName = "HOST\\bob" }, new User { UserName = "HOST\\nobody" } });

            Assert.Equal("HOST\\bob", SavedContacts()[0][0]);
        }

        [Fact]
        public void AnUnreadableStoreIsReportedAndNotThrown()
        {
            // Unparsable XML in the store file beside the assembly makes every read fail. Both
            // calls must return false, and IncrementShareCount must not throw.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(ContactManager).Assembly.Location), "Contacts.xml"), "<broken");
            DataTable contacts = null;

            Assert.False(m_contactManager.GetAllContacts(ref contacts));
            Assert.False(m_contactManager.SaveContact("HOST\\ann", "Ann"));
            m_contactManager.IncrementShareCount(new[] { new User { UserName = "HOST\\ann" } });
        }

        [Fact]
        public void ManageContactsWritesEditsAndDeletionsOnOkOnly()
        {
            m_contactManager.SaveContact("HOST\\ann", "Ann");
            m_contactManager.SaveContact("HOST\\bob", "Bob");
            // Ann's count of 1 makes her row 0 and Bob row 1 in the dialog's grid, which the edits
            // below rely on.
            m_contactManager.IncrementShareCount(new[] { new User { UserName = "HOST\\ann" } });
            ManageContactsForm manageContactsForm = new ManageContactsForm(m_contactManager);
            manageContactsForm.Show();
            DataGridView grid = TestWindow.Find<DataGridView>(manageContactsForm, "ContactsDataGrid");
            grid.Rows[0].Cells["AliasColumn"].Value = "Annie";
            grid.Rows.RemoveAt(1);
            // Cell values are given alias first, then name, so this stores Name "HOST\cy" with
            // Alias "Cy".
            grid.Rows.Add("Cy", "HOST\\cy");

            TestWindow.Find<Button>(manageContactsForm, "OkButton").PerformClick();

            Assert.Equal(DialogResult.OK, manageContactsForm.DialogResult);
            Assert.Equal(new[] { new[] { "HOST\\ann", "Annie" }, new[] { "HOST\\cy", "Cy" } }, SavedContacts());

            // A second contact of the same name is refused, and the store stays as it was.
            grid.Rows.Add("Ann again", "HOST\\ANN");
            // Answering closes the message box the refusal raises, so PerformClick can return.
            TestWindow.Answering(DialogResult.OK, TestWindow.Find<Button>(manageContactsForm, "OkButton").PerformClick);
            Assert.Equal(2, SavedContacts().Length);
            manageContactsForm.Close();
        }
    }
}
