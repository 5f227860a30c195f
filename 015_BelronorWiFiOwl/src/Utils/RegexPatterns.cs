/*
 * Holds a regex that must match a whole string as one e-mail address.
 */
namespace Belronor.WiFiOwl.Utils
{
	public class RegexPatterns
	{
    public const string email = @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$";
	 }
}
