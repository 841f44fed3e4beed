/*
 * Two feature states; Inactive is 0, so it is the enum's default value.
 */
namespace SourceCode.Configuration.Client.Models
{
    public enum FeatureState 
    {
        Inactive = 0,
        Active = 1
    }
}
