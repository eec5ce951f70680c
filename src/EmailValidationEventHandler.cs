namespace ValmeRio.ASPNET.Components
{
	/// <summary>
	/// Signature for handlers of EmailValidationCompleteEvent, which receive one address's result.
	/// </summary>
	public delegate void EmailValidationEventHandler(object sender, ValidateEmailEventArgs e);
}
