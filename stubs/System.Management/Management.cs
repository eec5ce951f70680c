// Stand-in for Windows Management Instrumentation (System.Management), which this machine lacks:
// Mono's own System.Management throws NotImplementedException. It holds only the members that
// src/KMachineInfo.cs calls. No machine here has WMI classes, so GetInstances() finds no instances.
using System.Collections;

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
        public IEnumerator GetEnumerator()
        {
            return new ManagementObject[0].GetEnumerator();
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
        /// <summary>
        /// No WMI property is known here, so every name is not found.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get { throw new ManagementException("Not found"); }
        }
    }

    public class PropertyData
    {
        public object Value
        {
            get { return null; }
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
