/*
 * Holds one action's four settings as strings and builds or reads the matching ActionSettings XML
 * element. The default object is made by building the default element first and then reading it
 * back, so the defaults and the XML reader use the same element names.
 */
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class ActionSettingsClass
    {
        #region Properties

        public string ActionType { get; set; }

        public string ActionCommand { get; set; }

        public string Value { get; set; }

        public string ViewAt { get; set;}

        #endregion

        #region Constructor

        public ActionSettingsClass()
        {
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Builds an ActionSettings element whose children are ActionType set to WorkflowView,
        /// ActionCommand set to ShowMessage, Value set to the resource default message text, and
        /// ViewAt set to "top", in that order.
        /// </summary>
        public static XElement GetDefaultActionSettingsElement()
        {
            var actSt = new XElement("ActionSettings");
            var actionTypeEl = new XElement("ActionType", ActionSettings.ActionType.WorkflowView.ToString());
            var actionCommand = new XElement("ActionCommand", ActionSettings.ActionCommand.ShowMessage.ToString());
            var value = new XElement("Value", Resources.DefaultShowMessageText);
            var view = new XElement("ViewAt", "top");
            actSt.Add(actionTypeEl);
            actSt.Add(actionCommand);
            actSt.Add(value);
            actSt.Add(view);
            return actSt;
        }

        public static ActionSettingsClass GetDefaultActionSettings()
        {
            // Goes through the XML form instead of setting the properties directly, so the default
            // values are defined in one place.
            return GetActionSettings(GetDefaultActionSettingsElement());
        }

        public static ActionSettingsClass GetActionSettings(XElement actionSettingsElement)
        {
            // A null element returns null. Each missing child leaves its property null instead of
            // throwing, so a partial element gives a partly filled object.
            if (actionSettingsElement == null) return null;
            var actionSettings = new ActionSettingsClass();

			if (actionSettingsElement.Element("ActionType") != null) actionSettings.ActionType = actionSettingsElement.Element("ActionType").Value;
			if (actionSettingsElement.Element("ActionCommand") != null) actionSettings.ActionCommand = actionSettingsElement.Element("ActionCommand").Value;
			if (actionSettingsElement.Element("Value") != null) actionSettings.Value = actionSettingsElement.Element("Value").Value;
			if (actionSettingsElement.Element("ViewAt") != null) actionSettings.ViewAt = actionSettingsElement.Element("ViewAt").Value;
         
            return actionSettings;
        }
        #endregion
    }
}
