namespace SourceCode.Client;

/// <summary>
/// A collection of SmartObject uris originating from the SourceCode.Workflow.Client.Uris
/// </summary>
public class Uris
{
    /// <summary>Worklist uri.</summary>
    public const string Worklist = "http://schemas.k2.com/worklist/d1";
    /// <summary>Worklist navigation uri.</summary>
    public const string WorklistNavigation = "http://schemas.k2.com/worklist/d1:navigation";
    /// <summary>Task uri.</summary>
    public const string Task = "http://schemas.k2.com/task/d1";
    /// <summary>User uri.</summary>
    public const string User = "http://schemas.k2.com/user/d1";
    /// <summary>Process uri.</summary>
    public const string Process = "http://schemas.k2.com/process/d1";
    /// <summary>Process navigation uri.</summary>
    public const string ProcessNavigation = "http://schemas.k2.com/process/d1:navigation";
    /// <summary>Event uri.</summary>
    public const string Event = "http://schemas.k2.com/event/d1";
    /// <summary>Activity uri.</summary>
    public const string Activity = "http://schemas.k2.com/activity/d1";
    /// <summary>Framework uri.</summary>
    public const string Framework = "http://schemas.k2.com/framework/d1";
    /// <summary>Core uri.</summary>
    public const string Core = "http://schemas.k2.com/core/d1";
}
