#region Using Directives

using SourceCode.Serialization;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Five settable strings that describe one translation entry; Translation in this namespace
	/// implements them.
	/// </summary>
	public interface ITranslation
	{
		string Key { get; set; }

		string Value { get; set; }

		string Direction { get; set; }

		string TemplateValue { get; set; }

		string TemplateDescription { get; set; }
	}
}
