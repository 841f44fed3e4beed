/*
 * Two outcomes with fixed values: Created is 0 and Updated is 1.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider.Models
{
    public enum Status
    {
        Created = 0,
        Updated = 1
    }
}
