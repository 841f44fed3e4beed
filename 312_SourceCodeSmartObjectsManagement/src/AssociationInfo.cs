namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// The association that links a SmartObject to another one in a SmartObject graph.
    /// </summary>
    public class AssociationInfo
    {
        internal AssociationInfo()
        {
        }

        public string Name { get; internal set; }

        public string DisplayName { get; internal set; }
    }
}
