namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    /// <summary>
    /// The list of process ids that GetProcessStatus sends.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name = "ArrayOfInt", Namespace = "http://tempuri.org/", ItemName = "int")]
    public class ArrayOfInt : System.Collections.Generic.List<int>
    {
    }
}
