namespace SourceCode.SmartObjects.Services.DocGen.Interfaces
{
    using ServiceSDK.Objects;

    /// <summary>
    ///     This interface provides an abstraction for SmartObject, Method and List Factories. It allows the client to
    ///     describe the corresponding ServiceObjects.
    /// </summary>
    public interface IServiceObject
    {
        /// <summary>
        ///     Builds and returns a ServiceObject.
        /// </summary>
        /// <returns>ServiceObject</returns>
        ServiceObject DescribeServiceObject();
    }
}
