using System;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthResourceValue Object for the Values of a given OAuth Resource.
	/// </summary>
	[Serializable]
	public class OAuthResourceValue
	{
		/// <summary>Default Constructor</summary>
		public OAuthResourceValue()
		{
		}

		/// <summary>
		/// Gets or sets the Resource Value name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the Resource Value value.
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Value should be Url Encoded.
		/// </summary>
		public bool UrlEncode { get; set; }
	}
}
