namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service
{
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ADBrowserMode", Namespace="http://tempuri.org/")]
    public enum ADBrowserMode
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Domain,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrganizationalUnit,
    }
}
