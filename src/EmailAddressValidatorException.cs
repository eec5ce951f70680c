using System;

namespace ValmeRio.ASPNET.Components
{
    /// <summary>
    /// General exception raised by the email address validator
    /// </summary>
    [Serializable]
    public sealed class EmailAddressValidatorException : Exception
    {
        public EmailAddressValidatorException(string stringMessage) : base(stringMessage) { }
    }

    /// <summary>
    /// An exception class for Smtp connection errors
    /// </summary>
    [Serializable]
    public class ConnectionTimeoutException : Exception
    {
        /// <summary>
        /// Raised by TcpClientExtended.Connect when its timer closes the socket before the
        /// connection completes.
        /// </summary>
        public ConnectionTimeoutException() : base("SMTP Connection Timed out: Increase value of property 'SmtpTimeOut' to more than expected connection time.") { }
    }

}
