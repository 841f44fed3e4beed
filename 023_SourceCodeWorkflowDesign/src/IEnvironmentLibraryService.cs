/*
 * An environment service that is also disposable and exposes an EnvironmentSettingsManager through
 * a read-only property.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    public interface IEnvironmentLibraryService : IEnvironmentService, IDisposable
    {
        EnvironmentSettingsManager EnvironmentSettingsManager { get; }
    }
}
