namespace SourceCode.SmartObjects.Management.Security
{
    /// <summary>
    /// A group of the security entries of one SmartObject entity; the SmartObject wizards (282)
    /// name it in their security lookup and call none of its members.
    /// </summary>
    public class EntitySecurityGroup
    {
    }
}
