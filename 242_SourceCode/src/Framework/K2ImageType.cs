namespace SourceCode.Framework
{
	/// <summary>
	/// Tells which kind of image a <see cref="K2Image"/> holds.
	/// </summary>
	public enum K2ImageType
	{
		None,
		Icon,
		PngStream,
		XamlBytes,
		Xaml,
		GDIIcon = Icon,
		Png = PngStream
	}
}
