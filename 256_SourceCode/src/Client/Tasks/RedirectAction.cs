namespace SourceCode.Client.Tasks
{
    /// <summary>Redirects a task to the user its fully qualified name gives.</summary>
    public class RedirectAction : IRedirectAction
    {
        public string Name => "Redirect";

        public ActionType ActionType => ActionType.Redirect;

        public bool RequiresRuntimeForm => false;

        public string FullyQualifiedName { get; set; }
    }
}
