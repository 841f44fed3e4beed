namespace SourceCode.ComponentModel.Zip.Zlib
{
	/// <summary>
	/// How hard the deflate compressor works, as zlib numbers its levels.
	/// </summary>
	internal enum CompressionLevel
	{
		None = 0,
		BestSpeed = 1,
		Default = 6,
		BestCompression = 9,
	}
}
