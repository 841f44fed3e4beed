using System;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthResourceValue Extension Object.
	/// Contains references to the RType GUIDs and other values not usually associated with the Resource Value.
	/// </summary>
	[Serializable]
	public class OAuthResourceValueEx
	{
		/// <summary>
		/// Gets or sets the Resource ID this value belongs to.
		/// </summary>
		public Guid ResourceID { get; set; }

		/// <summary>
		/// Gets or sets the Type Parameter ID for this value.
		/// </summary>
		public Guid TypeParameterID { get; set; }

		/// <summary>
		/// Gets or sets the Resource Name this value belongs to.
		/// </summary>
		[StringLength(100, ErrorMessage = "ResourceName cannot exceed 100 characters.")]
		public string ResourceName { get; set; }

		/// <summary>
		/// Gets or sets the Parameter Name of this value.
		/// </summary>
		[StringLength(100, ErrorMessage = "ParameterName cannot exceed 100 characters.")]
		public string ParameterName { get; set; }

		/// <summary>
		/// Gets or sets the Authorization Value of this value.
		/// </summary>
		[StringLength(2000, ErrorMessage = "AuthorizationValue cannot exceed 2000 characters.")]
		public string AuthorizationValue { get; set; }

		/// <summary>
		/// Gets or sets the Token Value of this value.
		/// </summary>
		[StringLength(2000, ErrorMessage = "TokenValue cannot exceed 2000 characters.")]
		public string TokenValue { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Value of this value.
		/// </summary>
		[StringLength(2000, ErrorMessage = "RefreshValue cannot exceed 2000 characters.")]
		public string RefreshValue { get; set; }

		/// <summary>
		/// Gets or sets the ResourceType this value is being used by.
		/// </summary>
		[StringLength(100, ErrorMessage = "ResourceType cannot exceed 100 characters.")]
		public string ResourceType { get; set; }
	}
}
