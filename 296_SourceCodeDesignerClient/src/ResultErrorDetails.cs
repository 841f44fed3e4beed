/*
 * Holds the outcome of saving a process: compiler errors plus success, error and warning flags,
 * which are set independently and not derived from Errors.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Designer.Client
{
    /// <summary>
    /// Error details for saving a process
    /// </summary>
    public class ResultErrorDetails : IResultErrorDetails
    {
        public ResultErrorDetails()
        {
            // Starts empty so callers can add errors without a null check.
            Errors = new List<CompilerError>();
        }

        public List<CompilerError> Errors { get; set; }
        public bool Successful { get; set; }
        public bool HasErrors { get; set; }
        public bool HasWarnings { get; set; }
    }
}
