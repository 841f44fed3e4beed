/*
 * Names four content approval states.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region SourceCode.SharePoint15.Client.CSOMFunctions.ContentApproval

    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Values are implicit: Approved is 0 and Draft is 3.
    /// </summary>
    public enum ContentApprovalTypes
    {
        Approved,
        Rejected,
        Pending,
        Draft
    }

    #endregion
}
