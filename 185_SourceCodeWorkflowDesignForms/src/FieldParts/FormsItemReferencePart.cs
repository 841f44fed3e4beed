/*
 * Field part that refers to a form item by name and display name with an empty ID; its Text is the
 * display name, built on first read and cached.
 */
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
	public class FormsItemReferencePart : FieldPartBase
	{
		private string _fieldText;

		public FormsItemReferencePart(string name, string displayName, string objectName, string methodName)
			:
			base(name, displayName, System.Guid.Empty)
		{
		}

		public FormsItemReferencePart()
		{
		}

		public override string Text
		{
			get
			{
				if (string.IsNullOrEmpty(_fieldText))
					_fieldText = string.Format("{0}", DisplayName);

				return _fieldText;
			}
		}
	}
}
