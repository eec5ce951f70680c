/*
 * Probes an SMTP server on port 25 in two steps that share one TCP connection. IsSMTPResponding
 * connects, reads the greeting and hands back the open client only when the greeting is a 1xx–3xx
 * reply, otherwise null. WillAcceptAddress then sends HELO, MAIL FROM and RCPT TO on that client
 * and reports whether RCPT got a success reply, then sends RSET and QUIT and closes the stream.
 * Every reply is read with the same pattern: up to NumberOfRetry minus one guarded reads, then one
 * last unguarded read. Timestamped requests, replies and errors pile up in SmtpTranscript across
 * calls on one instance.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
 
namespace ValmeRio.ASPNET.Components
{
	/// Class accepts a 'From' address and uses SMTP RCPT verification
	/// to check whether a server accepts an email address.
	///
	/// Does not support SSL or any method of authentication.

	internal class SmtpMailer
	{
		private const int SMTP_PORT = 25;
		private const int ONE_SECOND_TIME = 1000;
		private string m_strLocalServer;
		private string m_strFromEmail;
		private string m_SmtpTranscript;
		/// <summary>
		/// In seconds. For example, 30 gives 30000 ms for the receive and connect timeouts, and a
		/// 30-second linger.
		/// </summary>
		private int m_SmtpTimeOut;
		/// <summary>
		/// With 5, each reply gets at most four guarded reads plus one final read. With 0 or 1 the
		/// loop never runs and only the final read happens.
		/// </summary>
		int m_nRetry = 5;


		/// <summary>
		/// Timeout and retry count are not set here, so callers assign SmtpTimeOut and
		/// NumberOfRetry before connecting.
		/// </summary>
		public SmtpMailer(string localServer, string fromEmail)
			: base()
		{
			Init();

			m_strLocalServer = localServer;
			m_strFromEmail = fromEmail;
		}

		private void Init()
		{
			m_strLocalServer = "";
			m_strFromEmail = "";
			m_SmtpTranscript = "";
		}

		/// <summary>
		/// Any reply whose first character is 1, 2 or 3 counts as success, so 4xx and 5xx replies
		/// fail, and so does a null reply from a closed connection.
		/// </summary>
		private bool IsOk(string response)
		{
			return response != null && Regex.IsMatch(response, "^(1|2|3)");
		}
		
		/// <summary>
		/// Determines whether the given tcpconnection is accepting 'mail to' for the
		/// given email address. (both assumed to be valid)
		/// </summary>
		/// <param name="SMTPServer"></param>
		/// <param name="emailAddress"></param>
		public bool WillAcceptAddress(TcpClientExtended SMTPServer, string emailAddress)
		{
			NetworkStream tcpStream = null;

			StreamReader srRead = null;
			string request = null;
			string transcript = null;
			string response = null;
			bool retVal = false;

			// The reader and the write stream come from the same connection, so replies are read
			// from the socket the commands were written to.
			srRead = new StreamReader(SMTPServer.GetStream());
			tcpStream = SMTPServer.GetStream();

			request = string.Format("HELO {0}\r\n", m_strLocalServer);

			// Lines go into a local transcript that is added to SmtpTranscript only at each
			// return. An exception from an unguarded read drops this exchange from the log.
			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + request + "\r\n";
			byte[] writeBuffer = Encoding.ASCII.GetBytes(request);
			tcpStream.Write(writeBuffer, 0, writeBuffer.Length);
			writeBuffer.Initialize();

			request = null;
			response = null;

			
			// A null line or an IOException, such as a receive timeout, moves on to the next
			// attempt. The read at 853 is outside any try, so its exception reaches the caller.
			for(int i = 0; i < m_nRetry - 1; i++)
			{				
				try
				{
					response = srRead.ReadLine();
					if(response != null)
					{
						break;
					}
				}
				catch(IOException)
				{
					response = null;
				}
			}
			if(response == null)
			{
				response = srRead.ReadLine();
			}

			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + response + "\r\n";
			// A rejected or missing reply returns false at once, with no RSET or QUIT, and leaves
			// the connection to the caller.
			if(!IsOk(response))
			{
				SmtpTranscript += transcript;
				return false;
			}

			// An empty from address sends "MAIL FROM:<>", the SMTP null reverse-path.
			request = string.Format("MAIL FROM:<{0}>\r\n", m_strFromEmail);
			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + request + "\r\n";			
			writeBuffer = Encoding.ASCII.GetBytes(request);
			tcpStream.Write(writeBuffer, 0, writeBuffer.Length);
			writeBuffer.Initialize();
			

			request = null;
			response = null;

			for(int i = 0; i < m_nRetry - 1; i++)
			{				
				try
				{
					response = srRead.ReadLine();
					if(response != null)
					{
						break;
					}
				}
				catch(IOException)
				{
					response = null;
				}
			}
			if(response == null)
			{
				response = srRead.ReadLine();
			}

			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + response + "\r\n";
			if(!IsOk(response))
			{
				SmtpTranscript += transcript;
				return false;
			}
			
			// The RCPT reply alone decides the result, and retVal keeps it so the RSET reply
			// cannot change it.
			request = string.Format("RCPT TO:<{0}>\r\n", emailAddress);
			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + request + "\r\n";
			writeBuffer = Encoding.ASCII.GetBytes(request);
			tcpStream.Write(writeBuffer, 0, writeBuffer.Length);
			writeBuffer.Initialize();
			

			request = null;
			response = null;
			for(int i = 0; i < m_nRetry - 1; i++)
			{				
				try
				{
					response = srRead.ReadLine();
					if(response != null)
					{
						break;
					}
				}
				catch(IOException)
				{
					response = null;
				}
			}
			if(response == null)
			{
				response = srRead.ReadLine();
			}
			
			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + response + "\r\n";
			retVal = IsOk(response);

			// The RSET reply is logged but not checked.
			request = "RSET\r\n";
			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + request + "\r\n";
			writeBuffer = Encoding.ASCII.GetBytes(request);
			tcpStream.Write(writeBuffer, 0, writeBuffer.Length);
			writeBuffer.Initialize();

			request = null;
			response = null;
			for(int i = 0; i < m_nRetry - 1; i++)
			{				
				try
				{
					response = srRead.ReadLine();
					if(response != null)
					{
						break;
					}
				}
				catch(IOException)
				{
					response = null;
				}
			}
			if(response == null)
			{
				response = srRead.ReadLine();
			}
			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + response + "\r\n";


			// The QUIT reply is never read. The stream and reader are closed right after it is
			// sent.
			request = "QUIT\r\n";
			transcript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + request + "\r\n";
			writeBuffer = Encoding.ASCII.GetBytes(request);
			tcpStream.Write(writeBuffer, 0, writeBuffer.Length);
			writeBuffer.Initialize();

			request = null;
			SmtpTranscript += transcript;
			tcpStream.Close();
			srRead.Close();
			return retVal;
		}

		/// <summary>
		/// Determines whether the given smpt server replies as expected
		/// </summary>
		/// <param name="smtpServer"></param>
		public TcpClientExtended IsSMTPResponding(string smtpServer)
		{
			// A non-null result is a connected client whose greeting has already been consumed,
			// and the caller owns it.
			TcpClientExtended SMTPServer = null;

			StreamReader srRead = null;
			string response = null;
			bool retVal = false;
			
			// Attempt to open a socket to the given smtp host, send handshake msg
			try
			{
				SMTPServer = new TcpClientExtended();
				SMTPServer.ReceiveTimeout = m_SmtpTimeOut * ONE_SECOND_TIME;
				SMTPServer.ConnectionTimeOut = m_SmtpTimeOut * ONE_SECOND_TIME;
				SMTPServer.LingerState = new LingerOption(true, m_SmtpTimeOut);
				// A connect timeout is logged and returns null. Any other connect failure also
				// closes the partly built client.
				SMTPServer.Connect(smtpServer, SMTP_PORT);
			}
			catch(ConnectionTimeoutException ctoe)
			{
				SmtpTranscript = SmtpTranscript + "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + ctoe.Message + "\r\n";
				return null;
			}
			catch(Exception _e)
			{
				SmtpTranscript = SmtpTranscript + "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + _e.Message + "\r\n";
				if(SMTPServer != null)
				{
					SMTPServer.Close();
				}
				return null;
			}

			try
			{
				srRead = new StreamReader(SMTPServer.GetStream());

				response = null;
				for(int i = 0; i < m_nRetry - 1; i++)
				{				
					try
					{
						response = srRead.ReadLine();
						if(response != null)
						{
							break;
						}
					}
					catch(IOException)
					{
						response = null;
					}
				}
				if(response == null)
				{
					response = srRead.ReadLine();
				}

				// A null greeting is logged as an empty timestamped line and fails IsOk.
				SmtpTranscript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + response + "\r\n";
				retVal = IsOk(response);

				if(retVal)
				{
					return SMTPServer;
				}
				else
				{
					srRead.Close();
					SMTPServer.Close();
					return null;
				}
			}
			catch(IOException _e)
			{
				if(srRead != null)
				{
					srRead.Close();
				}
				if(SMTPServer != null)
				{
					SMTPServer.Close();
				}
				SmtpTranscript += "[" + DateTime.Now.ToString("HH:mm:ss:ff") + "] " + _e.Message + "\r\n";
				return null;
			}
		}

		private void tcpTimeouttimer_Elapsed(object sender, ElapsedEventArgs e)
		{
		}


		#region Properties

		public string SmtpTranscript
		{
			get
			{
				return m_SmtpTranscript;
			}
			set
			{
				m_SmtpTranscript = value;
			}
		}
		public int  SmtpTimeOut
		{
			get
			{
				return m_SmtpTimeOut;
			}
			set
			{
				m_SmtpTimeOut = value;
			}
		}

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
		
		#endregion

	}
}
