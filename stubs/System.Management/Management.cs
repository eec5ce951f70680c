// Stand-in for Windows Management Instrumentation (System.Management), which this machine lacks:
// Mono's own System.Management throws NotImplementedException. It holds only the members that
// src/KMachineInfo.cs calls. No machine here has WMI classes, so GetInstances() finds no instances.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementClass
    {
        public ManagementClass(string path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection();
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_Objects = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return m_Objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly PropertyDataCollection m_Properties = new PropertyDataCollection();

        public PropertyDataCollection Properties
        {
            get { return m_Properties; }
        }

        public object this[string propertyName]
        {
            get { return m_Properties[propertyName].Value; }
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> m_Properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData oProperty;
                if (!m_Properties.TryGetValue(propertyName, out oProperty))
                {
                    throw new ManagementException("Not found");
                }
                return oProperty;
            }
        }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
