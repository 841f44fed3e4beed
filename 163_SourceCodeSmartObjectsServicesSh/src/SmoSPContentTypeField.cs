/*
 * Wraps the content type field. A constructor flag sets its read-only state, and
 * CreateIdDefinition relabels it as a service-defined ContentTypeId entry.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
	public class SmoSPContentTypeField : SmoSPField
	{
		private bool _contentTypeFieldReadOnly;

		public SmoSPContentTypeField(Field field, Context context, bool useInternalFieldNames, bool contentTypeFieldReadOnly)
			: base(field, context, useInternalFieldNames)
		{
			_contentTypeFieldReadOnly = contentTypeFieldReadOnly;
			ReadOnly = contentTypeFieldReadOnly;
		}

		public void CreateIdDefinition()
		{
			Title = (UseInternalFieldNames) ? "ContentTypeId" : "Content Type Id";
			InternalName = "ContentTypeId";
			ServiceDefined = true;
			// Applies the constructor's flag again, so the Id definition keeps the field's
			// read-only state.
			ReadOnly = _contentTypeFieldReadOnly;
		}
	}
}
