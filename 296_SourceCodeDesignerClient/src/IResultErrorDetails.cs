/*
 * Compiler errors with success, error and warning flags; the flags are set separately from the
 * Errors list.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using SourceCode.Framework.Deployment;

namespace SourceCode.Designer.Client
{
    public interface IResultErrorDetails
    {
        List<CompilerError> Errors { get; set; }
        bool Successful { get; set; }
        bool HasErrors { get; set; }
        bool HasWarnings { get; set; }

    }
}
