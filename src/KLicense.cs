/*
 * Decides whether the component may run by checking a license that holds a name, company, type and
 * key list. The parameterless constructor loads comma-separated keys from a license file and
 * starts as a demo. IsLicenseValid reuses a positive result within the same day. For a demo
 * license it derives a key from a hashed hardware ID and asks a remote licensing service, with a
 * second service as fallback. A server license compares the derived key against the loaded keys,
 * while site and redistribution licenses pass without checks.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Web;
using System.IO;
using System.Security.Cryptography;

namespace ValmeRio.ASPNET.Components
{
    internal class KLicense
    {
        #region Private Constants
        private const String LICENSE_FILE_NAME = "ValmeRio.EmailAddressValidator.Lic";
        private const String EMAIL_VALIDATOR_STRING = "EMAIL VALIDATOR";
        #endregion

        #region Constructor

        public KLicense()
        {
            this.m_LicenseData = new LicenseData();
            this.m_LicenseData.Name = "";
            this.m_LicenseData.Company = "";
            this.m_LicenseData.Type = KLicenseTypes.Demo;
            this.m_LicenseData.GeneratedLicenseKey = string.Empty;
            // A missing file yields an empty string, so the key list becomes a single empty entry
            // rather than null.
            this.m_LicenseData.LicenseKey = GetLicenseKeyFromFile().Split(new char[] { ',' });
        }

        public KLicense(String name, String company, KLicenseTypes type, String[] licensekey)
        {
            this.m_LicenseData = new LicenseData();
            this.m_LicenseData.Name = name;
            this.m_LicenseData.Company = company;
            this.m_LicenseData.Type = type;
            this.m_LicenseData.LicenseKey = licensekey;
            this.m_LicenseData.GeneratedLicenseKey = string.Empty;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Builds one string by concatenation, with no separators between fields; only the heading
        /// carries HTML markup, and the comma-joined key list is appended after the type-specific
        /// label.
        /// </summary>
        public String GetLicenseInfo()
        {
            String strLicenseInfo = @"<u>License Info:</u>";

            strLicenseInfo += "Name: " + m_LicenseData.Name;
            strLicenseInfo += "Company: " + m_LicenseData.Company;
            switch (m_LicenseData.Type)
            {
                case KLicenseTypes.Demo:
                    {
                        strLicenseInfo += "License Type: Demo";
                        strLicenseInfo += "Licensed Key: ";
                    }
                    break;
                case KLicenseTypes.Server:
                    {
                        strLicenseInfo += "License Type: Single Server";
                        strLicenseInfo += "Licensed Key: ";
                    }
                    break;
                case KLicenseTypes.Site:
                    {
                        strLicenseInfo += "License Type: Single Site";
                        strLicenseInfo += "Licensed Key: ";
                    }
                    break;
                case KLicenseTypes.Redistribution:
                    {
                        strLicenseInfo += "License Type: Redistribution";
                        strLicenseInfo += "Licensed Key: ";
                    }
                    break;

                default:
                    strLicenseInfo += "Invalid License";
                    break;
            }

            if (m_LicenseData.LicenseKey != null)
            {
                strLicenseInfo += String.Join(",", m_LicenseData.LicenseKey);
            }

            return strLicenseInfo;
        }
        /// <summary>
        /// Holds the short date of the last day a positive result was refreshed. It is compared as
        /// text, so it follows the current culture's date format.
        /// </summary>
        private String m_strLastLicenseCheckedDate = string.Empty;
        public Boolean IsLicenseValid()
        {
            // A positive result is reused until the short date changes, but negative results
            // always repeat the full check. Because the date is only recorded once a true result
            // already exists, one more full check runs after the first success before the cache
            // takes effect.
            if (m_bIsLicenseValid == true)
            {
                if (m_strLastLicenseCheckedDate == DateTime.Now.ToShortDateString())
                {
                    return m_bIsLicenseValid;
                }
                else {
                    m_strLastLicenseCheckedDate = DateTime.Now.ToShortDateString();    
                }
            }
            
            Boolean bValidLicense = false;

            // With a debugger attached the check passes at once, without touching the cached flag
            // or the counter.
            if (Debugger.IsAttached == true)
            {
                return bValidLicense = true;
            }

            switch (m_LicenseData.Type)
            {
                case KLicenseTypes.Demo:
                    
                    // Once the counter exceeds 10, that is after eleven negative answers, demo
                    // checks fail locally without contacting any service.
                    if (m_nInvalidLicenseCounter > 10)
                    {
                        return m_bIsLicenseValid = false;
                    }
                    
                    // The derived key is computed once per instance and then reused. The
                    // installation ID, or the machine name if that ID is empty, gets the product
                    // text appended and is hashed again.
                    if (string.IsNullOrEmpty( m_LicenseData.GeneratedLicenseKey) == true)
                    {
                        String strInstallationID = GenerateInstallationID();
                        if (string.IsNullOrEmpty(strInstallationID) == false)
                        {
                            m_LicenseData.GeneratedLicenseKey = EncryptKey(strInstallationID + EMAIL_VALIDATOR_STRING);
                        }
                        else {
                            m_LicenseData.GeneratedLicenseKey = EncryptKey(System.Environment.MachineName + EMAIL_VALIDATOR_STRING);
                        }
                        // Forward and back slashes in the Base64 text are replaced with
                        // underscores before the key is sent.
                        m_LicenseData.GeneratedLicenseKey = m_LicenseData.GeneratedLicenseKey.Replace("/", "_").Replace("\\", "_");    
                    }


                    com.valmerio.www.KLicenseService oLicWebService = null;
                    using (oLicWebService)
                    {
                        try
                        {
                            oLicWebService = new ValmeRio.ASPNET.Components.com.valmerio.www.KLicenseService();
       
                            // A true answer from IsDemoExpired means the demo has run out, so the
                            // result is its negation; each negative answer raises the failure
                            // counter.
                            bValidLicense = !oLicWebService.IsDemoExpired(m_LicenseData.GeneratedLicenseKey);
                            if (bValidLicense == false)
                            {
                                m_nInvalidLicenseCounter++;
                            }
                            

                        }
                        catch (System.SystemException e)
                        {
                            // Any SystemException from the first service, such as a network or
                            // SOAP failure, leads to the same call on a second service client.
                            com.fenvilix.webservices.KLicenseService oLicWebService1 = null;
                            using (oLicWebService1)
                            {
                                try
                                {
                                    oLicWebService1 = new ValmeRio.ASPNET.Components.com.fenvilix.webservices.KLicenseService();

                                    bValidLicense = !oLicWebService1.IsDemoExpired(m_LicenseData.GeneratedLicenseKey);
                                    if (bValidLicense == false)
                                    {
                                        m_nInvalidLicenseCounter++;
                                    }
                                }
                                catch (System.SystemException ex)
                                {
                                    // If the second service also fails, the demo is treated as
                                    // valid, so an unreachable service does not block use.
                                    bValidLicense = true;
                                }
                            }
                        }
                        
                    }

                    break;
                case KLicenseTypes.Server:
                    // A server license whose derived key matches none of the loaded keys is
                    // downgraded to demo for this instance, so later calls take the demo path.
                    bValidLicense = IsKeyValid();
                    if (bValidLicense == false)
                    {
                        this.m_LicenseData.Type = KLicenseTypes.Demo;
                    }
                    break;

                case KLicenseTypes.Site:
                    // Site and redistribution licenses pass without any key comparison.
                    bValidLicense = true;
                    break;

                case KLicenseTypes.Redistribution:
                    bValidLicense = true;
                    break;
            }
            // Stores and returns the outcome; only a true value is later reused by the daily
            // cache.
            return m_bIsLicenseValid = bValidLicense;
        }

        public Boolean IsDemo()
        {
            return m_LicenseData.Type == KLicenseTypes.Demo;
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Derives the key from the installation ID alone, with no machine-name fallback unlike the
        /// demo path. The license is accepted when that key exactly equals any loaded key.
        /// </summary>
        private Boolean IsKeyValid()
        {
            if (this.m_LicenseData.GeneratedLicenseKey == string.Empty)
            {
                this.m_LicenseData.GeneratedLicenseKey = EncryptKey(GenerateInstallationID() + EMAIL_VALIDATOR_STRING);
            }

            Boolean bSuccess = false;

            foreach (String key in this.m_LicenseData.LicenseKey)
            {
                if (this.m_LicenseData.GeneratedLicenseKey == key)
                {
                    bSuccess = true;
                    break;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// The hardware key is hashed here, then hashed again by callers after the product text is
        /// appended.
        /// </summary>
        private String GenerateInstallationID()
        {
            return EncryptKey(KMachineInfo.GetHarwareKey());
        }
        /// <summary>
        /// Hashes the ASCII bytes with the default HashAlgorithm and Base64-encodes the digest
        /// block by block with ToBase64Transform, which turns each 3 input bytes into 4 output
        /// characters.
        /// </summary>
        private String EncryptKey(String GenerateInstallationID)
        {
            StringBuilder sb = new StringBuilder(GenerateInstallationID);
            byte[] b = System.Text.Encoding.ASCII.GetBytes(sb.ToString());
            HashAlgorithm sha = HashAlgorithm.Create();
            b = sha.ComputeHash(b);

            ToBase64Transform objToBase64Transform = new ToBase64Transform();
            // The division happens on integers before Ceiling. For a 20-byte digest, 20 / 3 gives
            // 6 blocks, so 18 bytes are encoded into 24 characters.
            int arraySize = (int)Math.Ceiling((double)(b.Length / objToBase64Transform.InputBlockSize));
            byte[] outputBytes = new byte[arraySize * objToBase64Transform.OutputBlockSize];

            for (int i = 0; i < arraySize; i++)
            {
                objToBase64Transform.TransformBlock(b,
                        i * objToBase64Transform.InputBlockSize,
                        objToBase64Transform.InputBlockSize,
                        outputBytes,
                        i * objToBase64Transform.OutputBlockSize);
            }

            return System.Text.ASCIIEncoding.ASCII.GetString(outputBytes);
        }
        /// <summary>
        /// Looks for the license file in the current directory, then one and two levels up, then in
        /// a bin folder under the application base directory. The first file found is read whole,
        /// and if none exists the result is empty.
        /// </summary>
        private String GetLicenseKeyFromFile()
        {
            String strLicenseKey = "";

            StreamReader oStreamReader = null;

            if (File.Exists(@".\" + LICENSE_FILE_NAME))
            {
                oStreamReader = File.OpenText(@".\" + LICENSE_FILE_NAME);
            }
            else if (File.Exists(@".\..\" + LICENSE_FILE_NAME))
            {
                oStreamReader = File.OpenText(@".\..\" + LICENSE_FILE_NAME);
            }
            else if (File.Exists(@".\..\..\" + LICENSE_FILE_NAME))
            {
                oStreamReader = File.OpenText(@".\..\..\" + LICENSE_FILE_NAME);
            }
            else if (File.Exists(AppDomain.CurrentDomain.BaseDirectory.ToString().Replace("/", @"\") + @"\bin\" + LICENSE_FILE_NAME))
            {
                oStreamReader = File.OpenText(AppDomain.CurrentDomain.BaseDirectory.ToString().Replace("/", @"\") + @"\bin\" + LICENSE_FILE_NAME);
            }

            if (oStreamReader != null)
            {
                strLicenseKey = oStreamReader.ReadToEnd();
                oStreamReader.Close();
            }
            return strLicenseKey;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// A value type holding the license owner, the license type, the accepted keys and the key
        /// derived on this machine.
        /// </summary>
        private struct LicenseData
        {
            public String Name;
            public String Company;
            public KLicenseTypes Type;
            public String[] LicenseKey;
            public String GeneratedLicenseKey;
        }

        private LicenseData m_LicenseData;

        internal enum KLicenseTypes
        {
            Demo,
            Site,
            Server,
            Redistribution
        };
        
        /// <summary>
        /// The last outcome of IsLicenseValid and the count of negative demo answers from the
        /// services; both live per instance.
        /// </summary>
        private Boolean m_bIsLicenseValid;
        private Int32 m_nInvalidLicenseCounter;

        #endregion
    }
}
