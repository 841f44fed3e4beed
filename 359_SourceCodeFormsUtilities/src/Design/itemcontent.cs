/*
 * Pairs a reference type with an untyped content object, both set in the constructor and writable
 * afterwards.
 */
namespace SourceCode.Forms.Utilities.Design
{
	public sealed class ItemContent
	{
		public ItemContent(ReferenceTypeBase referenceType, object content)
		{
			ReferenceType = referenceType;
			Content = content;
		}

		public ReferenceTypeBase ReferenceType
		{
			get;
			set;
		}

		public object Content
		{
			get;
			set;
		}
	}
}
