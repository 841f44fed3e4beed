namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// A custom connection test: it reports its outcome on the arguments it is given.
    /// </summary>
    public delegate void TestMethodDelegate(TestMethodEventArgs args);
}
