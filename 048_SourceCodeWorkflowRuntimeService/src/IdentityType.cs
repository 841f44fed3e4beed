/*
 * Defines two identity kinds, Windows-based or claims-based, for selecting between them.
 */
using System.Security.Principal;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    public enum IdentityType
    {
        WindowsIdentity,
        ClaimsIdentity
    }
}
