/*
 * Names the two sites and, for each permission check, the SmartObject to call, the method to run
 * and the return property to read. The admin-permission check uses a Workspace SmartObject.
 * Workspace and Management each have their own authorization-class SmartObject ID, and both use
 * the Read method and the IsAuthorized property. These values are constants, so other assemblies
 * copy them at compile time and need a rebuild when they change.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public static class Constants
    {
        public const string ManagementSite = "Management";
        public const string WorkspaceSite = "Workspace";
        public const string WorkspaceSmartObjectID_AdminPermission = "fa0e62bb-6c2b-404c-9913-06e5ab376be3";
        public const string WorkspaceSmartObjectMethod_AdminPermission = "GetCurrentUserManagementSitePermission";
        public const string WorkspaceSmartObjectReturn_AdminPermission = "ManagementSitePermission";
        public const string WorkspaceSmartObjectID_AuthorizationClass = "5e3ceec8-6aaa-48d6-914d-619c0437059e";
        public const string WorkspaceSmartObjectMethod_AuthorizationClass = "Read";
        public const string WorkspaceSmartObjectReturn_AuthorizationClass = "IsAuthorized";
        public const string ManagementSmartObjectID_AuthorizationClass = "5e3ceec8-6aaa-48d6-914d-619c0437059d";
        public const string ManagementSmartObjectMethod_AuthorizationClass = "Read";
        public const string ManagementSmartObjectReturn_AuthorizationClass = "IsAuthorized";
    }
}
