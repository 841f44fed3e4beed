namespace SourceCode.Install.Validation.UI
{
    /// <summary>
    /// A control that edits the values of one validator.
    /// </summary>
    public interface IValidatorControl
    {
        IValidator BaseValidator { get; set; }

        void LoadValidator(IValidator validator);
    }
}
