/*
 * Builds a mapping wizard from posted XML. Page_Load URL-decodes three posted strings and adds one
 * docked wizard step for each Settings/Setting node, followed by a hidden final step. Each step
 * holds a vertical pane container: a toolbar pane above a main pane. The main pane is split
 * horizontally into a destinations pane and a 300-wide sources pane, each with a static panel. The
 * panel and toolbar IDs come from the setting's ResultName with spaces replaced by underscores.
 */
using System.Web.UI;
using System.Xml;
using SourceCode.Forms.Management;
using SourceCode.Forms.UI.Controls;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Rules
{
    /// <summary>
    /// Page for creation of mapping between two elements.
    /// </summary>
    [ValidateAntiXSRFToken]
    public class Mappings : Page
    {
        /// <summary>
        /// The rule mapping wizard.
        /// </summary>
        protected Wizard RuleMappingWizard;

        /// <summary>
        /// Load event of page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Each posted value is URL-decoded before being parsed as XML.
            string ruleTargetXml = Server.UrlDecode(Request.Form["targetXml"]);
            string contexts = Server.UrlDecode(Request.Form["contextsXml"]);
            string settings = Server.UrlDecode(Request.Form["settingsXml"]);

            //Load Target
            XmlDocument xDocument = XmlHelper.CreateXmlDocument(ruleTargetXml);
            //Load Context
            xDocument = XmlHelper.CreateXmlDocument(contexts);
            //Load setting
            xDocument = XmlHelper.CreateXmlDocument(settings);
            // The node list comes from the settings document, the last one loaded into xDocument.
            // Each Setting under a Settings root becomes a step, in document order.
            XmlNodeList settingsList = xDocument.SelectNodes("Settings/Setting");

            // With no Setting nodes, the wizard gets only the hidden step.
            int numberOfSettings = settingsList.Count;
            for (int i = 0; i < numberOfSettings; i++)
            {
                XmlNode settingNode = settingsList[i];
                AddWizardStep(settingNode);
            }

            //Add final hide step 
            WizardStep hiddenStep = new WizardStep();
            // The hidden step is appended after all setting steps, so it is always last.
            hiddenStep.Hidden = true;
            RuleMappingWizard.Steps.Add(hiddenStep);

        }

        /// <summary>
        /// Add wizard step with pane container that contain the panel of context and polymorphic results to allow mapping
        /// </summary>
        /// <param name="settingNode"></param>
        private void AddWizardStep(XmlNode settingNode)
        {
            WizardStep step = new WizardStep();
            // A missing Name or ResultName attribute makes .Value throw. The step ID keeps the
            // spaces from ResultName, unlike the panel and toolbar IDs. For example, "Order Items"
            // gives step ID "Order Items_wizard_step".
            string settingsSubMethodText = settingNode.Attributes["Name"].Value;
            string settingName = settingNode.Attributes["ResultName"].Value;
            step.StepName = settingsSubMethodText;
            step.Docked = true;
            step.StepType = WizardStep.StepTypes.Step;
            step.ID = settingName + "_wizard_step";

            // The step's content and toolbar are built before the step is added to the wizard.
            this.AddStepContainersPanes(step, settingsSubMethodText, settingName);

            RuleMappingWizard.Steps.Add(step);
        }

        /// <summary>
        /// Add Pane Container and it's pane, Panels and hosted controls 
        /// </summary>
        /// <param name="step"></param>
        /// <param name="stepName"></param>
        private void AddStepContainersPanes(WizardStep step, string stepName, string resultName)
        {
            // templateContainer becomes the step content. It holds the vertical container, whose
            // main pane's template holds the horizontal destinations/sources container.
            GenericTemplateImplementation templateContainer = new GenericTemplateImplementation();

            PaneContainer paneContainer1 = new PaneContainer();

            paneContainer1.PaneOrientation = PaneContainer.Orientation.Vertical;

            Pane step1Toolbar = new Pane();

            GenericTemplateImplementation step1ToolBarTempalteHere = new GenericTemplateImplementation();

            // The toolbar pane has a fixed height of 24, and the toolbar itself is added into its
            // template at the end.
            step1Toolbar.Height = "24";
            step1Toolbar.Content = step1ToolBarTempalteHere;

            Pane step1MainPanel = new Pane();

            GenericTemplateImplementation step1MainTemplateHere = new GenericTemplateImplementation();

            step1MainPanel.Content = step1MainTemplateHere;

            paneContainer1.Panes.Add(step1Toolbar);
            paneContainer1.Panes.Add(step1MainPanel);

            templateContainer.Controls.Add(paneContainer1);

            PaneContainer paneContainer2 = new PaneContainer();
            paneContainer2.PaneOrientation = PaneContainer.Orientation.Horizontal;

            step1MainTemplateHere.Controls.Add(paneContainer2);

            Pane targetDestination = new Pane();

            GenericTemplateImplementation targetTemplate = new GenericTemplateImplementation();
            targetDestination.Content = targetTemplate;

            Pane contextDestination = new Pane();
            // Only the sources pane is given a width (300); no size is set for the destinations
            // pane.
            contextDestination.Width = "300";

            GenericTemplateImplementation contextTemplate = new GenericTemplateImplementation();

            contextDestination.Content = contextTemplate;

            Panel targetPanel = new Panel();
            targetPanel.Behavior = Panel.Behaviors.Static;
            // For example, ResultName "Order Items" gives the panel ID "Order_Items_target", and
            // the sources panel below gets "Order_Items_context".
            targetPanel.ID = resultName.Replace(" ", "_") + "_target";

            targetTemplate.Controls.Add(targetPanel);

            GenericTemplateImplementation resultTemplateHeader = new GenericTemplateImplementation();
            resultTemplateHeader.Controls.Add(new LiteralControl("* Mappings Destinations"));

            targetPanel.Header = resultTemplateHeader;

            Panel contextPanel = new Panel();
            contextPanel.Behavior = Panel.Behaviors.Static;
            contextPanel.ID = resultName.Replace(" ", "_") + "_context";

            contextTemplate.Controls.Add(contextPanel);

            GenericTemplateImplementation argTemplateHeader = new GenericTemplateImplementation();
            argTemplateHeader.Controls.Add(new LiteralControl("* Mappings Sources"));

            contextPanel.Header = argTemplateHeader;

            paneContainer2.Panes.Add(targetDestination);
            paneContainer2.Panes.Add(contextDestination);

            // Assigned once the whole pane tree is built.
            step.StepContent = templateContainer;

            // step1ToolBarTempalteHere is the toolbar pane's template, so the toolbar renders
            // above the mapping panes.
            this.AddStepToolbar(step, step1ToolBarTempalteHere, resultName);
        }

        /// <summary>
        /// Add's the toolbars for wizard steps.
        /// </summary>
        /// <param name="step">The step that toolbars will be added.</param>
        /// <param name="panel">The panel that holds the toolbars.</param>
        /// <param name="resultName">The result name used for the toolbar ids.</param>
        private void AddStepToolbar(WizardStep step, GenericTemplateImplementation panel, string resultName)
        {
            // The same underscore form of ResultName prefixes the toolbar and button IDs. For
            // example, "Order Items" gives "Order_Items_toolbar" and
            // "Order_Items_autoMapToolbarButton".
            string resultId = resultName.Replace(" ", "_");
            Toolbar toolbar = new Toolbar();
            toolbar.ID = resultId + "_toolbar";

            //autoMap
            ToolbarButton autoMap_toolbarButton = new ToolbarButton(resultId + "_autoMapToolbarButton", "* Automap", "add", "* Automap context en target values", false, false);

            //clear all
            ToolbarButton clearAll_toolbarButton = new ToolbarButton(resultId + "_clearAllToolbarButton", "* Clear All", "delete", "* Clear all target values", false, false);

            //clear selected
            ToolbarButton clearSelected_toolbarButton = new ToolbarButton(resultId + "_clearSelectedToolbarButton", "* Clear Selected", "delete", "* Clear selected target value", false, false);

            // The buttons are added in this order: automap, clear all, then clear selected.
            toolbar.Controls.Add(autoMap_toolbarButton);
            toolbar.Controls.Add(clearAll_toolbarButton);
            toolbar.Controls.Add(clearSelected_toolbarButton);
            panel.Controls.Add(toolbar);
        }
    }
}
