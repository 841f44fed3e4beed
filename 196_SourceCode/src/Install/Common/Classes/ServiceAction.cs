namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// What a service entry of an update model asks for; Restart takes part in both passes.
    /// </summary>
    public enum ServiceAction
    {
        Stop,
        Start,
        Restart
    }
}
