using System.Collections.Generic;

namespace Galvalia;

public static partial class mydbinit
{
	/// <summary>
	/// Screen texts that can be replaced by key (a tab caption such as "NouvelleFact"); a key with
	/// no text of its own gives the caller's text.
	/// </summary>
	public static Mydictionnary dictionnary { get; set; } = new Mydictionnary();
}

/// <summary>
/// Texts by key. TryGetValue(key, text) gives the stored text of the key, or the given text when
/// the key holds none.
/// </summary>
public class Mydictionnary : Dictionary<string, string>
{
	public string TryGetValue(string key, string defaultvalue)
	{
		string value;
		if (key != null && TryGetValue(key, out value) && !string.IsNullOrEmpty(value))
			return value;
		return defaultvalue;
	}
}
