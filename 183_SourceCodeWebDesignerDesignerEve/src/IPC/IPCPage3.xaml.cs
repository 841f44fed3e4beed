/*
 * Builds the wizard page that maps the current process's data fields to fields of a chosen child
 * process, and writes those mappings together with page 1 and page 2 settings into an activity's
 * event XML. SetPages must run first, because Initialize, OnActivated, populateFields,
 * ApplyToActivity and Dispose all dereference _page1 and _page2. Initialize restores the
 * default-mappings checkbox and reads the RuntimeServer value. OnActivated then decides whether to
 * rebuild the rows: populateFields creates one IPCDatafield row per data field, fills each row's
 * drop-down from page 2's field XML, and restores saved incoming mappings. ApplyToActivity
 * rebuilds the ProcessFields node from page 2's outgoing rows and, when waiting for the
 * sub-process, from this page's incoming rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer;
using System.ServiceModel;

namespace SourceCode.WebDesigner.Designer.Events.IPC
{
    public partial class IPCPage3 : UserControl, IWizardControl, IEventWizardControl, IDisposable
    {
        #region "Variables and Constants"
        /// <summary>
        /// Set from the activity's display name in Initialize and returned as PageHeading.
        /// </summary>
        string activityName = string.Empty;
        /// <summary>
        /// Set true at the end of every OnActivated call and cleared by BeforeBack; IsComplete
        /// returns it as is.
        /// </summary>
        public bool isComplete = false;
        /// <summary>
        /// Starts false and is only ever set to true, either by populateFields or by the
        /// no-child-fields branch of OnActivated; UserControl_Loaded shows the busy overlay and
        /// loader only while it is still false.
        /// </summary>
        bool loaded = false;
        /// <summary>
        /// Filled in Initialize from the Value of the Property whose Name is RuntimeServer in page
        /// 1's input XML.
        /// </summary>
        string k2Server = string.Empty;

        public bool IsBack = false;
        /// <summary>
        /// Set by OnClose so that the catch blocks stop showing error messages once the host window
        /// has been closed.
        /// </summary>
        private bool windowClosed = false;

        /// <summary>
        /// Sibling wizard pages assigned by SetPages; Dispose disposes both of them and clears
        /// these references.
        /// </summary>
        IPCPage1 _page1;
        IPCPage2 _page2;
        /// <summary>
        /// Attribute on the event XML root element that stores the default-mappings checkbox state;
        /// Initialize reads it and ApplyToActivity writes it.
        /// </summary>
        private const string DEFAULT_MAPPING_ATTRIBUTE_NAME = "isDefaultMappingsChecked";
        /// <summary>
        /// Starts true, so a missing or unparsable attribute leaves the checkbox checked.
        /// </summary>
        private bool _isDefaultChecked = true;
        private bool _isDisposed = false;
        /// <summary>
        /// Once true, unchecking the default-mappings box no longer asks for confirmation;
        /// Initialize starts it as true when the saved state was unchecked.
        /// </summary>
        private bool _isDefaultMappingsMessageShown = false;
        #endregion

        #region Public Methods
        public IPCPage3()
        {
            InitializeComponent();
        }

        public bool IsComplete(bool showMessages)
        {
            // The showMessages argument is ignored; the result is only the flag maintained by
            // OnActivated and BeforeBack.
            return isComplete;
        }


        /// <summary>
        /// Writes all XML data to the Activity object's metadata for saving on the server.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            // Declared outside the try block so the finally block can reach them.
            XElement processItemXml = null, synchronousXml = null, datafieldsXml = null, designTimeProcessXml = null, useIntegratedXml = null, useClearTextXml = null, originatorXml = null, processFieldXml = null;
            XElement rootElement = null;
            XDocument eventXml = null; 
            try
            {
                // If WizardEventXml is not valid XML, Parse throws and the catch block shows the
                // message; the activity keeps its old XML, because it is only replaced at the very
                // end of the try block.
                eventXml = XDocument.Parse(activity.WizardEventXml);

                // Each lookup addresses the Value element of one named Property under
                // /Event/EventItemProperties/IPC, so the assignments further down edit these nodes
                // in place inside eventXml.
                processItemXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/Property[Name='Folio']/Value");
                synchronousXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/Property[Name='Synchronous']/Value");
                datafieldsXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/Property[Name='ProcessRunTime']/Value");
                designTimeProcessXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/Property[Name='ProcessDesignTime']/Value");
                useIntegratedXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/Property[Name='UseIntegrated']/Value");

                useClearTextXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/Property[Name='UseClearText']/Value");
                originatorXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/Property[Name='Originator']/Value");
                // Container for every mapping entry; it is emptied and rebuilt below from the rows
                // on page 2 and this page.
                processFieldXml = MainApplication.SelectSingleNode(eventXml.Root, "/Event/EventItemProperties/IPC/ProcessFields");
                rootElement = eventXml.Root;

                // Read once, so the root attribute and the ItemReferences branch below use the
                // same state; Initialize always gives the checkbox a non-null value.
                bool useDefaultMappings = chkbxDefaultMappings.IsChecked.Value;
                // Add an attribute on the root element.
                if (rootElement.Attribute(DEFAULT_MAPPING_ATTRIBUTE_NAME) != null)
                {
                    // A bool passed to SetValue is written in XML form ("true" or "false"), which
                    // bool.TryParse in Initialize reads back.
                    rootElement.Attribute(DEFAULT_MAPPING_ATTRIBUTE_NAME).SetValue(useDefaultMappings);
                }
                else
                {
                    // On the first save the attribute does not exist yet, so it is created.
                    rootElement.Add(new XAttribute(DEFAULT_MAPPING_ATTRIBUTE_NAME, useDefaultMappings));
                }

                // The design-time and runtime process values both receive the process name
                // selected on page 1.
                designTimeProcessXml.Value = _page1.cboProcess.SelectedItemText;
                datafieldsXml.Value = _page1.cboProcess.SelectedItemText;
                // The folio is stored as the expression XML produced by page 1's folio builder.
                processItemXml.Value = _page1.txtFolio.GetXml();
                // Nullable bool ToString gives "True" or "False" here, while the next two values
                // are lower-cased; for example, a checked button gives "True" for Synchronous but
                // "true" for UseIntegrated.
                synchronousXml.Value = _page1.rdbWaitForSubProcess.IsChecked.ToString();
                useIntegratedXml.Value = _page1.rdbIntegratedWindows.IsChecked.ToString().ToLower();
                originatorXml.Value = _page1.rdbImpersonateOriginator.IsChecked.ToString().ToLower();
           
                IPCDatafield control;
                // RemoveAll drops every child node and attribute of ProcessFields, so each save
                // rebuilds all mappings from the current rows and keeps no earlier entries.
                processFieldXml.RemoveAll();
                // Walks page 2's rows; a child that is not an IPCDatafield makes the cast throw,
                // which ends in the catch block without updating the activity.
                for (int i = 0; i < _page2.stackDatafields.Children.Count; i++)
                {
                    control = (IPCDatafield)_page2.stackDatafields.Children[i];                   

                    // With default mappings on, the row tagged ItemReferences is always written,
                    // even if its checkbox is clear; with them off, it falls through to the normal
                    // rule for ticked rows.
                    if ((control.Tag != null && control.Tag.ToString() == "ItemReferences") && useDefaultMappings)
                    {
                        // Writes an XmlField entry with a fixed ItemReferences template, type
                        // system.string, direction Out and an empty SourceFieldName.
                        XElement field = new XElement("XmlField");
                        XElement destFieldValue = new XElement("DestFieldValue");
                        destFieldValue.Value = "ItemReferences";
                        StringBuilder destFieldName = new StringBuilder();
                        // The expression markup is assigned as element text, so XElement escapes
                        // it and stores it as text rather than as child elements; populateFields
                        // later re-parses such text with XElement.Parse.
                        destFieldName.Append("<Expression Simple=\"True\" ReturnType=\"String\" RichText=\"False\" MailTemplate=\"False\"> ");
                        destFieldName.Append("\t<ExpressionField Type=\"template\"> ");
                        destFieldName.Append("\t\t<Text><![CDATA[" + control.Title.Text + "]]></Text> ");
                        destFieldName.Append("\t\t<TemplateName><![CDATA[" + control.Title.Text + "]]></TemplateName> ");
                        destFieldName.Append("       <Template><![CDATA[system.string~XmlFieldContext~ItemReferences~ItemReferences~|]]></Template> ");
                        destFieldName.Append("       <ImageName>DataField16.png</ImageName> ");
                        destFieldName.Append("       </ExpressionField> ");
                        destFieldName.Append("</Expression>");      
                        XElement destFieldNameXml= new XElement("DestFieldName");
                        destFieldNameXml.Value = destFieldName.ToString();
                        XElement direction = new XElement("Direction");
                        direction.Value = "Out";
                        XElement type = new XElement("Type");
                        type.Value = "system.string";
                        XElement sourceField = new XElement("SourceFieldName");                        
                        field.Add(destFieldValue);
                        field.Add(destFieldNameXml);
                        field.Add(type);
                        field.Add(direction);
                        field.Add(sourceField);
                        processFieldXml.Add(field);
                    }
                    else
                        if (control.chkEdit.IsChecked.Value)
                        {
                            // On page 2 rows the placeholder's first child is a
                            // WatermarkExpressionBuilder, and its XML becomes the DestFieldValue
                            // of an outgoing DataField entry.
                            XElement processField = new XElement("DataField");

                            XElement destFieldValue = new XElement("DestFieldValue");
                            destFieldValue.Value = ((WatermarkExpressionBuilder)((IPCDatafield)(control)).placeHolder.Children[0]).GetXml();

                            StringBuilder destFieldName = new StringBuilder();
                            destFieldName.Append("<Expression Simple=\"True\" ReturnType=\"String\" RichText=\"False\" MailTemplate=\"False\"> ");
                            destFieldName.Append("\t<ExpressionField Type=\"template\"> ");
                            destFieldName.Append("\t\t<Text><![CDATA[" + control.Title.Text + "]]></Text> ");
                            destFieldName.Append("\t\t<TemplateName><![CDATA[" + control.Title.Text + "]]></TemplateName> ");
                            // The template joins the type tag, the context and the field name
                            // twice with "~"; for example, Tag "system.int32" and Text "Amount"
                            // give "system.int32~DataFieldContext~Amount~Amount~".
                            destFieldName.Append("       <Template><![CDATA[" + control.Title.Tag.ToString() + "~DataFieldContext~" + control.Title.Text + "~" + control.Title.Text + "~]]></Template> ");
                            destFieldName.Append("       <ImageName>DataField16.png</ImageName> ");
                            destFieldName.Append("       </ExpressionField> ");
                            destFieldName.Append("</Expression>");

                            XElement destFieldNameXml = new XElement("DestFieldName");
                            destFieldNameXml.Value = destFieldName.ToString();

                            XElement direction = new XElement("Direction");
                            direction.Value = "Out";

                            XElement type = new XElement("Type");
                            // The row's Title.Tag supplies both the template prefix and the Type;
                            // if it is null, ToString throws and the catch block handles it.
                            type.Value = control.Title.Tag.ToString();

                            XElement sourceField = new XElement("SourceFieldName");

                            processField.Add(destFieldValue);
                            processField.Add(destFieldNameXml);
                            processField.Add(type);
                            processField.Add(direction);
                            processField.Add(sourceField);

                            processFieldXml.Add(processField);
                        }
                }


                // Incoming mappings (direction In) are only written when page 1 says the parent
                // waits for the sub-process.
                if (_page1.rdbWaitForSubProcess.IsChecked.Value)
                {
                    //further nest information about the parent field that the child field is tied to.
                    IPCDatafield parentControl;
                    // Read through the incoming datafields and construct the current process field
                    // datafields to match (in ProcessInToDataField format, with the datafield entry)
                    // for each incoming datafield.
                    for (int i = 0; i < stackDatafields.Children.Count; i++)
                    {
                        // Rows on this page represent fields of the current process, and each has
                        // a drop-down of child-process fields.
                        parentControl = (IPCDatafield)this.stackDatafields.Children[i];
                        if (parentControl.chkEdit.IsChecked.Value)
                        {
                            // Incoming entries are named Field and leave DestFieldValue empty.
                            XElement processField = new XElement("Field");

                            XElement destFieldValue = new XElement("DestFieldValue");

                            StringBuilder destFieldName = new StringBuilder();
                            destFieldName.Append("<Expression Simple=\"True\" ReturnType=\"String\" RichText=\"False\" MailTemplate=\"False\"> ");
                            destFieldName.Append("\t<ExpressionField Type=\"template\"> ");
                            destFieldName.Append("\t\t<Text><![CDATA[" + parentControl.Title.Text + "]]></Text> ");
                            destFieldName.Append("\t\t<TemplateName><![CDATA[" + parentControl.Title.Text + "]]></TemplateName> ");
                            destFieldName.Append("       <Template><![CDATA[" + parentControl.Title.Tag.ToString() + "~DataFieldContext~" + parentControl.Title.Text + "~" + parentControl.Title.Text + "~]]></Template> ");
                            destFieldName.Append("       <ImageName>DataField16.png</ImageName> ");
                            destFieldName.Append("       </ExpressionField> ");
                            destFieldName.Append("</Expression>");

                            XElement destFieldNameXml = new XElement("DestFieldName");

                            XElement direction = new XElement("Direction");
                            direction.Value = "In";
                            //tie the child to the parent type selected in the cbo box
                            string name = XElement.Parse(((DropDownCombo)parentControl.placeHolder.Children[0]).SelectedItemData.ToString()).Element("Name").Value;
                            string typeString = XElement.Parse(((DropDownCombo)parentControl.placeHolder.Children[0]).SelectedItemData.ToString()).Element("Type").Value;
                            XElement type = new XElement("Type");
                            type.Value = typeString;
                            XElement sourceField = new XElement("SourceFieldName");

                            StringBuilder sourceFieldName = new StringBuilder();
                            sourceFieldName.Append("<Expression Simple=\"True\" ReturnType=\"String\" RichText=\"False\" MailTemplate=\"False\"> ");
                            sourceFieldName.Append("\t<ExpressionField Type=\"template\"> ");
                            sourceFieldName.Append("\t\t<Text><![CDATA[" + name + "]]></Text> ");
                            sourceFieldName.Append("\t\t<TemplateName><![CDATA[" + name + "]]></TemplateName> ");
                            sourceFieldName.Append("       <Template><![CDATA[" + typeString + "~DataFieldContext~" + name + "~" + name + "~]]></Template> ");
                            sourceFieldName.Append("       <ImageName>DataField16.png</ImageName> ");
                            sourceFieldName.Append("       </ExpressionField> ");
                            sourceFieldName.Append("</Expression>");

                            // The expression built from this row's field goes into
                            // SourceFieldName, and the expression for the selected child field
                            // goes into DestFieldName; populateFields reads them back in the same
                            // way, finding the row by SourceFieldName's Text and selecting the
                            // child field named by DestFieldName's Text.
                            sourceField.Value = destFieldName.ToString();
                            destFieldNameXml.Value = sourceFieldName.ToString();

                            processField.Add(destFieldValue);
                            processField.Add(destFieldNameXml);
                            processField.Add(type);
                            processField.Add(direction);
                            processField.Add(sourceField);

                            processFieldXml.Add(processField);
                        }
                    }
                }


                // Reached only when no step above threw; the whole updated document replaces the
                // activity's XML.
                activity.WizardEventXml = eventXml.ToString();

            }
            catch (Exception ex)
            {
                // The error is swallowed after being shown, so callers cannot tell that the save
                // failed.
                if (!windowClosed)
                    Page.MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {

                if (eventXml != null)
                    eventXml = null;

                if (processItemXml != null)
                    processItemXml = null;

                if (synchronousXml != null)
                    synchronousXml = null;

                if (datafieldsXml != null)
                    datafieldsXml = null;

                if (designTimeProcessXml != null)
                    designTimeProcessXml = null;

                if (useIntegratedXml != null)
                    useIntegratedXml = null;

                if (useClearTextXml != null)
                    useClearTextXml = null;

                if (originatorXml != null)
                    originatorXml = null;

                if (processFieldXml != null)
                    processFieldXml = null;
            }
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Does nothing; this page does not keep a reference to the wizard container.
        /// </summary>
        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
        }

        /// <summary>
        /// Populates the data field area with the user's selected fields
        /// </summary>
        private void populateFields()
        {
            // Declared outside the try block so the finally block can reach them.
            XElement processInToDataField = null, field = null, type = null, name = null;
            try
            {
                // Rows are cleared first so that repeated calls do not duplicate them.
                this.stackDatafields.Children.Clear();
                loaded = true;
                // The number of data fields in the current process is passed to each row's
                // constructor.
                int fieldCount = MainApplication.MainApplicationControl.Process.DataFields.Count;
                // Add each data field to the nice list
                for (int i = 0; i < MainApplication.MainApplicationControl.Process.DataFields.Count; i++)
                {
                    IPCDatafield ctl = new IPCDatafield(false, MainApplication.MainApplicationControl.Process.DataFields[i].Type, fieldCount);
                    ctl.Title.Text = MainApplication.MainApplicationControl.Process.DataFields[i].Name;
                    // The row's Name is the data field name, which is what FindName uses below to
                    // locate the row when saved mappings are restored.
                    ctl.Name = MainApplication.MainApplicationControl.Process.DataFields[i].Name;

                    // The drop-down is filled before the row is added to the panel.
                    populateDropDown(ctl);
                    this.stackDatafields.Children.Add(ctl);

                }


                // Compare the currently selected process in the dropdown list with the
                // previously selected process; only restore the saved values when they match.
                if (_page1.savedChildProcess == _page1.cboProcess.SelectedItemText)
                {
                    // Store the XML of the process fields node;
                    // we'll need it when comparing with incoming values
                    processInToDataField = MainApplication.SelectSingleNode(_page1.docWizardEventXML.Root, "/Event/EventItemProperties/IPC/ProcessFields");

                    // Holds whatever FindName returns for the current entry and is reset on each
                    // iteration.
                    object fieldValue = null;

                    //Prepare reusable XElements for sourcefields GUID (name) and type of data (type)
                    field = new XElement("DataField");
                    // One DataField element with Name and Type children is reused for every
                    // restored row; only its two values are overwritten before each assignment.
                    type = new XElement("Type");
                    name = new XElement("Name");
                    field.Add(name);
                    field.Add(type);

                    // Read through the incoming datafields and construct the current process field
                    // datafields to match (in ProcessInToDataField format, with the datafield entry)
                    // for each incoming datafield.
                    foreach (XElement xePtoDF in processInToDataField.Elements())
                    {
                        fieldValue = null;
                        // Only In entries, which the incoming loop of ApplyToActivity writes, are
                        // restored here; Out entries belong to page 2.
                        if (xePtoDF.Element("Direction").Value == "In")
                        {
                            // SourceFieldName text is parsed as XML and its ExpressionField Text
                            // gives the parent field name; for example, Text "Amount" finds the
                            // row whose Name was set to "Amount".
                            fieldValue = this.stackDatafields.FindName(MainApplication.SelectSingleNode(XElement.Parse(MainApplication.SelectSingleNode(xePtoDF, "/SourceFieldName").Value), "/Expression/ExpressionField/Text").Value);
                            // FindName may return null or an element that is not a row; both are
                            // skipped.
                            if (fieldValue != null && fieldValue is IPCDatafield)
                            {

                                ((IPCDatafield)fieldValue).chkEdit.IsChecked = true;

                                // The child field name comes from the Text inside the
                                // DestFieldName expression, and its type from the entry's Type
                                // element.
                                name.Value = MainApplication.SelectSingleNode(XElement.Parse(MainApplication.SelectSingleNode(xePtoDF, "/DestFieldName").Value), "/Expression/ExpressionField/Text").Value;
                                type.Value = MainApplication.SelectSingleNode(xePtoDF, "/Type").Value;

                                ((DropDownCombo)((IPCDatafield)fieldValue).placeHolder.Children[0]).SelectedItemData = field;
                                ((DropDownCombo)((IPCDatafield)fieldValue).placeHolder.Children[0]).Select();
                            }
                        }
                    }
                }
                
                // Count() is the LINQ extension over the children; the label shows only when the
                // current process has no data fields.
                if (this.stackDatafields.Children.Count() == 0)
                    lblNoDataFields.Visibility = Visibility.Visible;
                else
                    lblNoDataFields.Visibility = Visibility.Collapsed;
                // Ends the loading state started by UserControl_Loaded or OnActivated; if anything
                // above throws, these lines are skipped, and the loader and overlay stay visible.
                loaded = true;
                loader.StopAnimation();
                disableRectangle.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // Errors are shown unless the window has already been closed, and are not
                // rethrown.
                if (!windowClosed)
                    Page.MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (processInToDataField != null)
                    processInToDataField = null;

                if (field != null)
                    field = null;

                if (type != null)
                    type = null;

                if (name != null)
                    name = null;
            }
        }

        /// <summary>
        /// Runs each time the page is shown and takes one of three paths: the child process has no
        /// fields, page 1's selection changed, or no rows exist yet.
        /// </summary>
        public void OnActivated()
        {
            // An empty process name is replaced with a resource text for the heading.
            string thisProcess = MainApplication.MainApplicationControl.Process.Name;
            if (string.IsNullOrEmpty(thisProcess))
            {
                thisProcess = Events.CallSubProcess.Resources.IPCThisProcess;
            }


            // "{0}" in the resource strings is substituted with Replace rather than string.Format.
            lblDataFieldHeader.Text = Events.CallSubProcess.Resources.IPCPage4DatafieldParent.Replace("{0}", thisProcess);
            lblValueHeader.Text = Events.CallSubProcess.Resources.IPCPage4DatafieldChild.Replace("{0}", _page1.cboProcess.SelectedItemText);

            // Check if the child process has any datafields. If not, clear the screen or display a message
            if (_page2._xmlFields.Root.Elements().Count() == 0)
            {
                // The child process has no fields: rows are removed, a message naming the child
                // process is shown, and the loading state ends without populating anything.
                stackDatafields.Children.Clear();

                lblNoDataFields.Text = Events.CallSubProcess.Resources.IPCNoDatafieldsInSubProcess.Replace("{0}", _page1.cboProcess.SelectedItemText);
                lblNoDataFields.Visibility = System.Windows.Visibility.Visible;
                loader.StopAnimation();
                loaded = true;
                disableRectangle.Visibility = Visibility.Collapsed;   
            }

            else if (_page1._selectionChanged)
            {
                // Page 1's selection changed: rows are rebuilt with the loader and overlay shown,
                // and populateFields hides them again when it succeeds.
                stackDatafields.Children.Clear();
                loader.StartAnimation();
                disableRectangle.Visibility = Visibility.Visible;

                // The text is set beforehand, and populateFields shows it only if no rows were
                // created.
                lblNoDataFields.Text = Events.CallSubProcess.Resources.IPCNoDatafieldsInSubProcess.Replace("{0}", thisProcess);
                populateFields();
            }
            else if (this.stackDatafields.Children.Count == 0)
            {
                // No change and no rows yet: this branch only shows the message and builds no
                // rows.
                lblNoDataFields.Text = Events.CallSubProcess.Resources.IPCNoDatafieldsInSubProcess.Replace("{0}", thisProcess);
                lblNoDataFields.Visibility = System.Windows.Visibility.Visible;
            }

            // Cleared so that a later activation with the same selection keeps the existing rows
            // and their mappings.
            _page1._selectionChanged = false;

            // Set in every branch, including the ones that built no rows.
            isComplete = true;
        }

        public void OnDeactivated()
        {
            
        }

        #endregion
         
        #region "Properties"

        public string PageTitle
        {
            get
            {
                return Events.CallSubProcess.Resources.IPCPage4Header;
            }
        }

        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }

        /// <summary>
        /// The page asks for a fixed size of 555 by 263.
        /// </summary>
        public double RequiredHeight
        {
            get
            {
                return 263;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return 555;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool RequiresIcon
        {
            get
            {
                return true;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        public bool BeforeNext()
        {
            // Moving forward is never blocked by this page.
            return true;
        }

        public bool BeforeBack()
        {
            // Going back marks the page incomplete until OnActivated runs again.
            isComplete = false;
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// Joins every row's GetInvalidInputs text; any non-empty result blocks finishing and is
        /// shown as one message, and a page with no rows always passes.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder errorMsg = new StringBuilder();

            for (int i = 0; i < this.stackDatafields.Children.Count; i++)
            {
                errorMsg.Append((stackDatafields.Children[i] as IPCDatafield).GetInvalidInputs());
            }

            if (errorMsg.Length > 0)
            {
                Page.MainPage.ShowMessage(errorMsg.ToString(), false);
                return false;
            }

            return true;
        }

        public Point Location
        {
            get
            {
                // Always reports the origin, and assigned values are ignored.
                return new Point();
            }
            set
            {
            }
        }

        public void OnClose()
        {
            // Stops later error messages, which are checked against this flag in the catch blocks.
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return false;
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return "Wizards";
            }
        }

        public string ContextBrowserHeading
        {
            get
            {
                return "";
            }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                // The getter always returns false; the setter only assigns to its own parameter,
                // so assignments have no effect.
                return false;
            }
            set
            {
                value = false;
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public int HelpId
        {
            get
            {
                return 10173;
            }
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            // Assumes positions 0 and 1 of the list hold page 1 and page 2; any other type makes
            // the cast throw.
            _page1 = (IPCPage1)eventWizardPages[0];
            _page2 = (IPCPage2)eventWizardPages[1];
        }

        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            // Resource texts are applied to the header, the clear-all button and the
            // default-mappings checkbox.
            this.activityName = activity.DisplayName;
            txtHeader.Text = Events.CallSubProcess.Resources.IPCPage4ContentHeader;
            btnClearAll.Content = Events.CallSubProcess.Resources.IPCPage4ClearAll;
            chkbxDefaultMappings.Content = Events.CallSubProcess.Resources.IPCPage3DefaultCheckbox;    
            //load the checkbox state from the XML
            XElement docElement = _page1.docWizardEventXML.Root;
            // If the attribute is absent, _isDefaultChecked keeps its initial true.
            if (docElement != null && docElement.Attribute(DEFAULT_MAPPING_ATTRIBUTE_NAME) != null)
            {
                // bool.TryParse sets its out argument to false on failure, so the value is
                // explicitly reset to true in that case.
                if (!bool.TryParse(docElement.Attribute(DEFAULT_MAPPING_ATTRIBUTE_NAME).Value, out _isDefaultChecked))
                {
                    _isDefaultChecked = true;
                }
            }

            // A saved unchecked state counts as already confirmed; for example, an attribute value
            // of "false" sets this flag to true, so unchecking again later shows no prompt.
            _isDefaultMappingsMessageShown = !_isDefaultChecked;
            // The Unchecked handler is attached only after the saved state is applied, so
            // restoring false does not trigger the confirmation.
            chkbxDefaultMappings.IsChecked = _isDefaultChecked;
            chkbxDefaultMappings.Unchecked += new RoutedEventHandler(chkbxDefaultMappings_Unchecked);
                // Fetch the runtime server
            k2Server = _page1.docInputXML.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "RuntimeServer").Parent.Element("Value").Value;
            
            
     }

/// <summary>
        /// This method populates the databind drop down list with the data fields of the selected sub process.
        /// </summary>
        /// <param name="control"></param>
        private void populateDropDown(IPCDatafield control)
        {
      
            // On this page the placeholder's first child is the DropDownCombo of child-process
            // fields.
            DropDownCombo temp = (DropDownCombo)control.placeHolder.Children[0];

            // The combo is filled only when it is empty, so later calls keep its items and current
            // selection.
            if (temp.ItemCount == 0)
            {
                // One item is added per element of page 2's field XML; each element must have Name
                // and Type children.
                foreach (XElement item in _page2._xmlFields.Root.Elements())
                {
                    // Create an XML element out of the info used to create the data field object.
                    XElement processInToDataField = new XElement("DataField");
                    // Item data is a DataField element with Name followed by Type, the shape that
                    // ApplyToActivity and populateFields read back.
                    XElement type = new XElement("Type");
                    XElement name = new XElement("Name");
                    // Add Name and Type under the ProcessInToDataField
                    processInToDataField.Add(name);
                    processInToDataField.Add(type);
                    // The .net types are case sensitive so we have to adjust the incoming type names.
                    string typeOfField = item.Element("Type").Value;
                    // Force data type to what .net expects (adding system. to the front)
                    if (typeOfField.ToLower().StartsWith("system.") == false)
                    {
                        // Types without the prefix are lower-cased and prefixed; for example,
                        // "Integer" becomes "system.integer" and then "system.int32", and "Date"
                        // becomes "system.datetime". A type that already starts with "system." in
                        // any case is left exactly as it is and skips the mappings below.
                        typeOfField = "system." + typeOfField.ToLower();
                    }
                    if (typeOfField == "system.date")
                    {
                        typeOfField = "system.datetime";
                    }
                    else if (typeOfField == "system.integer")
                    {
                        typeOfField = "system.int32";
                    }
                    else if (typeOfField == "system.long")
                    {
                        typeOfField = "system.int64";
                    }
                    name.Value = item.Element("Name").Value;
                    type.Value = typeOfField;

                    // The item label is the child field's name and its data is the Name/Type
                    // element.
                    temp.AddItem(item.Element("Name").Value, processInToDataField, new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon("DataField16.png", ServerWizardIconSizes.Size16x16), true);
                }

                // Selecting the first item means each row shows a child field by default.
                if (temp.ItemCount > 0)
                    temp.SelectFirst();
            }
        }

        /// <summary>
        /// Builds a BasicHttpBinding with the largest buffer and message sizes and long timeouts
        /// (close 59, open 53, receive 30 and send 21 minutes); the security mode is applied in the
        /// constructor and again on Security.Mode.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding basicHttpBinding = null;
            try
            {
                basicHttpBinding = new BasicHttpBinding(securityMode);
                basicHttpBinding.MaxBufferSize = int.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = 2147483647;
                basicHttpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                basicHttpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                basicHttpBinding.SendTimeout = new TimeSpan(0, 21, 0);

                basicHttpBinding.Security.Mode = securityMode;
                // The return value is taken before the finally block runs, so clearing the local
                // variable there does not affect what the caller receives.
                return basicHttpBinding;
            }
            finally
            {
                if (basicHttpBinding != null)
                {
                    basicHttpBinding = null;
                }
            }
        }

        #endregion

        #region IEventWizardControl Members

        public bool WaitForAsynchronousIsComplete()
        {
            // Reports that no asynchronous completion check is used; BeginAsynchronousIsComplete
            // is empty and never calls its callback.
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Signals the host synchronously that this page is initialized.
            onInitializationCompleted(this);
        }

        #endregion

        public bool IsDisposed { get { return this._isDisposed; } }
        public void Dispose()
        {

            // Disposing this page also disposes the sibling pages received through SetPages.
            if (_page1 != null)
            {
                _page1.Dispose();
                _page1 = null;
            }
            if (_page2 != null)
            {
                _page2.Dispose();
                _page2 = null;
            }

            // Rows exist only after populateFields has run; each row is disposed before the panel
            // is cleared.
            if (this.stackDatafields.Children.Count > 0) // if the page has been loaded
            {
                for (int i = 0; i < this.stackDatafields.Children.Count; i++)
                {
                    ((IPCDatafield)this.stackDatafields.Children[i]).Dispose();
                }
                this.stackDatafields.Children.Clear();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The no-fields label starts hidden; until the first population, the overlay and
            // loader cover the page.
            lblNoDataFields.Visibility = System.Windows.Visibility.Collapsed;
            if (!loaded)
            {
                disableRectangle.Visibility = Visibility.Visible;
                loader.StartAnimation();
            }
           
        }

        public void ClearSelected()
        {
            // Only ticked rows are reset: their combo returns to its first item and their checkbox
            // is cleared.
            for (int i = 0; i < this.stackDatafields.Children.Count; i++)
            {
                if (((IPCDatafield)this.stackDatafields.Children[i]).chkEdit.IsChecked == true)
                {
                    ((DropDownCombo)((IPCDatafield)this.stackDatafields.Children[i]).placeHolder.Children[0]).SelectFirst();
                    ((IPCDatafield)this.stackDatafields.Children[i]).chkEdit.IsChecked = false;
                }
            }
        }

        public void ClearAll()
        {
            // Every row is unticked, and combos that have items go back to their first item.
            for (int i = 0; i < this.stackDatafields.Children.Count; i++)
            {
                if (((DropDownCombo)((IPCDatafield)this.stackDatafields.Children[i]).placeHolder.Children[0]).ItemCount > 0)
                {
                    ((DropDownCombo)((IPCDatafield)this.stackDatafields.Children[i]).placeHolder.Children[0]).SelectFirst();
                }
                ((IPCDatafield)this.stackDatafields.Children[i]).chkEdit.IsChecked = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // Resets every row through ClearAll.
            ClearAll();
        }

        private void chkbxDefaultMappings_Unchecked(object sender, RoutedEventArgs e)
        {
            // Prompts only once: the handler detaches itself while the question is open, and
            // either answer attaches it again.
            if (!_isDefaultMappingsMessageShown)
            {
                // Show a confirmation message
                string message = Events.CallSubProcess.Resources.IPCPage3DefaultCheckBoxConfirmMsg;
                // Passing true asks for a confirmation box, whose Yes and No events decide whether
                // the uncheck stands.
                var messageBoxCtrl = Page.MainPage.ShowMessage(message, true);
                chkbxDefaultMappings.Unchecked -= new RoutedEventHandler(chkbxDefaultMappings_Unchecked);
                messageBoxCtrl.YesClicked += new EventHandler(msgBoxDefaultMappings_YesClicked);
                messageBoxCtrl.NoClicked += new EventHandler(msgBoxDefaultMappings_NoClicked);
            }
        }
        
        private void msgBoxDefaultMappings_NoClicked(object sender, EventArgs e)
        {
            // No: the box is checked again before the handler is re-attached, so the re-check runs
            // without it; the flag stops further prompts.
            _isDefaultMappingsMessageShown = true;
            chkbxDefaultMappings.IsChecked = true;
            chkbxDefaultMappings.Unchecked += new RoutedEventHandler(chkbxDefaultMappings_Unchecked);
        }

        private void msgBoxDefaultMappings_YesClicked(object sender, EventArgs e)
        {
            // Yes: the box stays unchecked, and later unchecks are not confirmed again.
            _isDefaultMappingsMessageShown = true;
            chkbxDefaultMappings.Unchecked += new RoutedEventHandler(chkbxDefaultMappings_Unchecked);
        }
    }
}
