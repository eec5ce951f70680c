namespace ValmeRio.ASPNET.Components
{
	/// <summary>
	/// Signature for handlers that receive each validation step's ValidateEmailEventArgs.
	/// </summary>
	public delegate void EmailValidationEventHandler(object sender, ValidateEmailEventArgs e);
}
