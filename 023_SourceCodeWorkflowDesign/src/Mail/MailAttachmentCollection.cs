/*
 * Collection of mail attachment items under a container parent. Name lookup always returns -1, so
 * items are never found by name.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Mail
{
	public class MailAttachmentCollection : PersistableObjectCollectionBase<PersistableContainerObject,MailAttachmentItem>
	{
		public MailAttachmentCollection (PersistableContainerObject parent) : base (parent)
		{
		}

		#region Collection Overrides
		protected override int GetItemIndexByName(string name)
		{
			return -1;
		}
		#endregion
	}
}
