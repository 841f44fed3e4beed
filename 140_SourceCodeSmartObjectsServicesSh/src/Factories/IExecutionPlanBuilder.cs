namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    /// <summary>
    /// Builds the execution plan of one method; the locators hand builders out under this type.
    /// </summary>
    public interface IExecutionPlanBuilder<T> : IFactory<T>
    {
    }
}
