namespace SourceCode.Apps.Catalog
{
	using System;
	using Newtonsoft.Json;

	/// <summary>
	/// Audit Objects used In Service Communication.
	/// </summary>
	public sealed class AuditData
	{
		/// <summary>
		/// Gets or sets the audit identifier.
		/// </summary>
		/// <value>The audit identifier.</value>
		[JsonProperty(nameof(AuditId))]
		public Guid AuditId { get; set; }

		/// <summary>
		/// Gets or sets the application detail identifier.
		/// </summary>
		/// <value>
		/// The application detail identifier.
		/// </value>
		[JsonProperty(nameof(AppDetailID))]
		public Guid AppDetailID { get; set; }
		
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		[JsonProperty(nameof(Identifier))]
		public string Identifier { get; set; }

		/// <summary>
		/// Gets or sets the tenant identifier.
		/// </summary>
		/// <value>
		/// The tenant identifier.
		/// </value>
		[JsonProperty(nameof(TenantID))]
		public string TenantID { get; set; }

		/// <summary>
		/// Gets or sets the additional information.
		/// </summary>
		/// <value>
		/// The additional information.
		/// </value>
		[JsonProperty(nameof(AdditionalInfo))]
		public string AdditionalInfo { get; set; }
		
		/// <summary>
		/// Gets or sets the action.
		/// </summary>
		/// <value>The action.</value>
		[JsonProperty(nameof(Action))]
		public string Action { get; set; }

		/// <summary>
		/// Gets or sets the action result.
		/// </summary>
		/// <value>The action result.</value>
		[JsonProperty(nameof(ActionResult))]
		public string ActionResult { get; set; }

		/// <summary>
		/// Gets or sets the error detail.
		/// </summary>
		/// <value>The error detail.</value>
		[JsonProperty(nameof(ErrorDetail))]
		public string ErrorDetail { get; set; }
	}
}
