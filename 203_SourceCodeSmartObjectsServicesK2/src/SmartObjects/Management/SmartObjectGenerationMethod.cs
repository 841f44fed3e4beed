/*
 * Four generation methods, with None first so that zero and the default value mean None.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    public enum SmartObjectGenerationMethod
    {
        None,
        Create,
        Update,
        Delete
    }
}
