namespace ValmeRio.ASPNET.Components {
	/// <summary>
	/// Checks in increasing depth, from address format only up to probing the mailbox itself.
	/// </summary>
	public enum ValidationLevels 
	{
		Syntex,
		MXRecords,
		SMTP,
		MailBox 
	}
}
