using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The stores are files beside the assemblies, and the window is one display: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyShare.Tests
{
    /// <summary>
    /// Drives the program's windows as a user would: finds controls by name, clicks, answers
    /// message boxes and waits for the work the window hands to other threads.
    /// </summary>
    static class TestWindow
    {
        public static readonly string Root = Environment.MachineName + "\\root";

        /// <summary>
        /// Empties the contacts and shares stores and gives a new folder to share.
        /// </summary>
        public static string ResetStoresAndMakeFolder()
        {
            string binFolder = Path.GetDirectoryName(typeof(ContactManager).Assembly.Location);
            File.Delete(Path.Combine(binFolder, "Contacts.xml"));
            File.Delete(Path.Combine(binFolder, "Shares.xml"));
            string folder = Path.Combine(Path.GetTempPath(), "EasyShareTest" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static EasyShareForm Open(EasyShareForm form)
        {
            form.Show();
            PumpUntil(() => Status(form) == "Contacts loaded");
            return form;
        }

        public static void PumpUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition(), "timed out");
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static string Status(EasyShareForm form)
        {
            return Find<StatusStrip>(form, "statusStrip").Items["StatusLabel"].Text;
        }

        public static DataGridView Grid(EasyShareForm form)
        {
            return Find<DataGridView>(form, "ContactsDataGrid");
        }

        /// <summary>
        /// Adds a grid row for a user, with Select checked, as a user types one.
        /// </summary>
        public static DataGridViewRow AddUserRow(EasyShareForm form, string name, bool fullControl)
        {
            DataGridView grid = Grid(form);
            DataGridViewRow row = grid.Rows[grid.Rows.Add()];
            row.Cells["NameColumn"].Value = name;
            row.Cells["SelectColumn"].Value = true;
            row.Cells["FullControlColumn"].Value = fullControl;
            return row;
        }

        /// <summary>
        /// Runs an action of the window, answering every message box it shows; gives their number.
        /// Wait dialogs are left to close themselves, and fail the test when they do not.
        /// </summary>
        public static int Answering(DialogResult answer, Action action)
        {
            int answered = 0;
            bool waitedTooLong = false;
            Stopwatch watch = Stopwatch.StartNew();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 50;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        if (!(box is WaitForm))
                        {
                            box.DialogResult = answer;
                            answered++;
                        }
                        else if (watch.Elapsed > TimeSpan.FromSeconds(10))
                        {
                            waitedTooLong = true;
                            box.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
            Assert.False(waitedTooLong, "a wait dialog did not close itself");
            return answered;
        }

        public static int Click(EasyShareForm form, string buttonName, DialogResult answer = DialogResult.OK)
        {
            return Answering(answer, () => Find<Button>(form, buttonName).PerformClick());
        }

        public static void ClickLink(Control parent, string linkName)
        {
            LinkLabel link = Find<LinkLabel>(parent, linkName);
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }
    }
}
