/*
 * Enumerates four kinds of licensed objects, from workflows to users.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public enum LicensedObjectType
    {
        Workflow,
        Form,
        SmartObject,
        Users,
    }
}
