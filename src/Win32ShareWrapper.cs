using System;
using System.Collections.Generic;
using System.Management;
using System.IO;
using System.Diagnostics;

namespace EasyShare
{
    /// <summary>
    /// Static helpers that create, remove, list and set permissions on folder shares through the
    /// WMI classes Win32_Share, Win32_LogicalShareSecuritySetting, Win32_Account and Win32_SID.
    /// </summary>
    class Win32ShareWrapper
    {
        #region "ACE Constants"

        /// <summary>
        /// Read access.
        /// </summary>
        private static uint NTFS_READ = 0x1200a9;

        /// <summary>
        /// New versions of Windows have an additional  right: Create mailslot
        /// http://support.microsoft.com/default.aspx?scid=kb%3b%5bln%5d%3bQ243330&x=13&y=17
        /// http://en.wikipedia.org/wiki/Active_Directory#cite_note-19
        /// the NTFS "CHANGE" permission is a super-set of NTFS_READ (0x1200a9)
        /// </summary>
        private static uint NTFS_CHANGE = 0x1301bf;

        /// <summary>
        /// Full access.
        /// </summary>
        private static uint NTFS_FULLCONTROL = 0x1f01ff;

        #endregion

        #region "private methods"

        /// <summary>
        /// Escapes a value so it can be placed inside a quoted WQL string literal.
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Escaped value</returns>
        private static string EscapeWqlString(string value)
        {
            // A null value is returned as is. Concatenated into a query string it contributes no
            // characters, so the literal becomes ''.
            if (value == null)
            {
                return value;
            }
            // Backslashes are doubled before quotes are escaped. In the other order, the backslash
            // added in front of each quote would itself be doubled and the quote would end the
            // literal. Example: O'Neil becomes O\'Neil and C:\Data becomes C:\\Data.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Method searches whether the directory is already shared, if not returns null.
        /// else returns the Win32_Share Instance
        /// if more than one object exists, only the first one is returned
        /// </summary>
        /// <param name="sharedFolderName"> Name of Shared Folder to search for</param>
        /// <returns>Win32_Share Instance</returns>
        private static ManagementObject GetSharedFolderObject(string sharedFolderName)
        {
            ManagementObject managementInstance = null;
            // Returns null when no share has this name, so callers must check before use.
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_Share where Name = '" + EscapeWqlString(sharedFolderName) + "'");
            ManagementObjectCollection queryResults = query.Get();
            if (queryResults.Count > 0)
            {
                foreach (ManagementObject managementObject in queryResults)
                {
                    managementInstance = managementObject;
                    break;
                }
            }
            return managementInstance;
        }

        /// <summary>
        /// Method searches whether the directory is already shared, if not returns null.
        /// else returns the Win32_LogicalShareSecuritySetting Instance
        /// if more than one object exists, only the first one is returned
        /// </summary>
        /// <param name="sharedFolderName">Name of Shared Folder to search for</param>
        /// <returns>Win32_Share Instance</returns>
        private static ManagementObject GetSharedFolderSecuritySettingObject(string sharedFolderName)
        {
            ManagementObject managementInstance = null;
            // Returns null when the share has no security setting object or does not exist.
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_LogicalShareSecuritySetting where Name = '" + EscapeWqlString(sharedFolderName) + "'");
            ManagementObjectCollection queryResults = query.Get();
            if (queryResults.Count > 0)
            {
                foreach (ManagementObject managementObject in queryResults)
                {
                    managementInstance = managementObject;
                    break;
                }
            }
            return managementInstance;
        }

        /// <summary>
        /// Method returns the Object representing a Account on the system matching the given name
        /// Name of the account to be extracted.
        /// </summary>
        /// <param name="domain"> Domain to which the account belongs to</param>
        /// <param name="alias"> Name of the account to extract</param>
        /// <returns></returns>
        private static ManagementObject GetUserAccountObject(string domain, string alias)
        {
            ManagementObject managementInstance = null;
            // Name and domain must both match. A name given without a domain part is searched with
            // an empty domain.
            ManagementObjectSearcher query = new ManagementObjectSearcher(string.Format("select * from Win32_Account where Name = '{0}' and Domain='{1}'", EscapeWqlString(alias), EscapeWqlString(domain)));
            ManagementObjectCollection queryResults = query.Get();
            if (queryResults.Count > 0)
            {
                // Should return atmost one record in the query result
                foreach (ManagementObject managementObject in queryResults)
                {
                    managementInstance = managementObject;
                    break;
                }
            }
            return managementInstance;
        }

        /// <summary>
        /// Method creates a Security Identifer object given the ManagementObject
        /// which returns the security identifier of the account
        /// </summary>
        /// <param name="userAccountObject">ManagementObject corresponding to Win32_Account</param>
        /// <returns>Win32_SID Management Object corresponding the given User Account</returns>
        private static ManagementObject GetAccountSecurityIdentifier(ManagementBaseObject userAccountObject)
        {
            // The SID string goes straight into the object path. Get loads the instance so its
            // binary form and length can be read, and throws ManagementException if no such SID
            // exists.
            ManagementObject sidOfUser = new ManagementObject("Win32_SID.SID='" + (string)userAccountObject.Properties["SID"].Value + "'");
            sidOfUser.Get();
            return sidOfUser;
        }

        /// <summary>
        /// method creates a trustee management object. This trustee object is used to 
        /// build an object of type Win32_ACE which is part of the Dacl property of the LogicalSecuritySetting object
        /// </summary>
        /// <param name="domain">Domain of the user to which the trustee is to be assigned</param>
        /// <param name="userName">username of the user to which the trustee is to be sssigned</param>
        /// <param name="securityIdentifierOfUser">Win32_SID Management Object corresponding to User SID</param>
        /// <returns>ManagementObject corresponding to Win32_Trustee </returns>
        private static ManagementObject CreateTrustee(string domain, string userName, ManagementObject securityIdentifierOfUser)
        {
            ManagementObject trusteeObject = (new ManagementClass("Win32_Trustee")).CreateInstance();
            trusteeObject.Properties["Domain"].Value = domain;
            trusteeObject.Properties["Name"].Value = userName;
            // Win32_Trustee takes the SID in binary form here and as text in SIDString.
            trusteeObject.Properties["SID"].Value = securityIdentifierOfUser.Properties["BinaryRepresentation"].Value;
            trusteeObject.Properties["SidLength"].Value = securityIdentifierOfUser.Properties["SidLength"].Value;
            trusteeObject.Properties["SIDString"].Value = securityIdentifierOfUser.Properties["SID"].Value;
            return trusteeObject;
        }

        /// <summary>
        /// Method splits a user name of the form Domain\\UserName and sets the corresponding properties
        /// if the user name does not contain the \\ characters it sets name as UserName.
        /// </summary>
        /// <param name="fullName">containing string either in the Domain\\UserName format or in the UserName format</param>
        /// <param name="domainName">domain part of the name</param>
        /// <param name="userName">user part of the name</param>
        private static void SplitUserName(string fullName, ref string domainName, ref string userName)
        {
            domainName = string.Empty;
            userName = string.Empty;
            if (fullName.Contains("\\"))
            {
                string[] tokens = fullName.Split(new char[] { '\\' });
                if (tokens.Length >= 2)
                {
                    domainName = tokens[0].Trim();
                    userName = tokens[1].Trim();
                }
                else
                {
                    userName = fullName;
                }
            }
            else
            {
                userName = fullName;
            }
        }

        /// <summary>
        /// Method creates a ManagementObject corresponding to the Win32_ACE class
        /// which is used to define permission on the Share.
        /// </summary>
        /// <param name="trustee">ManagementObject corresponding to the Win32_Trustee class</param>
        /// <param name="deny">should the permission of deny or not</param>
        /// <param name="allowRead">Should allow read permission</param>
        /// <param name="allowFullControl">should allow full control</param>
        /// <returns>ManagementObject corresponding to the Win32_ACE class</returns>
        private static ManagementObject CreateAccessControlEntry(ManagementObject trustee, bool deny, bool allowRead, bool allowFullControl)
        {
            uint accessMask = 0; // no permissions.
            ManagementObject aceObject = (new ManagementClass("Win32_ACE")).CreateInstance();
            //define the aceObject
            if (allowFullControl)
            {
                // Full control takes precedence over read. When neither flag is set, the entry
                // carries mask 0 and grants nothing.
                accessMask = NTFS_FULLCONTROL;
            }
            else if (allowRead)
            {
                accessMask = NTFS_READ;
            }
            aceObject.Properties["AccessMask"].Value = accessMask;
            // AceFlags 0 sets no inheritance flags on the entry.
            aceObject.Properties["AceFlags"].Value = 0u;
            // AceType 0 makes an allow entry and 1 a deny entry.
            aceObject.Properties["AceType"].Value = (uint)(deny ? 1 : 0);
            aceObject.Properties["Trustee"].Value = trustee;
            return aceObject;
        }
        #endregion

        #region "public methods callable from client"

        /// <summary>
        /// Method called to create a share and assign permissions to users on the share.
        /// </summary>
        /// <param name="sharePath">Folder path to be shared</param>
        /// <param name="shareName">Name by which the shared folder can be accessed</param>
        /// <param name="shareDescription">description for the share folder</param>
        /// <param name="users">List of users to which permissions to be set</param>
        /// <param name="shareUNCPath">Network path by which the folder can be accessed</param>
        /// <returns>Warnings information from the method call</returns>
        public static bool CreateDirectoryShare(string sharePath, string shareName, string shareDescription, User[] users, ref string shareUNCPath, ref string[] warnings)
        {
            #region "Validation"

            // All checks run before anything is created. IsShareNameAvailable queries WMI, so a
            // name already in use throws here rather than failing inside Create.
            if (sharePath == null || sharePath == string.Empty)
            {
                throw new ArgumentException("Share path cannot be empty");
            }
            if (!Directory.Exists(sharePath))
            {
                throw new ArgumentException("Share path has to be a valid folder");
            }
            if (shareName == null || shareName == string.Empty)
            {
                throw new ArgumentException("Share name cannot be empty");
            }
            if (!IsShareNameAvailable(shareName))
            {
                throw new ArgumentException("Share name is not available");
            }
            if (users == null)
            {
                throw new ArgumentException("User list cannot be null");
            }
            #endregion

            List<string> warningList = new List<string>();
            ManagementClass managementClass = new ManagementClass("Win32_Share");
            ManagementBaseObject inParams = managementClass.GetMethodParameters("Create");

            // when creating a share the ACL specified needs to be a ManagementObject
            // hence create a new Win32_SecurityDescriptor
            ManagementClass securityObject = new ManagementClass("Win32_SecurityDescriptor");
            securityObject.Properties["ControlFlags"].Value = 8; //SE_DACL_PRESENT 
            inParams["Path"] = sharePath;
            inParams["Name"] = shareName;
            inParams["Description"] = shareDescription;
            // Type 0 asks Win32_Share.Create for a disk drive share.
            inParams["Type"] = 0x0;
            inParams["Access"] = securityObject;
            ManagementBaseObject outParams = managementClass.InvokeMethod("Create", inParams, null);
            // Any nonzero ReturnValue means the share was not created. In that case shareUNCPath
            // and warnings are left unchanged.
            if (outParams != null && (UInt32)outParams.Properties["ReturnValue"].Value == 0)
            {
                // The UNC path uses this machine's name, e.g. \\HOST\Docs for a share named Docs.
                shareUNCPath = string.Format(@"\\{0}\{1}", System.Environment.MachineName, shareName);
                // Share created successfully
                if (users != null && users.Length > 0)
                {
                    string[] tempWarnings = null;
                    // The share was already created above, so a false result here still leaves the
                    // new share in place.
                    bool assigned = AssignPermissionsToUsers(shareName, users, ref tempWarnings);
                    if (tempWarnings != null)
                    {
                        warningList.AddRange(tempWarnings);
                    }
                    warnings = warningList.ToArray();
                    return assigned;
                }
                else
                {
                    // With an empty users array the share keeps the security it was created with,
                    // and only a warning is returned.
                    string invalidUserNameString = "No valid usernames given. Default permissions set.";
                    warningList.Add(invalidUserNameString);
                    Trace.WriteLine(invalidUserNameString);
                    warnings = warningList.ToArray();
                    return true;
                }
            }
            return false; // failure while creating 
        }

        /// <summary>
        /// Method assigns permissions to list of users given for the given shared folder.
        /// </summary>
        /// <param name="shareName">Name of the shared folder.</param>
        /// <param name="users"> List of users for which permissions to be set. </param>
        /// <returns> Warnings information from the method call </returns>
        public static bool AssignPermissionsToUsers(string shareName, User[] users, ref string[] warnings)
        {
            List<string> warningList = new List<string>();
            // The share must already exist. Otherwise false is returned and warnings is left
            // unchanged.
            ManagementObject sharedFolderSecuritySettingsObject = GetSharedFolderSecuritySettingObject(shareName);
            if (sharedFolderSecuritySettingsObject == null)
            {
                Trace.WriteLine("The shared folder with given name does not exist");
                return false;
            }

            ManagementBaseObject outParams = sharedFolderSecuritySettingsObject.InvokeMethod("GetSecurityDescriptor", null, null);
            if (outParams == null)
            {
                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error extracting security descriptor of the shared path {0}.", shareName));
                return false;
            }

            // ReturnValue arrives boxed as an unsigned value. Convert.ToInt32 reads it, where a
            // direct (int) cast would throw InvalidCastException.
            int sdReturnValue = Convert.ToInt32(outParams.Properties["ReturnValue"].Value);
            if (sdReturnValue != 0)
            {
                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error extracting security descriptor of the shared path {0}. Error Code{1}.", shareName, sdReturnValue.ToString()));
                return false;
            }

            // get the existing security descriptor object that was returned by the GetSecurityDescriptor method.
            ManagementBaseObject securityDescriptorOfSharedFolder = (ManagementBaseObject)outParams.Properties["Descriptor"].Value;

            // The entries gathered here become the whole new DACL of the share. Any entry already
            // on the descriptor, including ones for accounts not in users, is dropped rather than
            // merged.
            List<ManagementObject> newDacl = new List<ManagementObject>();
            for (int j = 0; j < users.Length; j++)
            {
                string domain = string.Empty;
                string alias = string.Empty;
                SplitUserName(users[j].UserName, ref domain, ref alias);
                // for each user - lookup user account and SID
                ManagementObject userAccountObject = GetUserAccountObject(domain, alias);
                if (userAccountObject != null)
                {
                    ManagementObject sid = new ManagementObject("Win32_SID.SID='" + (string)userAccountObject.Properties["SID"].Value + "'");
                    sid.Get();

                    // for each user create a trustee 
                    ManagementObject trustee = CreateTrustee(domain, alias, sid);

                    // Assigning permissions to the trustee - Win32_ACE class
                    ManagementObject ace = CreateAccessControlEntry(trustee,false, users[j].AllowRead, users[j].AllowFullControl);

                    // add the ace to the Dacl array of the security object.
                    // add all of them and set on to the existing security descriptor at the end
                    newDacl.Add(ace);
                }
                else
                {
                    // An unresolved account is reported and skipped, and the remaining users are
                    // still processed.
                    string warning = "The user with Domain-'" + domain + "' and Name-'" + alias + "' could not be found. No permissions set for the user";
                    warningList.Add(warning);
                    Trace.WriteLine(warning);
                }
            }
            // When no account resolved, the existing descriptor is left as it was.
            if (newDacl.Count > 0)
            {

                // we modify the securityDescriptor that was extracted above with the new DACL list we have created. and invoke the
                // set method again.
                securityDescriptorOfSharedFolder.Properties["DACL"].Value = newDacl.ToArray();
                ManagementBaseObject setAclParams = sharedFolderSecuritySettingsObject.GetMethodParameters("SetSecurityDescriptor");
                setAclParams["Descriptor"] = securityDescriptorOfSharedFolder;
                ManagementBaseObject setAclResult = sharedFolderSecuritySettingsObject.InvokeMethod("SetSecurityDescriptor", setAclParams, null);
                // A nonzero ReturnValue, such as 2 for access denied, means the DACL was not set.
                if (setAclResult == null || Convert.ToInt32(setAclResult.Properties["ReturnValue"].Value) != 0)
                {
                    Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error setting security descriptor of the shared path {0}.", shareName));
                    return false;
                }
            }
            else
            {
                string invalidUserNameString = "No valid usernames given. Default permissions set.";
                warningList.Add(invalidUserNameString);
                Trace.WriteLine(invalidUserNameString);
            }

            warnings = warningList.ToArray();
            return true;
        }

        /// <summary>
        /// Method removes a shared folder with the given share name
        /// </summary>
        /// <param name="shareName"> Name of the sharedFolder to be removed</param>
        /// <returns>true/false</returns>
        public static bool RemoveShare(string shareName)
        {
            #region "Validation"
            if (shareName == null || shareName == string.Empty)
            {
                throw new ArgumentException("shareName cannot be empty");
            }
            #endregion
            ManagementObject sharedFolderObject = GetSharedFolderObject(shareName);
            if (sharedFolderObject != null)
            {
                // Delete removes only the share, and the folder and its files stay on disk.
                ManagementBaseObject outParams = sharedFolderObject.InvokeMethod("Delete", null, null);
                if (outParams != null)
                {
                    if ((UInt32)outParams.Properties["ReturnValue"].Value == 0)
                    {
                        return true;
                    }
                }
            }
            else
            {
                Trace.WriteLine("Share with name '" + shareName + "' does not exist. Count not delete share");
            }
            return false;
        }

        /// <summary>
        /// method checks if a share name is available/unused by looking to the currently
        /// existing shares on the machine.
        /// </summary>
        /// <param name="shareName">Share name to look for</param>
        /// <returns>true/false</returns>
        public static bool IsShareNameAvailable(string shareName)
        {
            bool status = true;
            // Matches on name alone, so a name in use at any path counts as taken.
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_Share where Name = '" + EscapeWqlString(shareName) + "'");
            ManagementObjectCollection queryResults = query.Get();
            if (queryResults.Count > 0)
            {
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Method checks if the share name is already used to share the specified path
        /// </summary>
        /// <param name="shareName">Name to check for</param>
        /// <param name="path">Path to check for</param>
        /// <returns>true/false</returns>
        public static bool IsShareNameUsedAtPath(string shareName, string path)
        {
            // Returns true only when a share with both this name and this path already exists.
            bool result = false;
            // Paths contain backslashes, which WQL treats as escape characters, so C:\Data has to
            // be sent as C:\\Data to match.
            path = EscapeWqlString(path);
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_Share where Name = '" + EscapeWqlString(shareName) + "' and Path = '" + path + "'");
            ManagementObjectCollection queryResults = query.Get();
            if (queryResults.Count > 0)
            {
                result = true;
            }
            return result;
        }
        #endregion

        public static Share[] GetAllShareNames(string path)
        {
            path = EscapeWqlString(path);
            List<Share> shareList = new List<Share>();
            ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_Share where Path = '" + path + "'");
            ManagementObjectCollection queryResults = query.Get();
            if (queryResults.Count > 0)
            {
                foreach (ManagementObject managementObject in queryResults)
                {
                    Share share = new Share();
                    string name = managementObject.Properties["Name"].Value.ToString();
                    share.ShareName = name;
                    share.UsersList = new List<User>();
                    shareList.Add(share);

                    // Each share is looked up again by name to reach its security setting. A share
                    // without one is still returned, with an empty UsersList.
                    ManagementObject sharedFolderSecuritySettingsObject = GetSharedFolderSecuritySettingObject(name);
                    if (sharedFolderSecuritySettingsObject == null)
                    {
                        Trace.WriteLine("The shared folder with name " + name + " does not exist");
                    }
                    else
                    {
                        ManagementBaseObject outParams = sharedFolderSecuritySettingsObject.InvokeMethod("GetSecurityDescriptor", null, null);
                        if (outParams == null)
                        {
                            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error extracting security descriptor of the shared path {0}.", name));

                        }
                        else
                        {
                            int sdReturnValue = Convert.ToInt32(outParams.Properties["ReturnValue"].Value);
                            if (sdReturnValue != 0)
                            {
                                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error extracting security descriptor of the shared path {0}. Error Code{1}.", name, sdReturnValue.ToString()));
                            }
                            else
                            {
                                // get the existing security descriptor object that was returned by the GetSecurityDescriptor method.
                                ManagementBaseObject securityDescriptorOfSharedFolder = (ManagementBaseObject)outParams.Properties["Descriptor"].Value;

                                // A null DACL leaves the share with an empty UsersList.
                                ManagementBaseObject[] acesInfo = (ManagementBaseObject[])securityDescriptorOfSharedFolder.Properties["DACL"].Value;

                                if (acesInfo != null)
                                {
                                    foreach (ManagementBaseObject ace in acesInfo)
                                    {
                                        // AccessMask and AceType are unsigned 32-bit values and
                                        // are unboxed as uint.
                                        uint accessMask = (uint)ace.Properties["AccessMask"].Value;
                                        uint aceType = (uint)ace.Properties["AceType"].Value;
                                        ManagementBaseObject trustee = (ManagementBaseObject)ace.Properties["Trustee"].Value;
                                        User shareUser = new User();
                                        // Only allow entries (AceType 0) are listed. Deny entries
                                        // are skipped, so an account that is only denied does not
                                        // appear at all.
                                        if (aceType == 0)
                                        {
                                            shareUser.UserName = (string)trustee.Properties["Domain"].Value + "\\" + (string)trustee.Properties["Name"].Value;
                                            // A right counts only when every bit of its mask is
                                            // present. Full control (0x1f01ff) contains all read
                                            // bits (0x1200a9), so a full-control entry reports
                                            // both flags, while a change entry (0x1301bf) reports
                                            // read only.
                                            shareUser.AllowRead = (accessMask & NTFS_READ) == NTFS_READ;
                                            shareUser.AllowFullControl = (accessMask & NTFS_FULLCONTROL) == NTFS_FULLCONTROL;
                                            share.UsersList.Add(shareUser);
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
            }
            return shareList.ToArray();
        }

        /// <summary>
        /// Resolves each name to an account and collects the names with no match. userMap maps each
        /// name that resolves to the account's full name, once however often the name is given.
        /// Only ManagementException turns into a false result.
        /// </summary>
        public static bool GetInvalidUsers(string[] userNames, ref string[] invalidNames, ref Dictionary<string, string> userMap)
        {
            try
            {
                List<string> invalidNamesList = new List<string>();
                // userMap is replaced on every call, even when the method later returns false,
                // while invalidNames is assigned only on success.
                userMap = new Dictionary<string, string>();
                for (int i = 0; i < userNames.Length; i++)
                {
                    string domain = string.Empty;
                    string alias = string.Empty;
                    SplitUserName(userNames[i], ref domain, ref alias);
                    ManagementObjectSearcher query = new ManagementObjectSearcher(string.Format("select * from Win32_Account where Name = '{0}' and Domain='{1}'", EscapeWqlString(alias), EscapeWqlString(domain)));
                    ManagementObjectCollection queryResults = query.Get();
                    if (queryResults.Count > 0)
                    {
                        foreach (ManagementObject managementObject in queryResults)
                        {
                            // Groups and system accounts have no FullName property; they, and a
                            // user whose FullName is null, map to an empty full name.
                            string fullName = string.Empty;
                            try
                            {
                                fullName = Convert.ToString(managementObject.Properties["FullName"].Value);
                            }
                            catch (ManagementException)
                            {
                            }
                            userMap[userNames[i]] = fullName;
                        }
                        continue;
                    }
                    invalidNamesList.Add(userNames[i]);
                }
                invalidNames = invalidNamesList.ToArray();
                return true;
            }
            catch (ManagementException ex)
            {
                Trace.WriteLine("Error occurred while searching for names : " + ex.ToString());
                return false;
            }
        }
    }
}
