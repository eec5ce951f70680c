namespace ValmeRio.ASPNET.Components {
	/// <summary>
	/// Checks in increasing depth, from address format only up to probing the mailbox itself.
	/// None, below them all, is the level reached when no check was passed.
	/// </summary>
	public enum ValidationLevels 
	{
		None = -1,
		Syntex,
		MXRecords,
		SMTP,
		MailBox 
	}
}
