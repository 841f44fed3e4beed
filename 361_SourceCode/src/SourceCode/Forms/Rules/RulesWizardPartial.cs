/*
 * Builds the rule designer toolbox from a rule-definition XML document. It fills three panes
 * (events, conditions and actions), giving each declared category its own panel with a bold header
 * label, one radio box holding a button per rule item, and at the end an expander and a specifier
 * panel. The constructor runs the three builders in turn. Each builder keeps its panels in a
 * dictionary keyed by category name until the panels are handed to the target container. Items
 * whose category is missing or unknown go to the "Other" panel, so the definition is expected to
 * declare that category. Each button's label, icon, visibility and search flag are read from its
 * item node by CreateRuleElement.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Web.UI;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.AppFramework;

namespace SourceCode.Forms.Rules
{
    /// <summary>
    /// All of its effect comes from the constructor, which adds controls to the containers it looks
    /// up. The class adds no children to itself and has no rendering of its own.
    /// </summary>
    internal sealed class RulesWizardPartial : Control
    {
        /// <summary>
        /// Each constant is used twice: as the name of the attribute read from the XML node, and as
        /// the name of the HTML attribute written onto the button. Events use the child-type list;
        /// conditions, handlers and actions use the parent-type list.
        /// </summary>
        const string SUPPORTED_PARENT_TYPES = "SupportedParentTypes";
        const string SUPPORTED_CHILD_TYPES = "SupportedChildTypes";
        /// <summary>
        /// This constructor builds nothing. Only the two-argument constructor populates any
        /// container.
        /// </summary>
        internal RulesWizardPartial()
        {

        }
        /// <summary>
        /// The three panes are built one after another from the same document. The actions pass can
        /// add Hidden and Searchable attributes to the SendMail node, so ruleDefinition may be
        /// changed by the time construction ends.
        /// </summary>
        internal RulesWizardPartial(XmlDocument ruleDefinition, Control rulesWizard)
        {
            Control eventsPBox = rulesWizard.FindControl("EventsRulePanelbox");
            CreateEventControls(eventsPBox, ruleDefinition);

            Control conditionsPBox = rulesWizard.FindControl("ConditionsRulePanelbox");
            CreateConditionControls(conditionsPBox, ruleDefinition);

            Control actionsPBox = rulesWizard.FindControl("ActionsRulePanelbox");
            CreateActionControls(actionsPBox, ruleDefinition);
        }
        /// <summary>
        /// Creates the events: Form.Opened, Control.Selected etc
        /// </summary>
        /// <param name="eventsPBox"></param>
        /// <param name="rulesDefinition"></param>
        void CreateEventControls(Control eventsPBox, XmlDocument rulesDefinition)
        {
            // Category panels are collected in this template and only placed into eventsPBox by
            // InstantiateIn at the very end. Until then all three passes below can still reach
            // them through categoryPanel.
            GenericTemplateImplementation templateInstance = new GenericTemplateImplementation();
            // Maps a category Name to its panel. Add throws ArgumentException if two Category
            // nodes have the same Name.
            Dictionary<string, System.Web.UI.WebControls.Panel> categoryPanel = new Dictionary<string, System.Web.UI.WebControls.Panel>();
            //Get event categories
            foreach (XmlNode ev in rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Events/Categories/Category"))
            {
                //Name of the category Form or Control
                string eventCategory = ev.Attributes["Name"].Value;

                /* Create sections for the
                 *  event category 
                 */
                System.Web.UI.WebControls.Panel catSections = new System.Web.UI.WebControls.Panel();
                // For a category named "Form" the class becomes "categorySections category-form",
                // while the panel ID keeps the raw Name "Form".
                catSections.CssClass = "categorySections";
                catSections.CssClass += " category-" + eventCategory.ToLower();
                catSections.ID = eventCategory;
                templateInstance.Controls.Add(catSections);

                //Add header for the above section
                System.Web.UI.WebControls.Label catHeader = new System.Web.UI.WebControls.Label();
                catHeader.CssClass = "categorySectionsHeading";
                catHeader.Font.Bold = true;
                // The header text must be a CDATA first child. With any other first node the
                // as-cast yields null and reading Value throws NullReferenceException.
                catHeader.Text = (ev.FirstChild as XmlCDataSection).Value;
                catSections.Controls.Add(catHeader);

                //Store sectionss in a dictionary
                categoryPanel.Add(eventCategory, catSections);
            }

            //First we select Event templates and store them in a dictionary

            var eventTemplates = rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Templates/Template");

            // Created on the first template that matches a category. It records which RadioBox
            // each panel already holds, so several templates in one category share a single box.
            Dictionary<Control, RadioBox> parentControlElements = null;
            foreach (XmlNode template in eventTemplates)
            {
                /* Create the controls for the
                 *  event category or create a new category with type Other
                 */
                //Type of reference control Form , Control etc
                XmlAttribute templateAttribute = template.Attributes["Category"];
                // A template with no Category attribute is filed under "Other".
                string templateType = templateAttribute == null ? "Other" : templateAttribute.Value;

                // Unlike the event pass below, a template whose category has no panel is skipped
                // without any fallback to "Other".
                if (categoryPanel.ContainsKey(templateType))
                {
                    //Get category created in above step
                    System.Web.UI.WebControls.Panel eventCategory = categoryPanel[templateType];

                    //dictionary<panelbox,Events> parentControlElements is created to associate events to the panel to the which it should be related 
                    RadioBox events;
                    if (parentControlElements == null)
                    {
                        parentControlElements = new Dictionary<Control, RadioBox>();
                    }
                    if (parentControlElements.ContainsKey(eventCategory))
                    {
                        events = parentControlElements[eventCategory];
                    }
                    else
                    {
                        // The new box becomes the panel's second control (index 1), right after
                        // the header. The event pass relies on that position to find and reuse it.
                        events = new RadioBox();
                        events.ButtonsSize = RadioBox.ButtonSizes.Small;
                        // This matches the name the event pass would give the box, because an
                        // Event node's parent element is Events.
                        events.Name = "Events";
                        parentControlElements.Add(eventCategory, events);
                        eventCategory.Controls.Add(events);
                    }

                    //Name of the control on which event would be fired , Control.Selected , Form.Initialize etc
                    string evetNameType = template.Attributes["Name"].Value;
                    // No supported-type list is passed here, so template buttons get no extra HTML
                    // attribute.
                    RadioBoxButton eventbutton = CreateRuleElement(template, evetNameType);
                    events.Buttons.Add(eventbutton);
                }
            }

            // Events are processed after templates, so in a shared category the event buttons
            // follow the template buttons in the same box.
            XmlNodeList elements = rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Events/Event");
            foreach (XmlNode event_ in elements)
            {
                /* Create the controls for the
                 *  event category or create a new category with type Other
                 */
                //Name of the control on which event would be fired , Control.Selected , Form.Initialize etc
                string name = event_.Attributes["Name"].Value;
                //Name of the category Form or Control
                string category = event_.Attributes["Category"] != null ? event_.Attributes["Category"].Value : null;

                //supported child types
                string childSupported = event_.Attributes[SUPPORTED_CHILD_TYPES]?.Value;

                //Gets the category(Form,Control) sections created above
                Control eventCategory;
                // A missing or unknown category falls back to "Other". If the definition declares
                // no "Other" category, this indexer throws KeyNotFoundException.
                if (category == null)
                {
                    eventCategory = categoryPanel["Other"];
                }
                else if (categoryPanel.ContainsKey(category))
                {
                    eventCategory = categoryPanel[category];
                }
                else
                {
                    eventCategory = categoryPanel["Other"];
                }
                RadioBox events;
                // A count of 1 means the panel holds only its header label, so no radio box exists
                // yet. Otherwise index 1 is the box created earlier, either here or by the
                // template pass.
                if (eventCategory.Controls.Count == 1)
                {
                    eventCategory.Controls.Add(events = new RadioBox());
                    events.ButtonsSize = RadioBox.ButtonSizes.Small;
                    // The box takes the name of the node's parent element, which is "Events" for
                    // an Event node.
                    events.Name = event_.ParentNode.Name;
                }
                else
                {
                    events = eventCategory.Controls[1] as RadioBox;
                }
                //Create the clickable buttons on the left pane of the designer for the events
                RadioBoxButton eventbutton = CreateRuleElement(event_, name, childSupported, SUPPORTED_CHILD_TYPES);
                events.Buttons.Add(eventbutton);
            }
            //Add the header for the each of the category (Form,Control) etc
            AddCollapseableSections(categoryPanel);
            //Say create the events on the Page load
            templateInstance.InstantiateIn(eventsPBox);
        }

        /// <summary>
        /// Builds the conditions pane from both Condition and Handler nodes. The two kinds share
        /// the same category panels and the same radio box in each category.
        /// </summary>
        void CreateConditionControls(Control conditionsPBox, XmlDocument rulesDefinition)
        {
            GenericTemplateImplementation templateInstance = new GenericTemplateImplementation();
            XmlNodeList conditions = rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Conditions/Condition");
            XmlNodeList conditionCategory = rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Conditions/Categories/Category");
            Dictionary<string, System.Web.UI.WebControls.Panel> categoryPanel = new Dictionary<string, System.Web.UI.WebControls.Panel>();
            if (conditionCategory != null)
            {
                //Create category sections for controls and form conditions
                foreach (XmlNode ev in conditionCategory)
                {
                    string evenCategory = ev.Attributes["Name"].Value;//Form or Control
                    // This is a direct cast, so a first child that is not CDATA throws
                    // InvalidCastException here. The event pass throws NullReferenceException in
                    // the same case.
                    string evenCategoryValue = ((XmlCDataSection)ev.FirstChild).Value;//Form or Control
                    System.Web.UI.WebControls.Panel catSections = new System.Web.UI.WebControls.Panel();
                    catSections.ID = evenCategory;
                    catSections.CssClass = "categorySections";
                    catSections.CssClass += " category-" + evenCategory.ToLower();
                    System.Web.UI.WebControls.Label catHeader = new System.Web.UI.WebControls.Label();
                    catHeader.Text = evenCategoryValue;
                    catHeader.Font.Bold = true;
                    catHeader.CssClass = "categorySectionsHeading";
                    catSections.Controls.Add(catHeader);
                    templateInstance.Controls.Add(catSections);
                    // A duplicate category Name makes Add throw ArgumentException.
                    categoryPanel.Add(evenCategory, catSections);
                }
            }

            foreach (XmlNode condition in conditions)
            {
                //Name of the condition
                string name = condition.Attributes["Name"].Value;
                //Name of the category Form or Control
                string category = condition.Attributes["Category"] != null ? condition.Attributes["Category"].Value : null;

                //supported parent types
                string parentSupported = condition.Attributes[SUPPORTED_PARENT_TYPES]?.Value;

                Control eventCategory;
                // Same fallback as the event pass: both a missing category and an unknown one
                // resolve to the required "Other" panel.
                if (category != null)
                {
                    if (categoryPanel.ContainsKey(category))
                    {
                        eventCategory = categoryPanel[category];
                    }
                    else
                    {
                        eventCategory = categoryPanel["Other"];
                    }
                }
                else
                {
                    eventCategory = categoryPanel["Other"];
                }

                RadioBox eventCategoryRadioBox;
                // Count 1 means only the header is present. Otherwise the box at index 1 is
                // reused, whether a condition or a handler created it.
                if (eventCategory.Controls.Count == 1)
                {
                    eventCategory.Controls.Add(eventCategoryRadioBox = new RadioBox());
                    eventCategoryRadioBox.ButtonsSize = RadioBox.ButtonSizes.Small;
                    // Whichever pass creates the box sets its name. A category holding conditions
                    // gets "Conditions"; a category reached only by handlers gets "Handlers".
                    eventCategoryRadioBox.Name = condition.ParentNode.Name;
                }
                else
                {
                    eventCategoryRadioBox = eventCategory.Controls[1] as RadioBox;
                }
                // Conditions pass their SupportedParentTypes value. For example,
                // SupportedParentTypes="Form" is copied onto the button as the same attribute.
                RadioBoxButton conditionButton = CreateRuleElement(condition, name, parentSupported, SUPPORTED_PARENT_TYPES);
                eventCategoryRadioBox.Buttons.Add(conditionButton);
            }

            // Handlers are added after conditions, so in a shared category their buttons follow
            // the condition buttons in the same box.
            XmlNodeList handlers = rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Handlers/Handler");

            foreach (XmlNode handler in handlers)
            {
                //Name of the handler
                string name = handler.Attributes["Name"].Value;

                //Name of the category Form or Control
                string category = handler.Attributes["Category"] != null ? handler.Attributes["Category"].Value : null;

                //supported parent types
                string parentSupported = handler.Attributes[SUPPORTED_PARENT_TYPES]?.Value;

                Control eventCategory;
                if (category != null)
                {
                    if (categoryPanel.ContainsKey(category))
                    {
                        eventCategory = categoryPanel[category];
                    }
                    else
                    {
                        eventCategory = categoryPanel["Other"];
                    }
                }
                else
                {
                    eventCategory = categoryPanel["Other"];
                }

                RadioBox eventCategoryRadioBox;
                // The same rule as for conditions: reuse the box at index 1 if the panel has more
                // than its header.
                if (eventCategory.Controls.Count == 1)
                {
                    eventCategory.Controls.Add(eventCategoryRadioBox = new RadioBox());
                    eventCategoryRadioBox.ButtonsSize = RadioBox.ButtonSizes.Small;
                    eventCategoryRadioBox.Name = handler.ParentNode.Name;
                }
                else
                {
                    eventCategoryRadioBox = eventCategory.Controls[1] as RadioBox;
                }
                // Handlers also carry the parent-type list, not the child-type list that events
                // carry.
                RadioBoxButton conditionButton = CreateRuleElement(handler, name, parentSupported , SUPPORTED_PARENT_TYPES);
                eventCategoryRadioBox.Buttons.Add(conditionButton);
            }

            // As in the event pass, this must follow all button creation so that index 1 still
            // holds the radio box while items are placed.
            AddCollapseableSections(categoryPanel);

            templateInstance.InstantiateIn(conditionsPBox);
        }
        /// <summary>
        /// Builds the actions pane the same way. The difference is that the SendMail action can be
        /// hidden through an app setting before its button is created.
        /// </summary>
        void CreateActionControls(Control actionsPBox, XmlDocument rulesDefinition)
        {
            GenericTemplateImplementation templateInstance = new GenericTemplateImplementation();
            Dictionary<string, System.Web.UI.WebControls.Panel> categoryPanel = new Dictionary<string, System.Web.UI.WebControls.Panel>();
            XmlNodeList actions = rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Actions/Action");
            XmlNodeList catergory = rulesDefinition.DocumentElement.SelectNodes("RuleDefinitions/Actions/Categories/Category");
            if (catergory != null)
            {
                //Create category sections for Actions
                foreach (XmlNode action in catergory)
                {
                    string evenCategory = action.Attributes["Name"].Value;//Form or Control
                    string evenCategoryValue = ((XmlCDataSection)action.FirstChild).Value;//Form or Control
                    System.Web.UI.WebControls.Panel catSections = new System.Web.UI.WebControls.Panel();
                    catSections.ID = evenCategory;
                    catSections.CssClass = "categorySections";
                    catSections.CssClass += " category-" + evenCategory.ToLower();
                    System.Web.UI.WebControls.Label catHeader = new System.Web.UI.WebControls.Label();
                    catHeader.Text = evenCategoryValue;
                    catHeader.Font.Bold = true;
                    catHeader.CssClass = "categorySectionsHeading";
                    catSections.Controls.Add(catHeader);
                    templateInstance.Controls.Add(catSections);
                    categoryPanel.Add(evenCategory, catSections);
                }
            }

            // Every action becomes a button. Hiding SendMail only changes how its button is shown;
            // it is still created.
            foreach (XmlNode action in actions)
            {
                //Name of the action
                string name = action.Attributes["Name"].Value;

                //Name of the category Form or Control
                string category = action.Attributes["Category"] != null ? action.Attributes["Category"].Value : null;

                //supported parent types list : available actions in context
                string parentSupported = action.Attributes[SUPPORTED_PARENT_TYPES]?.Value;


                // When the setting reads "true" in any letter case, the action node in the rule
                // document gains Searchable="false" and Hidden="true". SetNamedItem replaces any
                // existing attributes with those names. CreateRuleElement reads them back, so
                // SendMail's button gets display:none and the not-searchable class.
                if (name == "SendMail")
                {
                    string SendMailDisabled = ConfigurationHelper.ConfigManager.AppSettings["Forms.AppFramework.SendMail.Disabled"];

                    // If the setting is missing, ?. yields null and the comparison is false, so
                    // SendMail stays visible.
                    if (SendMailDisabled?.ToLower() == "true")
                    {
                        XmlAttribute searchableAttrib = rulesDefinition.CreateAttribute("Searchable");
                        searchableAttrib.Value = "false";
                        action.Attributes.SetNamedItem(searchableAttrib);
                        XmlAttribute hiddenAttrib = rulesDefinition.CreateAttribute("Hidden");
                        hiddenAttrib.Value = "true";
                        action.Attributes.SetNamedItem(hiddenAttrib);
                    }
                }

                Control eventCategory;
                if (category != null)
                {
                    if (categoryPanel.ContainsKey(category))
                    {
                        eventCategory = categoryPanel[category];
                    }
                    else
                    {
                        eventCategory = categoryPanel["Other"];
                    }
                }
                else
                {
                    eventCategory = categoryPanel["Other"];
                }
                RadioBox eventCategoryRadioBox;
                // Count 1 means only the header exists yet. Otherwise the box at index 1 is
                // reused.
                if (eventCategory.Controls.Count == 1)
                {
                    eventCategory.Controls.Add(eventCategoryRadioBox = new RadioBox());
                    eventCategoryRadioBox.ButtonsSize = RadioBox.ButtonSizes.Small;
                    // Named "Actions", after the Action node's parent element.
                    eventCategoryRadioBox.Name = action.ParentNode.Name;
                }
                else
                {
                    eventCategoryRadioBox = eventCategory.Controls[1] as RadioBox;
                }
                RadioBoxButton actionButton = CreateRuleElement(action, name, parentSupported , SUPPORTED_PARENT_TYPES);
                eventCategoryRadioBox.Buttons.Add(actionButton);
            }

            // Runs last for the same index-1 reason as in the other passes.
            AddCollapseableSections(categoryPanel);

            templateInstance.InstantiateIn(actionsPBox);
        }

        /// <summary>
        /// Appends two empty panels, classed section-expander and section-specifier, to every
        /// category panel, including categories that received no items. In an empty category they
        /// sit at index 1 and 2, directly after the header.
        /// </summary>
        void AddCollapseableSections(Dictionary<string, System.Web.UI.WebControls.Panel> panelDictionary)
        {
            //Add an expand and collapse section for the category sections
            foreach (KeyValuePair<string, System.Web.UI.WebControls.Panel> panel in panelDictionary)
            {
                System.Web.UI.WebControls.Panel catExpander = new System.Web.UI.WebControls.Panel();
                catExpander.CssClass = "section-expander";
                System.Web.UI.WebControls.Panel catSpecifier = new System.Web.UI.WebControls.Panel();
                catSpecifier.CssClass = "section-specifier";
                panel.Value.Controls.Add(catExpander);
                panel.Value.Controls.Add(catSpecifier);
            }

        }

        /// <summary>
        /// Create a radio button group for the html control this group is added to the parent html control set
        /// </summary>
        /// <param name="node"></param>
        /// <param name="Id"></param>
        /// <param name="supportedType"></param>
        /// <param name="supportedAttributeName"></param>
        /// <returns></returns>
        private RadioBoxButton CreateRuleElement(XmlNode node, string Id, string supportedType = null, string supportedAttributeName = null)
        {
            RadioBoxButton button = new RadioBoxButton();
            // Hidden defaults to false and Searchable to true when the attribute is absent.
            // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
            // FormatException for other text such as "1".
            bool hide = node.Attributes["Hidden"] != null ? Convert.ToBoolean(node.Attributes["Hidden"].Value) : false;
            bool searchable = node.Attributes["Searchable"] != null ? Convert.ToBoolean(node.Attributes["Searchable"].Value) : true;
            XmlAttribute iconAttribute = node.Attributes["Icon"];
            button.ID = Id;
            // Every item node needs a Message child. Without one, SelectSingleNode returns null
            // and reading InnerText throws NullReferenceException.
            button.Label = node.SelectSingleNode("Message").InnerText;
            // Without an Icon attribute the icon is the literal "default".
            button.Icon = iconAttribute == null ? "default" : iconAttribute.Value;
            if (hide)
            {
                // A hidden button stays in the box and is only given an inline display:none style.
                button.Style.Add(HtmlTextWriterStyle.Display, "none");
            }
            if (!searchable)
            {
                // The leading space keeps the new class separate from any class the button already
                // has.
                button.CssClass += " not-searchable";
            }
            // The attribute is written only when a supported-type list exists; an empty value
            // counts as absent.
            if (!string.IsNullOrEmpty(supportedType))
            {
                button.Attributes.Add(supportedAttributeName, supportedType);
            }
            return button;
        }
    }
}
