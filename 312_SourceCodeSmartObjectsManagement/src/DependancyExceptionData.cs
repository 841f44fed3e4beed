namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// One item of a dependancy exception, held in a DependancyExceptionDataCollection.
    /// </summary>
    public class DependancyExceptionData
    {
        internal DependancyExceptionData()
        {
        }
    }
}
