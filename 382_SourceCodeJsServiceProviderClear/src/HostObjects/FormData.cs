using Microsoft.ClearScript;

namespace SourceCode.JsServiceProvider.Clearscript.HostObjects;

/// <summary>
/// Represents a collection of key-value pairs that can be passed to a form via POST.
/// </summary>
public class FormData
{
	/// <summary>
	/// The entries are keyed by name, so appending an existing name throws from Dictionary.Add.
	/// This differs from browser FormData, which allows repeated names.
	/// </summary>
	private Dictionary<string, object> _entries = [];
	private string _filename = string.Empty;

	internal string Filename { get => _filename; set { _filename = value; } }
	internal Dictionary<string, object> Entries { get => _entries; set { _entries = value; } }

	/// <summary>
	/// Adds a new key with its value to the <see cref="FormData"/> object.
	/// </summary>
	[ScriptMember("append")]
	public void append(string name, string value)
	{
		_entries.Add(name, value);
	}

	/// <summary>
	/// Adds a new key with its value to the <see cref="FormData"/> object.
	/// </summary>
	[ScriptMember("append")]
	public void append(string name, string value, string? filename = null)
	{
		_entries.Add(name, value);
		// The form holds a single Filename, so each append that takes a filename overwrites it.
		// Passing null resets it to empty.
		Filename = filename ?? string.Empty;
	}


	/// <summary>
	/// Adds a new key with its value to the <see cref="FormData"/> object.
	/// </summary>
	[ScriptMember("append")]
	public void append(string name, Blob value)
	{
		// A Blob value is stored as the object itself, not as its text, so it can be read later
		// when the form is sent.
		_entries.Add(name, value);
	}

	/// <summary>
	/// Adds a new key with its value to the <see cref="FormData"/> object.
	/// </summary>
	[ScriptMember("append")]
	public void append(string name, Blob value, string? filename = null)
	{
		_entries.Add(name, value);
		Filename = filename ?? string.Empty;
	}
}
