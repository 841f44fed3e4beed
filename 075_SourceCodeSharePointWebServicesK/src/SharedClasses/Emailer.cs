using System.Xml.Serialization;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses {
	/// <summary>
	/// Event handler delegate
	/// </summary>
	internal delegate void ObjectImportedEvent(ObjectImportedEventArgs e);
}
