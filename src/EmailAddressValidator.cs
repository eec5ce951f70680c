using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Timers;
using ValmeRio.ASPNET.Components.com.valmerio.www;
using System.Management; 

namespace ValmeRio.ASPNET.Components
{
	/// <summary>
	/// Validates one address per Validate call, stepping from blocklist through syntax, MX lookup
	/// and SMTP down to the depth set in ValidationLevel. The MX cache and the license are static,
	/// so every instance shares them.
	/// </summary>
	public sealed class EmailAddressValidator: Component
	{
		private const int DNS_TIMEOUT = 1 * 1000;
		private const int SMTP_TIMEOUT = 30;
		/// <summary>
		/// Minutes; Init turns it into m_tMXCashTimeOut, so 30 means the cache is cleared about
		/// every half hour.
		/// </summary>
		private const int MX_CASH_TIMEOUT = 30;
		private int m_nDnsTimeOut;
		private string m_strDnsServer;
		private string m_strEmailSyntaxPattern;
		private string m_strSmtpFromDomain;
		private string m_strSmtpFromEmail;
		private int m_nSmtpTimeOut;
		private string m_strSmtpTranscript;
		private bool m_bUseDnsCach;
		private TimeSpan m_tMXCashTimeOut;
		private ArrayList m_strBadEmailList;
		private ValidationLevels m_ValidateLevel;
		private ValidationLevels m_validatedLevel;
		private ArrayList m_strMailBoxDomains;
		private int m_nRetry = 5;


		/// <summary>
		/// Start of the current cache period, shared by all instances. ResetDNSCashIfRequired
		/// compares the clock against it and moves it forward when it clears the cache.
		/// </summary>
		private static DateTime m_tStartTime = DateTime.Now;
		/// <summary>
		/// MX records keyed by domain name and shared by all instances, so a reset from any
		/// instance with caching on clears the cache for all of them. It and m_tStartTime are read
		/// and changed only under lock(m_Domains).
		/// </summary>
		private static DomainList m_Domains = new DomainList();
		public event EmailValidationEventHandler EmailValidationCompleteEvent;
		
		private static KLicense m_License = new KLicense();
		/// <summary>
		/// The license is checked before Init, so a failed check throws before any state is set up.
		/// An invalid demo license gets the expiry message; any other invalid license gets the
		/// generic one.
		/// </summary>
		public EmailAddressValidator()
		{
			if(!m_License.IsLicenseValid() && m_License.IsDemo() == true)
			{
				throw new Exception("Demo Expired! Please purchase licensed copy from http://www.vendor.example/pages/purchase.aspx");		
			}

			if(!m_License.IsLicenseValid())
			{
				throw new Exception("Invalid License! Please purchase licensed copy from http://www.vendor.example/pages/purchase.aspx");		
			}
			
			Init();
		}

		/// <summary>
		/// Same license rules as the parameterless constructor. The component joins the container
		/// only after Init, and a null container throws at that point.
		/// </summary>
		public EmailAddressValidator(IContainer container)  
		{
			if(m_License.IsDemo() && !m_License.IsLicenseValid())
			{
				throw new Exception("Demo version can not run when debug is not attached! Please refer ReadMe file for more details.");		
			}
			
			if(!m_License.IsLicenseValid() )			
			{
				throw new Exception("Invalid License! Please purchase licensed copy from http://www.vendor.example/pages/purchase.aspx");		
			}

			Init();

			container.Add(this);
		}

		/// <summary>
		/// Gets or Sets the times the engine will retry for TCP data
		/// </summary>
		internal int NumberOfRetry
		{
			get
			{
				return m_nRetry;
			}
			set
			{
				m_nRetry = value;
			}
		}

		/// <summary>
		/// Gets or Sets the DNS server name
		/// </summary>
		public string DnsServer
		{
			get
			{
				return m_strDnsServer;
			}
			set
			{
				m_strDnsServer = value;
			}
		}

		/// <summary>
		/// Gets or Sets the DNS time out
		/// </summary>
		public int DnsTimeOut
		{
			get
			{
				return m_nDnsTimeOut;
			}
			set
			{
				m_nDnsTimeOut = value;
			}
		}

		/// <summary>
		/// Gets or Sets the email syntax pattern, to validate emails against, in .NET Regular Expression format
		/// </summary>
		public string EmailSyntaxPattern
		{
			get
			{
				return m_strEmailSyntaxPattern;
			}
			set
			{
				m_strEmailSyntaxPattern = value;
			}
		}

