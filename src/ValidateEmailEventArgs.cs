using System;

namespace ValmeRio.ASPNET.Components
{
	/// <summary>
	/// Carries one address and its result to EmailValidationCompleteEvent; handlers read IsValid and
	/// SmtpTranscript for the outcome and can set Cancel to stop before the next address.
	/// </summary>
	public class ValidateEmailEventArgs : EventArgs 
	{
		private string m_emailAddress;
		private bool m_bCancel;
		private bool m_bIsEmailAddressValid;
		private string m_strSmtpTranscript;


		/// <summary>
		/// Unlike the parameterless constructor, this one starts SmtpTranscript as an empty string
		/// rather than null.
		/// </summary>
		public ValidateEmailEventArgs(string emailAddress, bool Cancel, bool IsValid) 
		{
			Init();

			m_emailAddress = emailAddress;
			m_bCancel = Cancel;
			m_bIsEmailAddressValid = IsValid;
			m_strSmtpTranscript = "";
		}


		public ValidateEmailEventArgs() 
		{
			Init();
		}

		private void Init() 
		{
			m_emailAddress = null;
			m_bCancel = false;
			m_bIsEmailAddressValid = false;
			m_strSmtpTranscript = null;				
		}
		public string EmailAddress 
		{
			get { return m_emailAddress; }
			set { m_emailAddress = value; }
		}

		public bool Cancel 
		{
			get { return m_bCancel; }
			set { m_bCancel = value; }

		}

		public bool IsValid 
		{
			get { return m_bIsEmailAddressValid; }
			set { m_bIsEmailAddressValid = value; }
		}	
		
		public string SmtpTranscript 
		{
			get { return m_strSmtpTranscript; }
			set { m_strSmtpTranscript = value; }
		}

	}
}
