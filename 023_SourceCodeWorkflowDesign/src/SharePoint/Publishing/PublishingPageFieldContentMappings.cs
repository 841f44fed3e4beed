using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
	public class PublishingPageFieldContentMappings : PersistableObjectCollectionBase<PersistableContainerObject, PublishingPageFieldContentMapping>
	{
		public PublishingPageFieldContentMappings(PersistableContainerObject Parent) : base(Parent)
		{

		}

		/// <summary>
		/// This function routine returns a index of the element based the item name.
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		protected override int GetItemIndexByName(string Name)
		{
			//
			// Loop thru collection looking for a match against the names.
			//
			for (int Ctr = 0; (Ctr < this.InnerList.Count); Ctr++)
			{
				if (string.Compare(((PublishingPageFieldContentMapping)this.InnerList[Ctr]).Name, Name, true) == 0)
				{
					return (Ctr);
				}
			}
			return (-1);
		}
	}
}
