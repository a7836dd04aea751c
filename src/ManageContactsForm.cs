/*
 * Edits the saved contacts in an unbound grid. On load, each contact from the shared
 * ContactManager becomes a grid row, already most-shared first. On OK, the rows are rebuilt into a
 * Name/Alias table and handed to SaveContacts, which replaces the whole store. Nothing is written
 * while rows are being edited.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace EasyShare
{
    /// <summary>
    /// Lists the saved contacts so that they can be edited, added and deleted. OK writes the
    /// changes back through the window's ContactManager; Cancel leaves the store as it was.
    /// </summary>
    public class ManageContactsForm : System.Windows.Forms.Form
    {
        private ContactManager m_objContactManager;
        private System.Windows.Forms.DataGridView ContactsDataGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn AliasColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn NameColumn;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button CancelDialogButton;

        public ManageContactsForm(ContactManager contactManager)
        {
            InitializeComponent();
            m_objContactManager = contactManager;
        }

        private void ManageContactsForm_Load(object sender, EventArgs e)
        {
            DataTable contacts = null;
            // GetAllContacts swaps the null table for its sorted copy; when it returns false, the
            // table is still null.
            if (!m_objContactManager.GetAllContacts(ref contacts))
            {
                MessageBox.Show("Error occurred while loading the contacts from database",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }
            foreach (DataRow contact in contacts.Rows)
            {
                // Values go in grid column order, Alias then Name, matching AliasColumn and
                // NameColumn as they are added in InitializeComponent.
                ContactsDataGrid.Rows.Add(contact["Alias"], contact["Name"]);
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited before the rows are read.
            ContactsDataGrid.EndEdit();
            DataTable contacts = new DataTable();
            contacts.Columns.Add("Name", typeof(string));
            contacts.Columns.Add("Alias", typeof(string));
            foreach (DataGridViewRow contactRow in ContactsDataGrid.Rows)
            {
                // The grid's blank row for adding a contact holds no entry and is skipped.
                if (!contactRow.IsNewRow)
                {
                    contacts.Rows.Add(contactRow.Cells["NameColumn"].Value, contactRow.Cells["AliasColumn"].Value);
                }
            }
            // SaveContacts returns false when two rows share a name or a Name cell was never
            // filled in, since Name is the store's key.
            if (m_objContactManager.SaveContacts(contacts))
            {
                // Setting DialogResult closes the modal dialog; OkButton has no DialogResult of
                // its own, so after a failed save the dialog stays open for correction.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show("Contact(s) save failed. Each contact needs a name of its own.",
                    "Easy Share", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void InitializeComponent()
        {
            this.ContactsDataGrid = new System.Windows.Forms.DataGridView();
            this.AliasColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.OkButton = new System.Windows.Forms.Button();
            this.CancelDialogButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.ContactsDataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // ContactsDataGrid
            // 
            this.ContactsDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ContactsDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.AliasColumn,
            this.NameColumn});
            this.ContactsDataGrid.Location = new System.Drawing.Point(12, 12);
            this.ContactsDataGrid.Name = "ContactsDataGrid";
            this.ContactsDataGrid.Size = new System.Drawing.Size(330, 200);
            this.ContactsDataGrid.TabIndex = 0;
            // 
            // AliasColumn
            // 
            this.AliasColumn.HeaderText = "Alias";
            this.AliasColumn.Name = "AliasColumn";
            this.AliasColumn.Width = 100;
            // 
            // NameColumn
            // 
            this.NameColumn.HeaderText = "Name (with domain)";
            this.NameColumn.Name = "NameColumn";
            this.NameColumn.Width = 180;
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(186, 218);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // CancelDialogButton
            // 
            this.CancelDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelDialogButton.Location = new System.Drawing.Point(267, 218);
            this.CancelDialogButton.Name = "CancelDialogButton";
            this.CancelDialogButton.Size = new System.Drawing.Size(75, 23);
            this.CancelDialogButton.TabIndex = 2;
            this.CancelDialogButton.Text = "Cancel";
            this.CancelDialogButton.UseVisualStyleBackColor = true;
            // 
            // ManageContactsForm
            // 
            this.CancelButton = this.CancelDialogButton;
            this.ClientSize = new System.Drawing.Size(354, 253);
            this.Controls.Add(this.ContactsDataGrid);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.CancelDialogButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageContactsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Contacts";
            this.Load += new System.EventHandler(this.ManageContactsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ContactsDataGrid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