		/// <summary>
		/// Gets or Sets a list of known bad email addresses, check your domain for list guidance
		/// </summary>
		public ArrayList BadEmailAddresses
		{
			get
			{
				if(m_strBadEmailList == null)
				{
					m_strBadEmailList = new ArrayList();
				}
				return m_strBadEmailList;
			}
			set
			{
				m_strBadEmailList = value;
			}
		}

		/// <summary>
		/// Gets or Sets a list of known mailbox domains
		/// </summary>
		public ArrayList MailBoxDomains
		{
			get
			{
				if(m_strMailBoxDomains == null)
				{
					m_strMailBoxDomains = new ArrayList();
				}
				return m_strMailBoxDomains;
			}
			set 
			{
				m_strMailBoxDomains = value;
			}
		}

		/// <summary>
		/// Gets or Sets the local host server name
		/// </summary>
		public string SmtpFromDomain
		{
			get
			{
				return m_strSmtpFromDomain;
			}
			set
			{
				m_strSmtpFromDomain = value;
			}
		}

		/// <summary>
		/// Gets or Sets the email address you want to use to test Validation
		/// </summary>
		public string SmtpFromEmail
		{
			get
			{
				return m_strSmtpFromEmail;
			}
			set
			{
				m_strSmtpFromEmail = value;
			}
		}

		/// <summary>
		/// Gets or Sets the time out used for waiting for smtp data in seconds
		/// </summary>
		public int SmtpTimeOut
		{
			get
			{
				return m_nSmtpTimeOut;
			}
			set
			{
				m_nSmtpTimeOut = value;
			}
		}

		/// <summary>
		/// Gets or Sets the communications log between the validation engine and the SMTP servers queried
		/// </summary>
		public string SmtpTranscript
		{
			get
			{
				return m_strSmtpTranscript;
			}
			set
			{
				m_strSmtpTranscript = value;
			}
		}


		/// <summary>
		/// True if you want to cash domain MX records after first MX records retrieval request
		/// </summary>
		public bool UseMXCach
		{
			get
			{
				return m_bUseDnsCach;
			}
			set
			{
				m_bUseDnsCach = value;
			}
		}

		/// <summary>
		/// Gets or Sets the depth of testing
		/// </summary>
		public ValidationLevels ValidationLevel
		{
			get
			{
				return m_ValidateLevel;
			}
			set
			{
				m_ValidateLevel = value;
			}
		}

		/// <summary>
		/// Gets the level of validation you acheived
		/// </summary>
		public ValidationLevels ValidatedLevel
		{
			get
			{
				return m_validatedLevel;
			}
		}


		/// <summary>
		/// Gets or Sets the domain MX cash timeout
		/// </summary>
		public int MXCashTimeOut
		{
			get
			{
				return (int)m_tMXCashTimeOut.TotalMinutes;
			}
			set
			{
				// Stored as a TimeSpan; 45 here means a cache period of 45 minutes.
				m_tMXCashTimeOut = TimeSpan.FromMinutes(value);
			}
		}
		
