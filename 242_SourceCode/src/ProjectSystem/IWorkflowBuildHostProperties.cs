/*
 * Exposes through COM a flag telling a workflow build host whether to skip workflow compilation.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.ProjectSystem
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("8AA9644E-1F6A-4F4C-83E3-D0BAD4B2BB21")]
    interface IWorkflowBuildHostProperties
    {
        bool SkipWorkflowCompilation { get; set; }
    }
}
