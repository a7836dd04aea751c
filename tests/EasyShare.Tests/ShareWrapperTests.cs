/*
 * Checks the Win32ShareWrapper calls the window relies on. These are escaping of quotes and
 * backslashes in share names and paths, and the argument checks in CreateDirectoryShare. They also
 * include AssignPermissionsToUsers given only unresolvable names, and the split GetInvalidUsers
 * makes between accounts and other names. Each test starts from empty stores and a new folder.
 * Create passes an empty description and keeps the UNC path and warnings in fields for the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace EasyShare.Tests
{
    /// <summary>
    /// The rules of Win32ShareWrapper that the window's jobs rest on, as the window calls them.
    /// </summary>
    public class ShareWrapperTests
    {
        private readonly string m_folder = TestWindow.ResetStoresAndMakeFolder();
        private string m_uncPath;
        private string[] m_warnings;

        private bool Create(string path, string shareName, params User[] users)
        {
            return Win32ShareWrapper.CreateDirectoryShare(path, shareName, "", users, ref m_uncPath, ref m_warnings);
        }

        [Fact]
        public void QuotesAndBackslashesInNamesAndPathsAreEscapedInQueries()
        {
            // The folder name holds a quote and a backslash, as does the share name below.
            string folder = Directory.CreateDirectory(Path.Combine(m_folder, "a\\b'c")).FullName;
            User root = new User { UserName = TestWindow.Root, AllowRead = true };
            Assert.True(Create(folder, "O'Neil\\Docs", root));

            // Lookups by that name must still match exactly: the share is found at its own folder
            // and not at the parent folder.
            Assert.False(Win32ShareWrapper.IsShareNameAvailable("O'Neil\\Docs"));
            Assert.True(Win32ShareWrapper.IsShareNameUsedAtPath("O'Neil\\Docs", folder));
            Assert.False(Win32ShareWrapper.IsShareNameUsedAtPath("O'Neil\\Docs", m_folder));
            Assert.Equal(TestWindow.Root, Win32ShareWrapper.GetAllShareNames(folder).Single().UsersList.Single().UserName);
            Assert.True(Win32ShareWrapper.RemoveShare("O'Neil\\Docs"));
            Assert.True(Win32ShareWrapper.IsShareNameAvailable("O'Neil\\Docs"));
            // Removing the same name a second time returns false.
            Assert.False(Win32ShareWrapper.RemoveShare("O'Neil\\Docs"));
        }

        [Fact]
        public void CreateDirectoryShareRefusesBadInputBeforeCreatingAnything()
        {
            User[] users = new User[0];
            // A share with no users is created anyway, with one warning that default permissions
            // were set.
            Assert.True(Create(m_folder, "Taken"));
            Assert.Equal("No valid usernames given. Default permissions set.", m_warnings.Single());

            // Each bad argument throws before anything is created: an empty path, a folder that
            // does not exist, an empty name, a taken name, and a null user array. The last
            // assertion shows "Taken" is still the only share.
            Assert.Throws<ArgumentException>(() => Create("", "Docs", users));
            Assert.Throws<ArgumentException>(() => Create(m_folder + "-missing", "Docs", users));
            Assert.Throws<ArgumentException>(() => Create(m_folder, "", users));
            // "TAKEN" clashes with "Taken" despite the different case.
            Assert.Throws<ArgumentException>(() => Create(m_folder, "TAKEN", users));
            Assert.Throws<ArgumentException>(() => Create(m_folder, "Docs", null));
            Assert.Equal(new[] { "Taken" }, Win32ShareWrapper.GetAllShareNames(m_folder).Select(s => s.ShareName));
        }

        [Fact]
        public void AssigningOnlyUnknownUsersKeepsThePermissionsThereWere()
        {
            Assert.True(Create(m_folder, "Docs", new User { UserName = TestWindow.Root, AllowRead = true }));
            string[] warnings = null;

            // A share name that does not exist returns false.
            Assert.False(Win32ShareWrapper.AssignPermissionsToUsers("Missing", new User[0], ref warnings));
            // "root" without its machine part does not resolve. The call still returns true, but
            // it leaves root's earlier read-only entry in place and raises two warnings.
            Assert.True(Win32ShareWrapper.AssignPermissionsToUsers("Docs", new[] { new User { UserName = "root", AllowFullControl = true } }, ref warnings));

            Assert.Equal(2, warnings.Length);
            User user = Win32ShareWrapper.GetAllShareNames(m_folder).Single().UsersList.Single();
            Assert.True(user.AllowRead && !user.AllowFullControl);
        }

        [Fact]
        public void GetInvalidUsersSortsAccountsFromOtherNames()
        {
            string[] invalidNames = null;
            Dictionary<string, string> userMap = null;

            Assert.True(Win32ShareWrapper.GetInvalidUsers(new[] { TestWindow.Root, "root", TestWindow.Root + "nobody" }, ref invalidNames, ref userMap));

            // Names that resolve become the keys of userMap. The others come back in invalidNames
            // in their input order.
            Assert.Equal(new[] { "root", TestWindow.Root + "nobody" }, invalidNames);
            Assert.Equal(new[] { TestWindow.Root }, userMap.Keys);
        }
    }
}
