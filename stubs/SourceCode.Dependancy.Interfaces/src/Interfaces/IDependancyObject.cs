// Stand-in for the dependency service's contract: only the members its callers use.
namespace SourceCode.Dependancy.Interfaces
{
    /// <summary>
    /// An object taking part in dependencies, known by its class, id, name and version.
    /// </summary>
    public interface IDependancyObject
    {
        string Id { get; set; }

        string Name { get; set; }

        string Version { get; set; }

        /// <summary>
        /// What the caller keeps with the object, such as the kind of object it is.
        /// </summary>
        string ExtraData { get; set; }

        IDependancyClass Class { get; }
    }
}
