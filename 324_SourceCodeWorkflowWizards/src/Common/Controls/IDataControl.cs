namespace SourceCode.Workflow.Wizards.Common.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// A control on a BasePage that loads, saves and validates its own piece of the wizard's data.
    /// </summary>
    public interface IDataControl
    {
        void SaveData();

        void InitializeData();

        void DoValidation();

        void InitializeResources();

        Canvas ResourceCanvas { get; }
    }
}
