/*
 * A read-only contract of two flags, whose values each implementer decides.
 */
namespace SourceCode.Forms.Client
{
	public interface ITranslatable
	{
		bool AllowTranslations { get; }

		bool IsSystem { get; }
	}
}
