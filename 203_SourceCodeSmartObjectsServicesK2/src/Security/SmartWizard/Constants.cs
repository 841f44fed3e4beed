/*
 * Holds string names of framework methods in a nested static class. Each constant's value equals
 * its own identifier, so renaming an identifier does not change the string it carries. The
 * internal modifier limits use of the constants to this assembly, even though both enclosing
 * classes are public.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Security.SmartWizard
{
    public static class Constants
    {
        // ReSharper disable once InconsistentNaming
        public static class FrameworkMethods
        {
            internal const string GetRestrictedWizardUsers = "GetRestrictedWizardUsers";
            internal const string UpdateWizardRestrictionStatus = "UpdateWizardRestrictionStatus";
            internal const string GetRestrictedWizards = "GetRestrictedWizards";
            internal const string GetUnRestrictedWizards = "GetUnRestrictedWizards";
            internal const string GetAllWizards = "GetAllWizards";
            internal const string GetAllRestrictedWizardUsers = "GetAllRestrictedWizardUsers";
            internal const string SaveWizardRestrictionPermissions = "SaveWizardRestrictionPermissions";
            internal const string DeleteEventRestrictionUser = "DeleteEventRestrictionUser";
        }
    }
}
