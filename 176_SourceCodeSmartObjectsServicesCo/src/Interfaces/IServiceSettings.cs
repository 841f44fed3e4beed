namespace SourceCode.SmartObjects.Services.Common.Interfaces
{
    /// <summary>
    /// Marks the settings a broker reads from its service instance, which <see cref="IDescribeSchema{T}"/>
    /// and <see cref="IExecute{T}"/> hand to a service object.
    /// </summary>
    public interface IServiceSettings
    {
    }
}
