/*
 * Builds random strings of letters and digits, and log text for any value. VerboseDescription
 * calls itself on dictionary values and list items, so nested collections print all the way down.
 */
using System.Collections;
using System.Text;

public static class Utilities
{
	private static System.Random _random = new System.Random();
	private const string RandomCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	/// <summary>
	/// A string of random letters and digits.
	/// </summary>
	public static string RandomString(int length)
	{
		var chars = new char[length];
		for (int i = 0; i < length; i++) {
			// Next(62) returns 0 to 61, so every index falls inside RandomCharacters.
			chars[i] = RandomCharacters[_random.Next(RandomCharacters.Length)];
		}
		return new string(chars);
	}

	/// <summary>
	/// Text of a value for logs, spelling out the entries of dictionaries and lists, e.g.
	/// {a: [1, 2]}.
	/// </summary>
	public static string VerboseDescription(object value)
	{
		if (value == null) {
			return "null";
		}
		// Strings are checked before IEnumerable because a string enumerates its characters and
		// would otherwise print as a list of chars.
		if (value is string) {
			return (string)value;
		}
		var description = new StringBuilder();
		if (value is IDictionary) {
			foreach (DictionaryEntry entry in (IDictionary)value) {
				description.Append(description.Length == 0 ? "{" : ", ");
				description.AppendFormat("{0}: {1}", entry.Key, VerboseDescription(entry.Value));
			}
			// The builder is still empty only when no entry was appended, so an empty dictionary
			// gives "{}".
			return description.Length == 0 ? "{}" : description.Append("}").ToString();
		}
		if (value is IEnumerable) {
			foreach (object item in (IEnumerable)value) {
				description.Append(description.Length == 0 ? "[" : ", ");
				description.Append(VerboseDescription(item));
			}
			return description.Length == 0 ? "[]" : description.Append("]").ToString();
		}
		return value.ToString();
	}
}
