/*
 * Wizard page built at run time from UI XML and an activity, exposing a help URL.
 */
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IDynamicWizardPage
    {
        void InitializeUI(XElement uiXml, Activity activity);

        string HelpUrl { get; }
        
    }
}
