public class EmailComponents
{
	public EmailComponents ()
	{
	}
	
	public static string GetUsername(string email)
	{
		if (email.Contains("@")) {
			return email.Substring(0, email.LastIndexOf('@'));
		} else {
			return string.Empty;
		}	
	}
		
	public static string GetDomainName(string email)
	{
		if (email.Contains("@")) {
			int index = email.LastIndexOf('@') + 1;
			string domain = email.Substring(index, email.Length - index);
			// A domain with no dot counts as absent, so both helpers below also return an empty
			// string for it.
			if (domain.Contains(".")) {
				return domain;
			}
		}
		return string.Empty;
	}
	
	// Domain name without the TLD
	// ex. gmail.com => gmail
	public static string GetMidLevelDomainName(string email)
	{
		string domain = GetDomainName(email);
		if (domain.Length > 0) {
			return domain.Substring(0, domain.LastIndexOf('.'));
		} else {
			return string.Empty;
		}
	}
	
	// Extract the TLD
	// ex. gmail.com => com
	public static string GetTopLevelDomainName(string email)
	{
		string domain = GetDomainName(email);
		if (domain.Length > 0) {
			int index = domain.LastIndexOf('.') + 1;
			return domain.Substring(index, domain.Length - index);
		} else {
			return string.Empty;
		}
	}
}
