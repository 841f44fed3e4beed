/*
 * Enumerates the two operation context kinds, Describe and Execute.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    enum OperationContextType
    {
        Describe,
        Execute
    }
}
