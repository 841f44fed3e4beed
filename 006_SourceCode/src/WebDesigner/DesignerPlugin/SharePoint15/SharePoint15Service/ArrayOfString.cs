namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    /// <summary>A list of strings as the SharePoint15 service's contract sends it (string items).</summary>
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name = "ArrayOfString", Namespace = "http://tempuri.org/", ItemName = "string")]
    public class ArrayOfString : System.Collections.Generic.List<string>
    {
    }
}
