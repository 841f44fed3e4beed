namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// The direction of the association dependencies of a SmartObject that the factory looks up:
    /// the objects that depend on it, or the objects it depends on.
    /// </summary>
    public enum AssociationDependencyType
    {
        MyChildren,
        Parent
    }
}
