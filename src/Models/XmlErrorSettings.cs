namespace GALMEZA.Settings.Models;

/// <summary>
/// Holds settings for different ways to deal with an XML error node.
/// </summary>
public class XmlErrorSettings
{
	public bool CreateOnError { get; set; }
	public bool LogWhenError { get; set; }
	public bool ThrowExceptionOnError { get; set; }

	/// <summary>
	/// By default nothing is created on error, but errors are logged and thrown.
	/// </summary>
	public XmlErrorSettings(bool createOnError = false, bool logWhenError = true, bool throwExceptionOnError = true)
	{
		CreateOnError = createOnError;
		LogWhenError = logWhenError;
		ThrowExceptionOnError = throwExceptionOnError;
	}
}
