// Stand-in for WMI and the Windows server service, which this machine does not have (Mono's
// System.Management throws NotImplementedException for every call). It serves the classes that
// EasyShare's Win32ShareWrapper uses and does their work itself:
// - Win32_Share and Win32_LogicalShareSecuritySetting: shares and their DACLs, kept in Shares.xml
//   beside this assembly, so that a share made in one run is there in the next. Nothing is
//   served on the network.
// - Win32_Account: this machine's local accounts from /etc/passwd, with Domain the machine name
//   and SID S-1-22-1-<uid>, the usual SID of a Unix user.
// - Win32_SID: a SID string and its binary form.
// - WQL: select * from CLASS [where PROP = 'literal' [and PROP = 'literal' ...]], compared
//   case-insensitively as WMI does.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    internal static class WmiProvider
    {
        private const string Literal = @"'(?<value>(?:[^'\\]|\\.)*)'";
        private const string Condition = @"(?<property>\w+)\s*=\s*" + Literal;

        private static readonly object s_storeLock = new object();

        /// <summary>
        /// Each class here lists only some of its WMI properties; Win32_Share in WMI also has
        /// MaximumAllowed, AllowMaximum, Caption and Status. Getting or setting any other property
        /// throws ManagementException in this stub, where WMI gives the value. Win32_Share.Create
        /// here also takes no MaximumAllowed or Password, which WMI's Create has.
        /// </summary>
        private static readonly Dictionary<string, string[]> s_classes =
            new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Win32_Share", new[] { "Name", "Path", "Description", "Type" } },
            { "Win32_LogicalShareSecuritySetting", new[] { "Name" } },
            { "Win32_Account", new[] { "Name", "Domain", "SID", "FullName" } },
            { "Win32_SID", new[] { "SID", "BinaryRepresentation", "SidLength" } },
            { "Win32_Trustee", new[] { "Domain", "Name", "SID", "SidLength", "SIDString" } },
            { "Win32_ACE", new[] { "AccessMask", "AceFlags", "AceType", "Trustee" } },
            { "Win32_SecurityDescriptor", new[] { "ControlFlags", "DACL" } },
        };

        /// <summary>
        /// Class.Method: its in-parameters, then its out-parameters.
        /// </summary>
        private static readonly Dictionary<string, string[][]> s_methods =
            new Dictionary<string, string[][]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Win32_Share.Create", new[] { new[] { "Path", "Name", "Type", "Description", "Access" }, new[] { "ReturnValue" } } },
            { "Win32_Share.Delete", new[] { new string[0], new[] { "ReturnValue" } } },
            { "Win32_LogicalShareSecuritySetting.GetSecurityDescriptor", new[] { new string[0], new[] { "ReturnValue", "Descriptor" } } },
            { "Win32_LogicalShareSecuritySetting.SetSecurityDescriptor", new[] { new[] { "Descriptor" }, new[] { "ReturnValue" } } },
        };

        private static string StorePath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(WmiProvider).Assembly.Location), "Shares.xml"); }
        }

        internal static string[] PropertiesOf(string className)
        {
            string[] propertyNames;
            if (!s_classes.TryGetValue(className, out propertyNames))
            {
                throw new ManagementException("Invalid class: " + className);
            }
            return propertyNames;
        }

        internal static string[][] MethodOf(string className, string methodName)
        {
            string[][] parameterNames;
            if (!s_methods.TryGetValue(className + "." + methodName, out parameterNames))
            {
                throw new ManagementException("Invalid method: " + className + "." + methodName);
            }
            return parameterNames;
        }

        private static Match ParsePath(string path)
        {
            Match match = Regex.Match(path ?? string.Empty, @"^\s*(?<class>\w+)(?:\.(?<property>\w+)\s*=\s*" + Literal + @")?\s*$");
            if (!match.Success)
            {
                throw new ManagementException("Invalid object path: " + path);
            }
            return match;
        }

        internal static string ClassOfPath(string path)
        {
            return ParsePath(path).Groups["class"].Value;
        }

        /// <summary>
        /// Undoes the escaping of a quoted literal: \\ and \' stand for \ and '.
        /// </summary>
        private static string Unescape(string literal)
        {
            return Regex.Replace(literal, @"\\(.)", "$1");
        }

        internal static List<ManagementObject> Query(string query)
        {
            Match match = Regex.Match(query ?? string.Empty,
                @"^\s*select\s+\*\s+from\s+(?<class>\w+)(?:\s+where\s+" + Condition + @"(?:\s+and\s+" + Condition + @")*)?\s*$",
                RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query: " + query);
            }
            string className = match.Groups["class"].Value;
            string[] propertyNames = PropertiesOf(className);
            CaptureCollection properties = match.Groups["property"].Captures;
            CaptureCollection values = match.Groups["value"].Captures;
            foreach (Capture property in properties)
            {
                if (!propertyNames.Contains(property.Value, StringComparer.OrdinalIgnoreCase))
                {
                    throw new ManagementException("Invalid query: " + className + " has no property " + property.Value);
                }
            }

            List<ManagementObject> found = new List<ManagementObject>();
            foreach (Dictionary<string, object> instance in Instances(className))
            {
                bool matches = true;
                for (int i = 0; i < properties.Count; i++)
                {
                    matches &= string.Equals(Convert.ToString(instance[properties[i].Value], CultureInfo.InvariantCulture),
                        Unescape(values[i].Value), StringComparison.OrdinalIgnoreCase);
                }
                if (matches)
                {
                    // Each result's path is only the class name, so calling Get on a result throws
                    // in this stub, whereas a WMI result carries its own key path and Get reloads
                    // it.
                    ManagementObject managementObject = new ManagementObject(className);
                    foreach (string propertyName in propertyNames)
                    {
                        managementObject[propertyName] = instance[propertyName];
                    }
                    found.Add(managementObject);
                }
            }
            return found;
        }

        /// <summary>
        /// The instances of a class that can be listed; the others (Win32_SID, ...) have none.
        /// </summary>
        private static List<Dictionary<string, object>> Instances(string className)
        {
            List<Dictionary<string, object>> instances = new List<Dictionary<string, object>>();
            if (className.Equals("Win32_Account", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string line in File.ReadAllLines("/etc/passwd"))
                {
                    // name:password:uid:gid:comment:home:shell
                    string[] fields = line.Split(':');
                    if (fields.Length >= 5)
                    {
                        instances.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "Name", fields[0] },
                            { "Domain", Environment.MachineName },
                            { "SID", "S-1-22-1-" + fields[2] },
                            { "FullName", fields[4].Split(',')[0] },
                        });
                    }
                }
            }
            else if (className.Equals("Win32_Share", StringComparison.OrdinalIgnoreCase) ||
                className.Equals("Win32_LogicalShareSecuritySetting", StringComparison.OrdinalIgnoreCase))
            {
                lock (s_storeLock)
                {
                    foreach (XElement share in LoadStore().Root.Elements("Share"))
                    {
                        instances.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "Name", (string)share.Attribute("Name") },
                            { "Path", (string)share.Attribute("Path") },
                            { "Description", (string)share.Attribute("Description") },
                            { "Type", (uint)share.Attribute("Type") },
                        });
                    }
                }
            }
            return instances;
        }

        /// <summary>
        /// Loads the instance that a path Class.Key='value' names into target.
        /// </summary>
        internal static void Load(ManagementObject target, string path)
        {
            Match match = ParsePath(path);
            string className = match.Groups["class"].Value;
            if (!match.Groups["property"].Success)
            {
                throw new ManagementException("Invalid object path: " + path);
            }
            // Win32_SID here gets only SID, BinaryRepresentation and SidLength, whereas WMI's
            // Win32_SID also gives AccountName and ReferencedDomainName for the account that the
            // SID names.
            if (className.Equals("Win32_SID", StringComparison.OrdinalIgnoreCase))
            {
                string sid = Unescape(match.Groups["value"].Value);
                byte[] binarySid = SidToBinary(sid);
                target["SID"] = sid;
                target["BinaryRepresentation"] = binarySid;
                target["SidLength"] = (uint)binarySid.Length;
                return;
            }
            // In this stub the path's property need not be the class's key: any property is
            // queried and the first match is loaded, whereas a WMI object path names only key
            // properties.
            List<ManagementObject> found = Query("select * from " + className + " where " +
                match.Groups["property"].Value + " = '" + match.Groups["value"].Value + "'");
            if (found.Count == 0)
            {
                throw new ManagementException("Not found: " + path);
            }
            foreach (string propertyName in PropertiesOf(className))
            {
                target[propertyName] = found[0][propertyName];
            }
        }

        /// <summary>
        /// S-R-A-S1-S2... as revision, sub-authority count, 6-byte big-endian authority, then each
        /// sub-authority as a little-endian uint32.
        /// </summary>
        private static byte[] SidToBinary(string sid)
        {
            ManagementException notFound = new ManagementException("Not found: Win32_SID.SID='" + sid + "'");
            Match match = Regex.Match(sid, @"^S-(?<revision>\d{1,3})-(?<authority>\d{1,15})(?:-(?<sub>\d{1,10})){0,15}$", RegexOptions.IgnoreCase);
            byte revision;
            ulong authority;
            if (!match.Success || !byte.TryParse(match.Groups["revision"].Value, out revision) ||
                !ulong.TryParse(match.Groups["authority"].Value, out authority) || authority > 0xFFFFFFFFFFFF)
            {
                throw notFound;
            }
            CaptureCollection subAuthorities = match.Groups["sub"].Captures;
            List<byte> binarySid = new List<byte> { revision, (byte)subAuthorities.Count };
            for (int shift = 40; shift >= 0; shift -= 8)
            {
                binarySid.Add((byte)(authority >> shift));
            }
            foreach (Capture subAuthority in subAuthorities)
            {
                uint value;
                if (!uint.TryParse(subAuthority.Value, out value))
                {
                    throw notFound;
                }
                binarySid.AddRange(new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) });
            }
            return binarySid.ToArray();
        }

        private static XDocument LoadStore()
        {
            return File.Exists(StorePath) ? XDocument.Load(StorePath) : new XDocument(new XElement("Shares"));
        }

        private static XElement DaclToXml(object dacl)
        {
            // No DACL element stands for a null DACL.
            if (dacl == null)
            {
                return null;
            }
            XElement daclElement = new XElement("DACL");
            foreach (ManagementBaseObject ace in (ManagementBaseObject[])dacl)
            {
                ManagementBaseObject trustee = (ManagementBaseObject)ace["Trustee"];
                daclElement.Add(new XElement("ACE",
                    new XAttribute("AccessMask", Convert.ToUInt32(ace["AccessMask"])),
                    new XAttribute("AceFlags", Convert.ToUInt32(ace["AceFlags"])),
                    new XAttribute("AceType", Convert.ToUInt32(ace["AceType"])),
                    new XAttribute("Domain", (string)trustee["Domain"] ?? string.Empty),
                    new XAttribute("Name", (string)trustee["Name"] ?? string.Empty),
                    new XAttribute("SIDString", (string)trustee["SIDString"])));
            }
            return daclElement;
        }

        private static ManagementBaseObject[] DaclFromXml(XElement daclElement)
        {
            if (daclElement == null)
            {
                return null;
            }
            return daclElement.Elements("ACE").Select(aceElement =>
            {
                string sid = (string)aceElement.Attribute("SIDString");
                ManagementBaseObject trustee = new ManagementBaseObject("Win32_Trustee");
                trustee["Domain"] = (string)aceElement.Attribute("Domain");
                trustee["Name"] = (string)aceElement.Attribute("Name");
                byte[] binarySid = SidToBinary(sid);
                trustee["SID"] = binarySid;
                trustee["SidLength"] = (uint)binarySid.Length;
                trustee["SIDString"] = sid;
                ManagementBaseObject ace = new ManagementBaseObject("Win32_ACE");
                ace["AccessMask"] = (uint)aceElement.Attribute("AccessMask");
                ace["AceFlags"] = (uint)aceElement.Attribute("AceFlags");
                ace["AceType"] = (uint)aceElement.Attribute("AceType");
                ace["Trustee"] = trustee;
                return ace;
            }).ToArray();
        }

        internal static ManagementBaseObject InvokeMethod(ManagementObject target, string methodName, ManagementBaseObject inParameters)
        {
            ManagementBaseObject outParameters = new ManagementBaseObject("__PARAMETERS", MethodOf(target.ClassName, methodName)[1]);
            uint returnValue = 0;
            lock (s_storeLock)
            {
                XDocument store = LoadStore();
                bool isCreate = methodName.Equals("Create", StringComparison.OrdinalIgnoreCase);
                string shareName = (string)(isCreate ? inParameters["Name"] : target["Name"]);
                XElement share = store.Root.Elements("Share").FirstOrDefault(element =>
                    string.Equals((string)element.Attribute("Name"), shareName, StringComparison.OrdinalIgnoreCase));
                if (isCreate)
                {
                    string path = (string)inParameters["Path"];
                    ManagementBaseObject access = (ManagementBaseObject)inParameters["Access"];
                    if (string.IsNullOrEmpty(shareName))
                    {
                        returnValue = 21; // invalid parameter
                    }
                    else if (share != null)
                    {
                        returnValue = 22; // duplicate share
                    }
                    else if (!Directory.Exists(path))
                    {
                        returnValue = 24; // unknown device or directory
                    }
                    else
                    {
                        // The new share takes the DACL of the Access descriptor; none is a null DACL.
                        store.Root.Add(new XElement("Share",
                            new XAttribute("Name", shareName),
                            new XAttribute("Path", path),
                            new XAttribute("Description", (string)inParameters["Description"] ?? string.Empty),
                            new XAttribute("Type", Convert.ToUInt32(inParameters["Type"])),
                            DaclToXml(access == null ? null : access["DACL"])));
                        // A missing Access gives the share a null DACL in this stub, whereas WMI's
                        // Create gives Everyone read access to the new share.
                        store.Save(StorePath);
                    }
                }
                else if (share == null)
                {
                    returnValue = 25; // net name not found
                }
                else if (methodName.Equals("Delete", StringComparison.OrdinalIgnoreCase))
                {
                    share.Remove();
                    store.Save(StorePath);
                }
                else if (methodName.Equals("GetSecurityDescriptor", StringComparison.OrdinalIgnoreCase))
                {
                    // In this stub ControlFlags stays null, and the class has no Owner, Group or
                    // SACL properties, so reading them throws; WMI's Win32_SecurityDescriptor has
                    // all three and sets ControlFlags.
                    ManagementBaseObject descriptor = new ManagementBaseObject("Win32_SecurityDescriptor");
                    descriptor["DACL"] = DaclFromXml(share.Element("DACL"));
                    outParameters["Descriptor"] = descriptor;
                }
                else
                {
                    // Only the DACL is stored; this stub does not read the descriptor's
                    // ControlFlags, which WMI applies together with the DACL.
                    share.Elements("DACL").Remove();
                    share.Add(DaclToXml(((ManagementBaseObject)inParameters["Descriptor"])["DACL"]));
                    store.Save(StorePath);
                }
            }
            outParameters["ReturnValue"] = returnValue;
            return outParameters;
        }
    }
}