		/// <summary>
		/// Performs validation
		/// </summary>
		/// <param name="emailAddress">email address to be validated</param>
		public bool Validate(string emailAddress)
		{
			// A null address throws NullReferenceException here. Trimming happens before the list
			// checks, so list entries must be stored without surrounding spaces.
			emailAddress = emailAddress.Trim();

			ResetDNSCashIfRequired();

			bool bIsValid = false;

			// Starts at None, and the checks below overwrite it with the deepest level actually
			// reached. A blocklist hit, a trusted domain or a syntax failure leaves it at None.
			m_validatedLevel = ValidationLevels.None;

			LogMessageString("Checking in Bad Email Address List");
			bIsValid = !IsInBadEmailAddressList(emailAddress);
			if(!bIsValid)
			{
				LogMessageString("Found in Bad Email List");
			}
			else
			{
				LogMessageString("Not found in Bad Email List");
			}
			LogMessageString("Checking in Bad Email Address List Completed");

			LogMessageString("Checking in MailBox domain List");
			// Takes the text after the first @ as the host, so "a@b@c" gives "b@c". An address
			// with no @ gives an empty domain name.
			Regex parser = new Regex(@"(?<user>[^@]+)@(?<host>.+)");
			string domainName = parser.Match(emailAddress).Groups["host"].Value;
			// A trusted domain returns the blocklist result above at once, skipping the syntax,
			// DNS and SMTP checks.
			bool bIsMailBoxDomain = IsInMailBoxDomainList(domainName);
			if(bIsMailBoxDomain)
			{
				LogMessageString("Found in MailBox domain List");
				return bIsValid;
			}
			else
			{
				LogMessageString("Not found in MailBox domain List");
			}
			LogMessageString("Checking in MailBox domain List Completed");

			if(bIsValid)
			{
				LogMessageString("Syntax Validation Started");
				bIsValid = IsSyntexValid(emailAddress);
				if(bIsValid)
				{
					LogMessageString("Syntax is correct.");
					m_validatedLevel = ValidationLevels.Syntex;
				}
				else
				{
					LogMessageString("Syntax is not correct.");
				}
				LogMessageString("Syntax Validation Completed");

				// Comparisons like this assume ValidationLevels is ordered by depth: Syntex, then
				// MXRecords, SMTP, MailBox.
				if(bIsValid && ValidationLevel > ValidationLevels.Syntex)
				{	
					LogMessageString("MXRecords Validation Started");
					bIsValid = false;
					
					// Get MXRecords from cash if exist
					MXRecordList mx = null;
					Domain _dom;
					
					if(UseMXCach)
					{	
						lock(m_Domains)
						{
							// A cache entry starts with null records. A lookup that returns null
							// leaves it null, so that domain is looked up again on the next call.
							if(m_Domains[domainName] == null)
							{
								_dom = new Domain();
								_dom.Name = domainName;
								_dom.MXRecords = null;
								m_Domains.Add(_dom);
							}

							if(m_Domains[domainName].MXRecords == null)
							{
								mx = DnsMx.GetMXRecords(domainName, DnsServer);
								if(mx != null)
								{
									m_Domains[domainName].MXRecords = mx;
									mx.Sort();
								}
							}
							else
							{
								mx = m_Domains[domainName].MXRecords;
							}

						}
					}
					else
					{
						mx = DnsMx.GetMXRecords(domainName, DnsServer);
						if(mx != null)
						{
							mx.Sort();
						}
					}

					LogMessageString("MXRecords Validation Completed");
					
					// An empty or null MX list falls through to the else branch, which treats the
					// domain name itself as the mail host.
					if((mx != null) && (mx.Count != 0))
					{
						bIsValid = true;
						SmtpMailer sm = null;
						
						m_validatedLevel = ValidationLevels.MXRecords;

						if(ValidationLevel > ValidationLevels.MXRecords)
						{
							LogMessageString("SMTP Validation Started");
							
							// Hosts are tried in sorted order, and a failed connection moves on to
							// the next one. The first host that answers decides the result and
							// ends the loop. If none answers, the result is false even though MX
							// records exist.
							foreach(MXRecord _mx in mx)
							{
								LogMessageString("Connecting to " + _mx.Name + "...");
								sm = new SmtpMailer(SmtpFromDomain, SmtpFromEmail);
								sm.SmtpTimeOut = m_nSmtpTimeOut;
								sm.NumberOfRetry = m_nRetry;
								

								TcpClientExtended tcpConnection = sm.IsSMTPResponding(_mx.Name);
								SmtpTranscript += sm.SmtpTranscript;

								if(tcpConnection != null)
								{
									LogMessageString("Connected to " + _mx.Name + "...");
									bIsValid = true;
									
									m_validatedLevel = ValidationLevels.SMTP;

									if(ValidationLevel > ValidationLevels.SMTP)
									{
										LogMessageString("MailBox Validation Started");
										// When it runs to QUIT, WillAcceptAddress closes the
										// stream and reader itself; the accept branch relies on
										// that.
										if(sm.WillAcceptAddress(tcpConnection, emailAddress))
										{
											bIsValid = true;
											m_validatedLevel = ValidationLevels.MailBox;
											SmtpTranscript += sm.SmtpTranscript;
											LogMessageString("MailBox Validation Completed");
											break;
										}
										else
										{
											bIsValid = false;
											SmtpTranscript += sm.SmtpTranscript;
											LogMessageString("MailBox Validation Completed");
											tcpConnection.Close();
											break;
										}
									}
									else
									{
										tcpConnection.Close();
										break;
									}
								}
								else
								{
									LogMessageString("Connection to " + _mx.Name + " failed");
									bIsValid = false;	
								}
							}
							LogMessageString("SMTP Validation Completed");
						}
					}
					else
					{
						LogMessageString("Connecting to " + domainName + "...");
						
						SmtpMailer sm = new SmtpMailer(SmtpFromDomain, SmtpFromEmail);
						sm.SmtpTimeOut = m_nSmtpTimeOut;
						sm.NumberOfRetry = m_nRetry;
						
						TcpClientExtended tcpConnection = sm.IsSMTPResponding(domainName);

						SmtpTranscript += sm.SmtpTranscript;

						if(tcpConnection != null)
						{
							m_validatedLevel = ValidationLevels.SMTP;
							LogMessageString("Connected to " + domainName + "...");
							bIsValid = true;
							if(ValidationLevel > ValidationLevels.SMTP)
							{
								LogMessageString("MailBox Validation Started");
								if(sm.WillAcceptAddress(tcpConnection, emailAddress))
								{
									m_validatedLevel = ValidationLevels.MailBox;
									bIsValid = true;
								}
								else
								{
									bIsValid = false;
								}
								SmtpTranscript += sm.SmtpTranscript;
								LogMessageString("MailBox Validation Completed");
								
								tcpConnection.Close();
							}
							else
							{
								tcpConnection.Close();
							}
						}
						else
						{
							LogMessageString("Connection to " + domainName + " failed");
							bIsValid = false;	
						}
					}
				}
			}
			else
			{
				bIsValid = false;	
			}
		
			return bIsValid;
		}

