namespace SourceCode.SmartObjects.Interfaces
{
    /// <summary>
    /// A hosted server that can tell which of a list of objects it holds.
    /// </summary>
    public interface IVerifyObject
    {
        /// <summary>
        /// The objects of the list that the server does not hold.
        /// </summary>
        ObjectInfo[] Verify(ObjectInfo[] objectInfoList);

        /// <summary>
        /// Whether the server holds the object.
        /// </summary>
        bool Verify(ObjectInfo objectInfo);
    }
}
