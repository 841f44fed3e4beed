/*
 * Wraps a single change token under the property name CurrentChangeToken.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class CurrentChangeTokenContainer
    {
        public ChangeToken CurrentChangeToken { get; set; }
    }
}
