using Microsoft.ClearScript;

namespace SourceCode.JsServiceProvider.Clearscript.HostObjects;

/// <summary>
/// Represents a binary object that can be passed to a form post as an entry
/// </summary>
public class Blob
{
	private readonly int _size;
	private readonly string _type;
	private readonly string _uri;
	private readonly Func<string, Task<string>> _getText;

	/// <summary>
	/// Constructs a new Blob instance
	/// </summary>
	/// <param name="size">The size of the blob in bytes</param>
	/// <param name="type">The blob type in MIME format</param>
	/// <param name="uri">The uri where the blob resides</param>
	/// <param name="getText">Function that retrieves the text contents of the blob</param>
	[NoScriptAccess]
	internal Blob(int size, string type, string uri, Func<string, Task<string>> getText)
	{
		_size = size;
		_type = type;
		_uri = uri;
		_getText = getText;
	}

	/// <summary>
	/// Gets the size of the blob
	/// </summary>
	[ScriptMember("size")]
	public int Size => _size;

	/// <summary>
	/// Gets the type of the blob
	/// </summary>
	[ScriptMember("type")]
	public string Type => _type;

	/// <summary>
	/// The uri is hidden from scripts. Only host code, such as a form post, reads it to locate the
	/// contents.
	/// </summary>
	internal string Uri => _uri;

	/// <summary>
	/// Returns the text contents of the blob as a string
	/// </summary>
	/// <returns>The text contents of the blob as a string</returns>
	[ScriptMember("text")]
	public async Task<string> Text()
	{
		// Every call runs the loader again, and nothing is cached between calls.
		return await _getText(_uri);
	}
}
