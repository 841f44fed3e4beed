/*
 * Holds the wizard renderer's lookup tables and the helpers its pages call. Controls and pages are
 * kept in name-keyed dictionaries, along with the current page name. setCurrentPage must run
 * before IsGoingToCreateDuplicateItemReference, which uses that name to find the page and read its
 * ISmartWizardPage duplicate flags. Reference definitions and page help IDs come from the layout
 * XML through XPath queries. Control attributes live in each control's Tag as name=value pairs
 * joined by '&', and setControlAttribute rewrites that string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.Xml.XPath;
using SourceCode.Framework;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.SmartWizards.Runtime;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.SmartWizards.Framework;
using System.Windows.Threading;
using System.Collections;
using SourceCode.SmartObjects.Authoring;
using System.IO.Compression;

namespace SourceCode.Workflow.SmartWizards.Framework
{
    public sealed partial class SmartWizardRendering : IDisposable
    {
        #region FRAMEWORKACTIONS

        private Dictionary<Button, String> _buttonsWithConfirmText = new Dictionary<Button, string>();
        private Dictionary<FrameworkElement, String> _controlsWithBusyText = new Dictionary<FrameworkElement, string>();

        String _wizardpath = "";

        private Dictionary<string, String> _expectedValueByControl = new Dictionary<string, string>();

        private Dictionary<string, String> _failStateByControl = new Dictionary<string, string>();

        private Dictionary<String, String> _failMessageByControl = new Dictionary<string, string>();

        Dictionary<string, string> savedValues = new Dictionary<string, string>();

        /// <summary>
        /// Registered controls, keyed by name. The duplicate check looks up resolved reference
        /// system names here, and also the companion key formed by adding "_ItemRefSystemName" to a
        /// name.
        /// </summary>
        public Dictionary<String, FrameworkElement> _controls = new Dictionary<String, FrameworkElement>();
        /// <summary>
        /// Pages, keyed by page name. The current page's entry is cast to ISmartWizardPage to read
        /// its duplicate-reference flags.
        /// </summary>
        public Dictionary<String, Control> _wizardpages = new Dictionary<String, Control>();
        Dictionary<String, Grid> gridPages = new Dictionary<string, Grid>();
        private static String _wizardfilename = "layout.xml";
        /// <summary>
        /// GetPageHelpIndex returns this as text, "-1", when a page has no HelpID.
        /// </summary>
        public static int DefaultHelpId = -1;
        private string _staticReferencePropertyName = String.Empty;
        private string _staticReferencePropertyType = String.Empty;

        //Actions Mapping dictionary
        private Dictionary<String, String> _actionMappings = new Dictionary<string, String>();

        //Validations Mapping dictionary
        private Dictionary<String, String> _controlValidations = new Dictionary<String, String>();

        //List of Service Instances controls
        private List<FrameworkElement> _serviceInstanceControls = new List<FrameworkElement>();

        //Crumb Navigation
        private Dictionary<String, String> _previouslySelectedCrumbItem = new Dictionary<String, String>();
        private List<FrameworkElement> _untoggledControlsToIgnore = new List<FrameworkElement>();
        private List<string> _untoggledControlsToIgnoreNames = new List<string>();

        //ClickEvent processing
        private List<string> _ignoreClickEventControls = new List<string>();

        private Queue<BackgroundWorker> _eventsQueue = new Queue<BackgroundWorker>();

        /// <summary>
        /// Empty until setCurrentPage is called. The duplicate check uses it in an XPath filter and
        /// as a key into _wizardpages.
        /// </summary>
        private string _currentPageName = string.Empty;
        #endregion FRAMEWORKACTIONS

        /// <summary>
        /// Sorts items in ascending order of their value field, using that field's CompareTo.
        /// </summary>
        private class WizardListItemSorter : IComparer<WizardListItem>
        {
            public int Compare(WizardListItem x, WizardListItem y)
            {
                return x.value.CompareTo(y.value);
            }
        }

        private static string ModerateInvalidCharacters = @"&!@#$%^&*()+=[]\';,./{}|"":<>?";


        #region FRAMEWORK ACTIONS

        /// <summary>
        /// Replaces the value of a name already present in the control's Tag. For Tag "a=1&amp;b=2"
        /// with b set to 9, the result is "a=1&amp;b=9". A name that is not present is not added,
        /// and an empty or null Tag is left as it is.
        /// </summary>
        public void setControlAttribute(
	        FrameworkElement control,
	        String attributeName,
	        String attributeValue)
        {
            var tag = (String)control.Tag;
            var tagBuilder = String.Empty;

            if (!String.IsNullOrEmpty(tag))
            {
                var tagValues = tag.Split(new char[] {'&'});
                if (tagValues.Length > 0)
                {
                    for (var i = 0; i < tagValues.Length; i++)
                    {
                        var tagName = tagValues[i].Split(new char[] {'='});
                        if (tagName.Length == 2 && tagName[0] == attributeName)
                        {
                            tagName[1] = attributeValue;
                        }
                        tagBuilder += tagName[0] + "=" + tagName[1] + "&";
                    }
                }
            }

            if (!String.IsNullOrEmpty(tagBuilder))
            {
                // Removes the separator that the loop appends after the last pair.
                tagBuilder = tagBuilder.Trim(new char[] {'&'});

                control.Tag = tagBuilder;
            }
        }

        #endregion FRAMEWORK ACTIONS

        #region Public

        public void setCurrentPage(String pageName)
        {
            this._currentPageName = pageName;
        }

        /// <summary>
        /// Returns false when the layout has a Reference for this text box and the item references
        /// XML already holds a reference under its name. Otherwise it returns true, including when
        /// the layout has no such Reference.
        /// </summary>
        public bool CheckTextControlForItemReferenceUsage(TextBox textBox)
        {
            // SystemName is matched in its tokenized form, so a text box named Title matches
            // '{Title}'.
            XPathNodeIterator nodeIterator = this._xpathnavigator.Select("/SmartWizard/References/Reference[@SystemName='{" + textBox.Name + "}']");
            while (nodeIterator.MoveNext())
            {
                if (ItemReferences.Base.Utilities.ItemReferenceExists(this.ItemReferencesXmlField.Value, textBox.Name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks every Reference in the layout. It considers only those whose resolved SystemName
        /// names a registered, enabled and visible text box in the current page's body. If the box
        /// has no companion '_ItemRefSystemName' control, it reports a system-name duplicate only
        /// when the page's DuplicateItemReferenceError is set, and otherwise keeps searching. If a
        /// companion exists, that reference ends the search and the page's display-name flag
        /// becomes the result.
        /// </summary>
        public bool IsGoingToCreateDuplicateItemReference(System.Windows.Threading.Dispatcher dispatcher, out string systemNameReturn, out string displayNameReturn, out bool displayNameFailed, out bool systemNameFailed)
        {
            XPathNodeIterator nodeIterator = this._xpathnavigator.Select("/SmartWizard/References/Reference");
            while (nodeIterator.MoveNext())
            {
                string displayName = nodeIterator.Current.GetAttribute("Name", "");
                string systemName = nodeIterator.Current.GetAttribute("SystemName", "");
                // Converts the tokenized name into a key for _controls; an empty result skips this
                // reference.
                systemName = this.ResolveTokenizedControlName(systemName, false, dispatcher);
                if (!string.IsNullOrEmpty(systemName) && this._controls.ContainsKey(systemName))
                {
                    Control control = (Control)this._controls[systemName];
                    if (this._xpathnavigator.SelectSingleNode("SmartWizard/WizardPages/WizardPage[@Name='" + this._currentPageName + "']/Body/*[@Name='" + systemName + "']") != null)
                    {
                        if (control is TextBox || control is K2TextBox)
                        {
                            if (control.IsEnabled && control.Visibility == Visibility.Visible)
                            {
                                string resolveReferenceSystem = this.ResolveReferenceSystemName(displayName, dispatcher);
                                if (!this._controls.ContainsKey(systemName + "_ItemRefSystemName"))
                                {
                                    if ((this._wizardpages[this._currentPageName] as ISmartWizardPage).DuplicateItemReferenceError)
                                    {
                                        systemNameFailed = true;
                                        displayNameFailed = false;
                                        systemNameReturn = resolveReferenceSystem;
                                        displayNameReturn = this.ResolveReferenceDisplayName(displayName, dispatcher);
                                        return true;
                                    }
                                }
                                else
                                {
                                    systemNameFailed = false;
                                    displayNameFailed = (this._wizardpages[this._currentPageName] as ISmartWizardPage).DuplicateItemReferenceDisplayNameError;
                                    systemNameReturn = resolveReferenceSystem;
                                    displayNameReturn = this.ResolveReferenceDisplayName(displayName, dispatcher);
                                    // Returns here even when the flag is false, so later
                                    // references are not examined.
                                    return displayNameFailed;
                                }
                            }
                        }
                    }
                }
            }
            // Every out parameter must be assigned before returning; these defaults mean no
            // duplicate was found.
            systemNameReturn = "";
            displayNameReturn = "";
            displayNameFailed = false;
            systemNameFailed = false;
            return false;
        }

        /// <summary>
        /// Returns the page's HelpID attribute as written, for example "12". When the page is not
        /// in the layout or the attribute is empty, it returns DefaultHelpId as text.
        /// </summary>
        public String GetPageHelpIndex(String pageName)
        {
            String idStr = DefaultHelpId.ToString();
            XPathNavigator navigator = this._xpathnavigator.SelectSingleNode("/SmartWizard/WizardPages/WizardPage[@Name='" + pageName + "']");
            if (navigator != null)
            {
                String _idStr = navigator.GetAttribute("HelpID", "");
                if (!String.IsNullOrEmpty(_idStr))
                {
                    idStr = _idStr;
                }
            }

            return idStr;
        }

        /// <summary>
        /// Sets _isChangeEventDisabled until EnableChangeEvent clears it. The flag is a plain bool,
        /// so calls do not nest and one Enable undoes any number of Disables.
        /// </summary>
        public void DisableChangeEvent()
        {
            this._isChangeEventDisabled = true;
        }

        public void EnableChangeEvent()
        {
            this._isChangeEventDisabled = false;
        }

        /// <summary>
        /// CheckTextControlForItemReferenceUsage reads this field's Value to test whether a
        /// reference already exists.
        /// </summary>
        public XmlField ItemReferencesXmlField
        {
            get
            {
                return this._itemReferencesXmlField;
            }
            set
            {
                this._itemReferencesXmlField = value;
            }
        }

        public bool MustCompleteAllPages
        {
            get
            {
                return this._mustCompleteAllPages;
            }
            set
            {
                this._mustCompleteAllPages = value;
            }
        }

        #endregion Public
    }
}