		/// <summary>
		/// Returns Licence info.
		/// </summary>
		public string GetLicenseInfo()
		{
			return m_License.GetLicenseInfo();
		} 

		/// <summary>
		/// Put all your email addresses, separated by commas, in a file and suply this method physical file path
		/// this method will take care of reading file and it will raise EmailValidationCompleteEvent 
		/// for every address, handle this event and put your logic inside the handler
		/// -- you can stop email addresses verifiaction anytime you want and check "SmtpTranscript" log file.
		/// </summary>
		/// <param name="FilePath"></param>
		public void ValidateCSVFile(string FilePath)
		{
			
			// Reads the whole file into memory before validating anything. File.OpenText decodes
			// it as UTF-8.
			StreamReader sr= File.OpenText(FilePath);

			string sContents = sr.ReadToEnd();
			sr.Close();
			sr.Dispose();
			if(sContents != null)
			{
				ValidateCSVString(sContents);
			}
		}


		/// <summary>
		/// Use this methos to retrive MXRecordList object for certain domain name, returns null if 
		/// resolver is not able to retrieve the information
		/// </summary>
		/// <param name="DomainName"></param>
		public MXRecordList GetMXRecords(string DomainName)
		{
			// Follows the same cache rules as Validate. With UseMXCach on, a null lookup result is
			// stored and retried on the next call.
			MXRecordList mx = null;
			if(UseMXCach == true)
			{
				lock(m_Domains)
				{
					if(m_Domains[DomainName] == null)
					{
						Domain d = new Domain();
						d.Name = DomainName;
						d.MXRecords = null;
						m_Domains.Add(d);
					}

					if(m_Domains[DomainName].MXRecords == null)
					{
						mx = DnsMx.GetMXRecords(DomainName, DnsServer);
						m_Domains[DomainName].MXRecords = mx;
						if(mx != null)
						{
							mx.Sort();
						}
					}
					else
					{
						mx = m_Domains[DomainName].MXRecords;
					}
				}
			}
			else
			{
				mx = DnsMx.GetMXRecords(DomainName, DnsServer);
				if(mx != null)
				{
					mx.Sort();
				}
			}
			return mx;
		}

		#region Private methods

		private void Init()
		{
			m_nDnsTimeOut = DNS_TIMEOUT;
			m_strDnsServer = null;
			m_strEmailSyntaxPattern = "(?<user>^([a-zA-Z0-9]([a-zA-Z0-9_\\-\\.]*[a-zA-Z0-9_])?))@(?<host>((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\\]?)$)";
			// Sent in the HELO greeting.
			m_strSmtpFromDomain = Dns.GetHostName();
			m_strSmtpFromEmail = "";
			m_nSmtpTimeOut = SMTP_TIMEOUT;
			m_strSmtpTranscript = "";
			m_bUseDnsCach = false;
			m_tMXCashTimeOut = TimeSpan.FromMinutes(MX_CASH_TIMEOUT);
			// The default depth is the deepest check, a RCPT probe against the mail server.
			m_ValidateLevel = ValidationLevels.MailBox;
			m_strBadEmailList = null;

			m_strMailBoxDomains = null;

			EmailValidationCompleteEvent = null;
			m_validatedLevel = ValidationLevels.None;
		}
		
