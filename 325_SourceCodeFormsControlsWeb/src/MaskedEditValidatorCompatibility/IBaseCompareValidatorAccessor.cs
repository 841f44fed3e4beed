using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.MaskedEditValidatorCompatibility
{
	/// <summary>
	/// BaseCompareValidator base class interface for reflection based field access.
	/// </summary>
	internal interface IBaseCompareValidatorAccessor : IBaseValidatorAccessor, IWebControlAccessor
	{
		/// <summary>
		/// Mirror protected BaseCompareValidator members, which code outside that class hierarchy
		/// cannot call directly.
		/// </summary>
		int CutoffYear { get; }

		string GetDateElementOrder();
	}

	/// <summary>
	/// BaseValidatorAccessor base class interface for reflection based field access.
	/// </summary>
	internal interface IBaseValidatorAccessor : IWebControlAccessor
	{
		/// <summary>
		/// Mirror protected BaseValidator members of the same names.
		/// </summary>
		bool RenderUpLevel { get; }

		void EnsureID();

		string GetControlRenderID(string name);
	}

	/// <summary>
	/// Interface to wrap WebControl FieldInfo field type information.
	/// </summary>
	internal interface IWebControlAccessor
	{
		HtmlTextWriterTag TagKey { get; }

	}
}
