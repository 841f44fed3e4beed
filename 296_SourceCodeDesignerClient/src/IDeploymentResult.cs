/*
 * Outcome of a deployment: saved id, success flag, errors, process id and version, plus deployment
 * and compilation results. Members marked JsonIgnore hold raw exceptions, the process object and
 * full result objects. Their JSON-friendly counterparts are Errors and the two ResultErrorDetails
 * properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SourceCode.Designer.Client.Exceptions.Deployment;
using SourceCode.Framework.Deployment;

namespace SourceCode.Designer.Client
{
    public interface IDeploymentResult
    {
        string SavedId { get; set; }
        bool Success { get; set; }
        [JsonIgnore]
        List<Exception> Exceptions { get; set; }
        List<DeploymentError> Errors { get; set; }
        bool IncludeExceptionDetails { get; set; }
        [JsonIgnore]
        object ProcessObject { get; set; }
        int ProcID { get; set; }
        int VersionNumber { get; set; }
        [JsonIgnore]
        DeploymentResults DeploymentResults { get; set; }
        ResultErrorDetails DeploymentResultDetails { get; set; }
        [JsonIgnore]
        DeploymentResults CompilationResults { get; set; }
        ResultErrorDetails CompileResultDetails { get; set; }
    }
}
