/*
 * Builds a hardware identifier through Windows Management Instrumentation. It tries the first
 * logical disk's volume serial number, then processor details, then network adapter MAC addresses,
 * and stops at the first source that yields a non-empty string. The processor and MAC queries
 * swallow every failure and the disk query swallows ManagementException, returning empty in those
 * cases, so the result can be empty when no source answers.
 */
using System;
using System.Management;

namespace ValmeRio.ASPNET.Components
{
    class KMachineInfo
    {
        /// <summary>
        /// Changing this order would change the derived license key on machines where several
        /// sources answer.
        /// </summary>
        public static String GetHarwareKey()
        {
            String strHardwareKey = string.Empty;
            
            strHardwareKey = GetDiskID();

            if (string.IsNullOrEmpty(strHardwareKey))
            {
                strHardwareKey = GetCPUID();    
            }

            if (string.IsNullOrEmpty(strHardwareKey))
            {
                strHardwareKey = GetMACID();    
            }
            
            return strHardwareKey;
        }

        /// <summary>
        /// Takes the serial number of the first logical disk that reports one. A
        /// ManagementException leaves the result empty, while other exceptions propagate to the
        /// caller.
        /// </summary>
        private static String GetDiskID()
        {
            String strDiskInfo = string.Empty;

            try
            {
                ManagementObjectCollection oMoc = null;
                ManagementClass oMClass = new ManagementClass("win32_logicaldisk");
                if (oMClass != null)
                {
                    oMoc = oMClass.GetInstances();
                }
                if (oMoc != null)
                {
                    foreach (ManagementObject oManagementObject in oMoc)
                    {
                        if (oManagementObject != null)
                        {
                            if ((oManagementObject["VolumeSerialNumber"] != null && strDiskInfo == string.Empty))
                            {
                                strDiskInfo += oManagementObject["VolumeSerialNumber"].ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (ManagementException mgex)
            {
                strDiskInfo = string.Empty;
            }

            return strDiskInfo.Trim();
        }
        /// <summary>
        /// Concatenates the MAC addresses of every adapter configuration that has one, in
        /// enumeration order, and removes the colons; two adapters therefore give 24 hex
        /// characters.
        /// </summary>
        private static String GetMACID()
        {
            String strMACInfo = string.Empty;
            try
            {
                ManagementClass oMClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection oMCol = oMClass.GetInstances();

                foreach (ManagementObject oManagementObject in oMCol)
                {
                    if (oManagementObject["MacAddress"] != null)
                    {
                        strMACInfo += oManagementObject["MacAddress"].ToString();
                    }
                }
                strMACInfo = strMACInfo.Replace(":", "");
            }
            catch
            {
                strMACInfo = string.Empty;
            }

            return strMACInfo;
        }
        /// <summary>
        /// Joins the processor ID, manufacturer and system name of the first processor only. A null
        /// property or a failed query makes the whole result empty.
        /// </summary>
        private static String GetCPUID()
        {
            String strCPUInfo = string.Empty;
            try
            {
                ManagementClass oMClass = new ManagementClass("Win32_Processor");
                ManagementObjectCollection oMCol = oMClass.GetInstances();

                foreach (ManagementObject oManagementObject in oMCol)
                {
                    if (strCPUInfo == string.Empty)
                    {
                        strCPUInfo = oManagementObject.Properties["ProcessorId"].Value.ToString();

                        strCPUInfo += oManagementObject.Properties["Manufacturer"].Value.ToString();

                        strCPUInfo += oManagementObject.Properties["SystemName"].Value.ToString();

                        break;
                    }
                }
            }
            catch
            {
                strCPUInfo = string.Empty;
            }

            return strCPUInfo;
        }
    }
}
