using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EasyShare
{
    /// <summary>
    /// Keeps the saved contacts in Contacts.xml beside the executable: Name (with domain, one
    /// contact per name, matched case-insensitively), Alias and ShareCount. Every call reads the
    /// file and every change writes it back, under one lock, since the window, the contacts dialog
    /// and worker threads share the store.
    /// </summary>
    public class ContactManager
    {
        private static readonly object s_storeLock = new object();
        private string m_contactsFilePath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Contacts.xml");

        /// <summary>
        /// Reads the contacts file, creating it empty when it is missing.
        /// </summary>
        private DataTable ReadContacts()
        {
            DataTable contacts = new DataTable("Contact");
            if (File.Exists(m_contactsFilePath))
            {
                contacts.ReadXml(m_contactsFilePath);
                return contacts;
            }
            contacts.Columns.Add("Name", typeof(string));
            contacts.Columns.Add("Alias", typeof(string));
            contacts.Columns.Add("ShareCount", typeof(int)).DefaultValue = 0;
            // A DataTable compares strings case-insensitively unless told otherwise.
            contacts.PrimaryKey = new DataColumn[] { contacts.Columns["Name"] };
            WriteContacts(contacts);
            return contacts;
        }

        private void WriteContacts(DataTable contacts)
        {
            contacts.WriteXml(m_contactsFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Gives the contacts (columns Name, Alias and ShareCount), most-shared first.
        /// </summary>
        public bool GetAllContacts(ref DataTable contacts)
        {
            try
            {
                lock (s_storeLock)
                {
                    DataView contactsView = new DataView(ReadContacts());
                    contactsView.Sort = "ShareCount DESC";
                    contacts = contactsView.ToTable();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error occurred while reading the contacts : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds the contact, or gives the contact of that name the new alias. An empty name is no
        /// contact.
        /// </summary>
        public bool SaveContact(string name, string alias)
        {
            if (name.Length == 0)
            {
                Trace.WriteLine("Error occurred while saving the contact : it has no name");
                return false;
            }
            try
            {
                lock (s_storeLock)
                {
                    DataTable contacts = ReadContacts();
                    DataRow contact = contacts.Rows.Find(name);
                    if (contact == null)
                    {
                        contacts.Rows.Add(name, alias, 0);
                    }
                    else
                    {
                        contact["Alias"] = alias;
                    }
                    WriteContacts(contacts);
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error occurred while saving the contact " + name + " : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Replaces all contacts with the rows (Name, Alias) of the given table, as edited in
        /// ManageContactsForm. A name that was saved before keeps its share count.
        /// </summary>
        public bool SaveContacts(DataTable editedContacts)
        {
            try
            {
                lock (s_storeLock)
                {
                    DataTable savedContacts = ReadContacts();
                    DataTable contacts = savedContacts.Clone();
                    foreach (DataRow editedContact in editedContacts.Rows)
                    {
                        DataRow savedContact = savedContacts.Rows.Find(editedContact["Name"]);
                        contacts.Rows.Add(editedContact["Name"], editedContact["Alias"],
                            savedContact == null ? 0 : savedContact["ShareCount"]);
                    }
                    WriteContacts(contacts);
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error occurred while saving the contacts : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds one to the share count of each contact that is one of the users. It runs on a
        /// thread-pool thread, so a failure is logged and not thrown.
        /// </summary>
        public void IncrementShareCount(User[] users)
        {
            try
            {
                lock (s_storeLock)
                {
                    DataTable contacts = ReadContacts();
                    foreach (User user in users)
                    {
                        DataRow contact = contacts.Rows.Find(user.UserName);
                        if (contact != null)
                        {
                            contact["ShareCount"] = (int)contact["ShareCount"] + 1;
                        }
                    }
                    WriteContacts(contacts);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error occurred while updating the share counts : " + ex.ToString());
            }
        }
    }
}
