namespace SourceCode.Install.Validation
{
    /// <summary>
    /// A check a component's install runs against the variable store; the setup manager shows a control
    /// for each one that fails (ValidatorUILookup), and commits its values once it passes.
    /// </summary>
    public interface IValidator
    {
        string Condition { get; set; }

        ValidatorType InputType { get; set; }

        string ExtraMessage { get; set; }

        string Label { get; set; }

        string Message { get; set; }

        bool MessageOnly { get; set; }

        string OutputVariable { get; set; }

        void Commit();

        void Tokenize();

        bool Validate();
    }
}
