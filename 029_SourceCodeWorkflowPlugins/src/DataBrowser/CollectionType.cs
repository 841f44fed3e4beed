/*
 * Two collection kinds: DataFields and XmlFields, with implicit values.
 */
namespace SourceCode.Workflow.Plugins.DataBrowser
{
	public enum CollectionType
	{
		DataFields,
        XmlFields
	}
}
