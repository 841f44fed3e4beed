/*
 * Gives each runtime log message a fixed number in the 30001 to 30013 range.
 */
namespace SourceCode.Deployment.Runtime
{
    // message constants
    public enum LogMessages
    {
        iDeploymentInitialized = 30001,
        eSessionExists = 30002,
        eDeploymentError = 30003,
        eConflictFound = 30004,
        eDeploymentServerNotInitialized = 30005,
        eErrorSessionDoesNotExists = 30006,
        eErrorSessionCanNotBeCreated = 30007,
        eUserRequiresExport = 30008,
        eUserRequiresSmoPublish = 30009,
        eDeploymentResultFailure = 30010,
        eUserRequiresAuthorizationObjectAndCategoryObjectClasses = 30011,
        eUserDoesNotHaveViewRightsOnOneOrMoreCategoryItems = 30012,
        eUserNotMemberOfPnDRoleAndOrRequiresExportRights = 30013,
        /// <summary>
        /// An alias that shares 30010 with eDeploymentResultFailure, so both names log the same
        /// number and turning 30010 into text may give either name.
        /// </summary>
        eDeploymentFailure = eDeploymentResultFailure,
    }
}
