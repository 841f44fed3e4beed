namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// The direction of the association dependencies of a SmartObject: the objects that depend on
    /// it, or the objects it depends on (its ascendants).
    /// </summary>
    public enum AssociationDependencyType
    {
        MyChildren,
        Ascendant
    }
}
