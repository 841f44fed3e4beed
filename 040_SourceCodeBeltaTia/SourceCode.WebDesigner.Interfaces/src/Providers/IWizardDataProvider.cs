using System;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the wizard data provider (WizardDataProvider implements it).
    /// </summary>
    public interface IWizardDataProvider : IDisposable
    {
        string GetCategories(string host, string hashes, string userFQN);
        string GetEnvironmentWizardsConfig();
        string GetSmartObjectWizards(string host, string sourceItem);
        string GetCustomStepCanvasIcons(string host);
    }
}