		/// <summary>
		/// Empty input is rejected before the pattern is built. Any exception from building or
		/// matching, including one from a null or malformed EmailSyntaxPattern, is rethrown as
		/// EmailAddressValidatorException.
		/// </summary>
		private bool IsSyntexValid(string emailAddress)
		{
			try
			{
				if(emailAddress.Length == 0)
				{
					return false;
				}

				Regex regexSyntax = new Regex(m_strEmailSyntaxPattern);

				return regexSyntax.IsMatch(emailAddress);
			}
			catch(Exception)
			{
				throw new EmailAddressValidatorException("Invalid Syntax pattern!");
			}
		}

		/// <summary>
		/// Appends one timestamped line. The transcript keeps growing across Validate calls until a
		/// caller resets it.
		/// </summary>
		private void LogMessageString(string strMessage)
		{
			SmtpTranscript = SmtpTranscript + "[" +  DateTime.Now.ToString("HH:mm:ss:ff") + "] " + strMessage + "\r\n";
		}

		private bool IsInBadEmailAddressList(string strEmail)
		{
			bool bIsBad = false;
			if(BadEmailAddresses != null)
			{
				foreach(string strBadEmail in BadEmailAddresses)
				{
					if(strBadEmail.Equals(strEmail))
					{
						bIsBad = true;
						break;
					}
					bIsBad = false;
				}
			}
			else
			{
				bIsBad = false;
			}
			return bIsBad;
		}

		/// <summary>
		/// Reads the field directly, so a list never fetched through MailBoxDomains counts as
		/// empty. Matching is exact and case-sensitive.
		/// </summary>
		private bool IsInMailBoxDomainList(string strDomain)
		{
			bool bIsListMailBoxDomain = false;
			if(m_strMailBoxDomains != null)
			{
				foreach(string _str in m_strMailBoxDomains)
				{
					if(_str.Equals(strDomain))
					{
						bIsListMailBoxDomain = true;
						break;
					}
					bIsListMailBoxDomain = false;
				}
			}
			else
			{
				bIsListMailBoxDomain = false;
			}
			return bIsListMailBoxDomain;
		}

		/// <summary>
		/// Clears the shared cache once a full period has passed since m_tStartTime. With a
		/// 30-minute period started at 10:00, the first call at or after 10:30 clears it and starts
		/// a new period.
		/// </summary>
		private bool ResetDNSCashIfRequired()
		{
			bool bReturnValue = false;
			if(UseMXCach)
			{ 
				lock(m_Domains)
				{
					if(DateTime.Now.Subtract(m_tStartTime).TotalMinutes >= m_tMXCashTimeOut.TotalMinutes)
					{
						if(m_Domains.Count > 0)
						{
							m_Domains.RemoveRange(0, m_Domains.Count);
						}
						m_tStartTime = DateTime.Now;
						bReturnValue = true;
					}
					else
					{
						bReturnValue = false;
					}
				}
			}
			else
			{
				bReturnValue = false;
			}
			return bReturnValue;
		}

		private void ValidateCSVString(string strCSVString)
		{
			string[] _sSplitArray = strCSVString.Split(',');
			
			// One event args object is reused for every address, so a handler must copy any values
			// it keeps.
			ValidateEmailEventArgs _v = new ValidateEmailEventArgs("", false, false);

			for(int i = 0; i < _sSplitArray.Length; i++ )
			{
				//This need to be executed every time otherwise it contains result from lat validation
				if((_sSplitArray[i] != null ) && (_sSplitArray[i] != ""))
				{
					SmtpTranscript = "";
					_v.EmailAddress = _sSplitArray[i];
					_v.IsValid = Validate(_sSplitArray[i]);
					_v.SmtpTranscript = SmtpTranscript;

					if(EmailValidationCompleteEvent != null)
					{
						EmailValidationCompleteEvent(this, _v);
						// Setting Cancel in the handler stops the batch before the next address.
						if(_v.Cancel == true)
						{
							return;
						}
					}
				}
			}		
			return;
		}

		#endregion
	}
}
