// Stand-in for the System.Management (WMI) assembly: the members that EasyShare calls, doing
// their work through WmiProvider.cs. See there for what it replaces and where it keeps its data.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class InvokeMethodOptions
    {
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// The properties of one object: only those of its class; any other name throws.
    /// </summary>
    public class PropertyDataCollection
    {
        private readonly string m_className;
        private readonly Dictionary<string, PropertyData> m_properties =
            new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal PropertyDataCollection(string className, string[] propertyNames)
        {
            m_className = className;
            foreach (string propertyName in propertyNames)
            {
                m_properties.Add(propertyName, new PropertyData());
            }
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData property;
                if (!m_properties.TryGetValue(propertyName, out property))
                {
                    throw new ManagementException("Not found: " + m_className + "." + propertyName);
                }
                return property;
            }
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className) : this(className, WmiProvider.PropertiesOf(className))
        {
        }

        internal ManagementBaseObject(string className, string[] propertyNames)
        {
            ClassName = className;
            Properties = new PropertyDataCollection(className, propertyNames);
        }

        internal string ClassName { get; private set; }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
            set { Properties[propertyName].Value = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string m_path;

        /// <summary>
        /// A path is a class name, or Class.Key='value' for one instance (loaded by Get).
        /// </summary>
        public ManagementObject(string path) : base(WmiProvider.ClassOfPath(path))
        {
            // In this stub the path's class is checked while the object is built, so an unknown
            // class throws here, unlike System.Management, which reports it only when the object
            // is first bound.
            m_path = path;
        }

        public void Get()
        {
            WmiProvider.Load(this, m_path);
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject("__PARAMETERS", WmiProvider.MethodOf(ClassName, methodName)[0]);
        }

        /// <summary>
        /// In this stub, options is ignored and InvokeMethodOptions has no members, unlike
        /// System.Management, where the options carry a Timeout and Context that the call honors.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            return WmiProvider.InvokeMethod(this, methodName, inParameters);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base(path)
        {
        }

        public ManagementObject CreateInstance()
        {
            return new ManagementObject(ClassName);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public int Count
        {
            get { return m_objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string m_query;

        public ManagementObjectSearcher(string queryString)
        {
            m_query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiProvider.Query(m_query));
        }
    }
}
