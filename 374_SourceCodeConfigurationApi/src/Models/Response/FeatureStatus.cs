/*
 * Two feature states; Inactive is 0, so default(FeatureStatus) is Inactive.
 */
namespace SourceCode.Configuration.Api.Models.Response
{
    public enum FeatureStatus
    {
        Inactive = 0,

        Active,
    }
}
