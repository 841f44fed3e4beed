/*
 * Turns field parts held by a mail wizard's K2TextBox into function field parts or reformatted
 * workflow-context parts, so they can act as attachments or comments. It also builds file-location
 * functions from an open-file dialog. The Can* predicates classify a part, and WrapFieldPart
 * dispatches on the part's kind, handing process attachments to WrapWorkflowAttachmentsInFunction.
 * Every wrapper first finds the part with == among the box's parts, takes it out by assigning a
 * new K2Field (or HTML) built from a copied list, builds the replacement, and assigns a new field
 * again. Function parts get their wizard definition from GetFunctionWizardDefinition, and when it
 * returns null no function is added. MailItemWrapper exposes a MailAttachmentItem's fields and
 * display text for binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SourceCode.Hosting.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Controls;
using SourceCode.Workflow.Design.Controls.ObjectBrowser;
using SourceCode.Workflow.SmartObjects.Design.Controls.SmartObjectBrowser;
using Microsoft.Win32;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows.Controls.Primitives;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Functions.Design;
using System.Reflection;
using SourceCode.Workflow.Plugins.WorkflowContextBrowser;
using System.Xml;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Configuration;
using SourceCode.Framework;


namespace SourceCode.Workflow.Wizards.Mail
{
    /// <summary>
    /// Holds only constants, static helpers and the nested MailItemWrapper, and keeps no state
    /// between calls, so the helpers can be called in any order.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// These method names are joined after a '|' to Functions_BinName to form each
        /// FunctionFieldPart.MethodPath, e.g. Functions_BinName + "|" + "GetFileFromContent".
        /// </summary>
        public const string Function_Name_GetFileFromContent = "GetFileFromContent";
        public const string Function_Name_GetProcessAttachments = "GetProcessAttachments";
        public const string Function_Name_GetFileFromLocation = "GetFileFromLocation";
        public const string Function_Name_GetInfoPathAttachment = "GetInfoPathAttachments";
        public const string Function_Name_GetFileFromSharePointItemReference = "GetFileFromSharePointItemReference";
        /// <summary>
        /// Assembly-qualified type name of the files function class; it forms the part of every
        /// MethodPath built here that comes before the '|'.
        /// </summary>
        public const string Functions_BinName = "SourceCode.Workflow.Functions.Files, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
        /// <summary>
        /// Full type name that GetFunctionWizardDefinition looks up in the loaded assemblies and
        /// instantiates as the wizard definition.
        /// </summary>
        public const string Functions_WizardDefinitionNameSpace = "SourceCode.Workflow.Functions.Wizard.FunctionFieldPartDefinition";
        /// <summary>
        /// This and the next two constants form the WizardElement assigned to each created
        /// function's WizardDefinition.RegisteredItem, in the order display name, wizard type,
        /// wizard assembly.
        /// </summary>
        public const string Functions_WizardName = "Function FieldPart Wizard";
        public const string Functions_FieldPartWizard = "SourceCode.Workflow.Functions.Wizard.FunctionFieldPartWizard";
        public const string Functions_WizardBin = "SourceCode.Workflow.Functions.Wizard, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";

        /// <summary>
        /// Returns true for a data field of type Path or Binary and for any XML field part. Other
        /// data types, other part kinds and null all give false, because each as-cast of null
        /// yields null.
        /// </summary>
        public static bool CanWrapDataFieldAsAttachment(K2FieldPart fieldPart)
        {
            if ((fieldPart as DataFieldPart) != null) 
            {
                DataFieldPart dfp = fieldPart as DataFieldPart;
                if( (dfp.Type == DataTypes.Path ) || (dfp.Type == DataTypes.Binary))
                    return true;
            }
            else if ((fieldPart as XmlFieldPart) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the part is a workflow-context part whose property is
        /// ProcessAttachments; any other part, or null, gives false.
        /// </summary>
        public static bool CanWrapWorkflowContextFieldPartAsAttachment(K2FieldPart fieldPart)
        {
            if ((fieldPart as WorkflowContextFieldPart) != null)
            {
                return ((WorkflowContextFieldPart)fieldPart).WorkflowContextProperty == WorkflowContextProperty.ProcessAttachments;
            }
            return false;
        }

        /// <summary>
        /// Counterpart of the attachment test, matching ProcessComments instead; any other part, or
        /// null, gives false.
        /// </summary>
        public static bool CanWrapWorkflowContextFieldPartAsComment(K2FieldPart fieldPart)
        {
            if ((fieldPart as WorkflowContextFieldPart) != null)
            {
                return ((WorkflowContextFieldPart)fieldPart).WorkflowContextProperty == WorkflowContextProperty.ProcessComments;
            }
            return false;
        }

        /// <summary>
        /// Scans only the assemblies already loaded in the current AppDomain and creates the
        /// definition with Assembly.CreateInstance. No assembly is loaded here, so the result is
        /// null when none defines the type. Every caller checks for null before changing anything
        /// that depends on it.
        /// </summary>
        static object GetFunctionWizardDefinition()
        {
            object oWizDef = null;
            Type functionWizDefType = null;
            Assembly wizardAssembly = null;

            // The first assembly that defines the type wins; Assembly.GetType(string) returns null
            // rather than throwing for assemblies that lack it.
            foreach (Assembly curA in AppDomain.CurrentDomain.GetAssemblies())
            {
                functionWizDefType = curA.GetType(Functions_WizardDefinitionNameSpace);
                if (functionWizDefType != null)
                {
                    wizardAssembly = curA;
                    break;
                }
            }

            if (wizardAssembly != null)
            {
                oWizDef = wizardAssembly.CreateInstance(Functions_WizardDefinitionNameSpace);
            }
            return oWizDef;
        }

        /// <summary>
        /// Replaces fieldPart inside k2TextBox with a file-producing function. Binary or Path data
        /// fields become GetFileFromContent, and process-attachment context parts go to
        /// WrapWorkflowAttachmentsInFunction. XML fields become GetFileFromSharePointItemReference,
        /// GetFileFromContent or GetInfoPathAttachments, depending on the XPath and the field's
        /// metadata. process and activity are read only in the XML branch, to find the XmlField by
        /// scope. Parts of other kinds, and data fields of other types, fall through every branch
        /// untouched.
        /// </summary>
        public static void WrapFieldPart(Process process, Activity activity, K2FieldPart fieldPart, ref K2TextBox k2TextBox)
        {
            //Data Field of Attachments or Files Pathname type
            if ((fieldPart as DataFieldPart) != null && CanWrapDataFieldAsAttachment(fieldPart))
            {
                // Stays null unless one of the box's parts compares equal to fieldPart with ==; in
                // that case the box is not changed.
                DataFieldPart dataFieldPart = null;

                //Locate the fieldPart in the current K2TextBox parts
                foreach (K2FieldPart curFp in k2TextBox.FieldParts)
                {
                    if (curFp == fieldPart)
                    {
                        dataFieldPart = (DataFieldPart)curFp;
                        break;
                    }
                }

                if (dataFieldPart != null)
                {
                    object objWizDef = GetFunctionWizardDefinition();

                    // The definition is looked up before the part is removed, so when it is
                    // missing the box keeps its original parts.
                    if (objWizDef != null)
                    {
                        //remove the fieldPart, convert, then add as function
                        var parts = new List<K2FieldPart>(k2TextBox.FieldParts);
                        parts.Remove(dataFieldPart);
                        // Removing from the copied list alone does not change the box; assigning a
                        // new K2Field built from it is what takes the part out.
                        k2TextBox.K2Field = new K2Field(parts.ToArray());

                        //convert the field part
                        FunctionFieldPart function = new FunctionFieldPart();
                        // The file-name input starts as an empty K2Field; only the content input
                        // is bound to the removed data field.
                        function.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromContentFilename, Description = Resources.Resource.GetFileFromContentFilenameDescription, Type = typeof(string), Value = new K2Field() });

                        // Binary fields pass their content typed as byte[], Path fields as string;
                        // both use the same content input name and description.
                        if (dataFieldPart.Type == DataTypes.Binary)
                            function.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromContentContent, Description = Resources.Resource.GetFileFromContentContentDescription, Type = typeof(byte[]), Value = new K2Field(dataFieldPart) });
                        else
                            function.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromContentContent, Description = Resources.Resource.GetFileFromContentContentDescription, Type = typeof(string), Value = new K2Field(dataFieldPart) });

                        // MethodPath has the form '<assembly-qualified type>|<method>', here
                        // naming GetFileFromContent in the Files type.
                        function.MethodPath = Functions_BinName + "|" + Function_Name_GetFileFromContent;
                        function.ReturnType = typeof(string);
                        // The reflected object is cast to WizardDefinition, and RegisteredItem is
                        // then set on that instance, which each GetFunctionWizardDefinition call
                        // creates fresh.
                        function.WizardDefinition = (WizardDefinition)objWizDef;
                        function.WizardDefinition.RegisteredItem = new WizardElement(Functions_WizardName, Functions_FieldPartWizard, Functions_WizardBin);
                        function.Name = Resources.Resource.GetFileFromContent;
                        function.MethodDescription = Resources.Resource.GetFileFromContentContentDescription;
                        function.ValueType = typeof(string);

                        //Add the function to the short box
                        var parts2 = new List<K2FieldPart>(k2TextBox.FieldParts);
                        // K2Field is reassigned from the box's current parts, then the function is
                        // inserted at the caret position. The document-list and InfoPath branches
                        // below append to the end instead.
                        k2TextBox.K2Field = new K2Field(parts2.ToArray());
                        k2TextBox.InsertFieldPart(function, k2TextBox.CaretPosition, true);
                    }
                }
            }
            //Workflow context field part of type Attachments
            else if ((fieldPart as WorkflowContextFieldPart) != null && CanWrapWorkflowContextFieldPartAsAttachment(fieldPart))
            {
                // Attachments have their own wrapper, which also clones the context part into its
                // function form before wrapping it.
                WrapWorkflowAttachmentsInFunction(fieldPart, ref k2TextBox);
            }
            //Check if the field part is an XML field part
            else if ((fieldPart as XmlFieldPart) != null)
            {
                // This variable is already non-null from the cast, so the loop only swaps in the
                // matching box instance. When nothing matches, the steps below still run with the
                // passed part, and the Remove call finds nothing to take out.
                XmlFieldPart xmlFieldPart = fieldPart as XmlFieldPart;

                //Locate the fieldPart in the current K2TextBox parts
                foreach (K2FieldPart curFp in k2TextBox.FieldParts)
                {
                    if (curFp == fieldPart)
                    {
                        xmlFieldPart = (XmlFieldPart)curFp;
                        break;
                    }
                }

                if (xmlFieldPart != null)
                {
                    object objWizDef = GetFunctionWizardDefinition();

                    if (objWizDef != null)
                    {
                        //remove the fieldPart, convert, then add as function
                        var parts = new List<K2FieldPart>(k2TextBox.FieldParts);

                        parts.Remove(xmlFieldPart);
                        k2TextBox.K2Field = new K2Field(parts.ToArray());

                        //Determine what XML Field it is
                        XmlField xmlField = null;
                        // Scope "Process" reads the process's XmlFields; any other scope reads the
                        // activity's. With a null activity, xmlField stays null and no function is
                        // added, although the part has already been taken out of the box above.
                        if (xmlFieldPart.Scope == "Process")
                        {
                            xmlField = process.XmlFields[xmlFieldPart.XmlFieldName];
                        }
                        else if (activity != null)
                        {
                            xmlField = activity.XmlFields[xmlFieldPart.XmlFieldName];
                        }

                        if (xmlField != null)
                        {
                            //Treat Xml fields of type document list and infopath as full documents in the function
                            bool bIsDocumentList = false;
                            // With no XPath (empty, or equal to the single-character literal
                            // compared here), the whole field is passed on; a field with any other
                            // XPath takes the else branch further down.
                            if (string.IsNullOrEmpty(xmlFieldPart.XPath) || xmlFieldPart.XPath == "\x2f")
                            {
                                // The metadata is parsed only to classify the field: a root
                                // element named Items with a Type attribute of Documents marks a
                                // document list, e.g. <Items Type="Documents">...</Items>.
                                if (!string.IsNullOrEmpty(xmlField.MetaData))
                                {
                                    // Metadata that is not well-formed XML is swallowed by the
                                    // empty catch, leaving bIsDocumentList false, so the field is
                                    // treated as an ordinary XML document.
                                    try
                                    {
                                        XmlDocument xml = new XmlDocument();
                                        xml.LoadXml(xmlField.MetaData);
                                        if (xml.DocumentElement.Name == "Items" && xml.DocumentElement.Attributes["Type"] != null && xml.DocumentElement.Attributes["Type"].Value == "Documents")
                                            bIsDocumentList = true;
                                    }
                                    catch { }
                                }

                                // Document lists become GetFileFromSharePointItemReference, with
                                // the XML field part as its single item-reference input.
                                if (bIsDocumentList)
                                {
                                    FunctionFieldPart f = new FunctionFieldPart();
                                    f.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromSharePointItemReferenceItemReference, Description = Resources.Resource.GetFileFromSharePointItemReferenceItemReferenceDescription, Type = typeof(string), Value = new K2Field(xmlFieldPart) });

                                    f.MethodPath = Functions_BinName + "|" + Function_Name_GetFileFromSharePointItemReference;
                                    f.ReturnType = typeof(string);

                                    f.WizardDefinition = (WizardDefinition)objWizDef;
                                    f.WizardDefinition.RegisteredItem = new WizardElement(Functions_WizardName, Functions_FieldPartWizard, Functions_WizardBin);
                                    f.Name = Resources.Resource.GetFileFromSharePointItemReference;
                                    f.MethodDescription = Resources.Resource.GetFileFromSharePointItemReferenceDescription;
                                    f.ValueType = typeof(string);

                                    //Add the new fieldpart to the control
                                    var p = new List<K2FieldPart>(k2TextBox.FieldParts);
                                    // Appended to the end of the parts, not inserted at the caret.
                                    p.Add(f);
                                    k2TextBox.K2Field = new K2Field(p.ToArray());
                                }
                                else
                                {
                                    FunctionFieldPart f = new FunctionFieldPart();
                                    // The filename input defaults to the field name plus ".xml",
                                    // e.g. a field named Order gives "Order.xml"; the content
                                    // input is the XML field, typed as string.
                                    f.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromContentFilename, Description = Resources.Resource.GetFileFromContentFilenameDescription, Type = typeof(string), Value = new K2Field(new ValueTypePart(xmlFieldPart.XmlFieldName + ".xml")) });
                                    f.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromContentContent, Description = Resources.Resource.GetFileFromContentContentDescription, Type = typeof(string), Value = new K2Field(xmlFieldPart) });

                                    f.MethodPath = Functions_BinName + "|" + Function_Name_GetFileFromContent;
                                    f.ReturnType = typeof(string);

                                    f.WizardDefinition = (WizardDefinition)objWizDef;
                                    f.WizardDefinition.RegisteredItem = new WizardElement(Functions_WizardName, Functions_FieldPartWizard, Functions_WizardBin);
                                    f.Name = Resources.Resource.GetFileFromContent;
                                    f.MethodDescription = Resources.Resource.GetFileFromContentDescription;
                                    f.ValueType = typeof(string);

                                    //Add the new fieldpart to the control
                                    var p = new List<K2FieldPart>(k2TextBox.FieldParts);
                                    p.Add(f);
                                    k2TextBox.K2Field = new K2Field(p.ToArray());
                                }
                            }
                            else
                            {
                                //Treat InfoPath xml diferent than normal XML documents
                                try
                                {
                                    // The metadata's root namespace decides the case: a namespace
                                    // URI containing the infopath schema path selects
                                    // GetInfoPathAttachments. Parse failures, including null
                                    // metadata, are caught and leave the flag false. Any exception
                                    // thrown later while building or adding the function is
                                    // discarded by the outer catch.
                                    bool bIsInfoPathDocument = false;
                                    try
                                    {
                                        XmlDocument xml = new XmlDocument();
                                        xml.LoadXml(xmlField.MetaData);
                                        if (xml.DocumentElement.NamespaceURI.Contains("//schemas.microsoft.com/office/infopath"))
                                            bIsInfoPathDocument = true;
                                    }
                                    catch{}

                                    if (bIsInfoPathDocument)
                                    {
                                        //InfoPath XML Field
                                        FunctionFieldPart function = new FunctionFieldPart();
                                        // The XPath-selected XML part is the only input, passed as
                                        // the document XPath value.
                                        function.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetInfoPathAttachmentsDocumentXPath, Description = Resources.Resource.GetInfoPathAttachmentsDocumentXPathDescription, Type = typeof(string), Value = new K2Field(xmlFieldPart) });

                                        function.MethodPath = Functions_BinName + "|" + Function_Name_GetInfoPathAttachment;
                                        function.ReturnType = typeof(string);

                                        function.WizardDefinition = (WizardDefinition)objWizDef;
                                        function.WizardDefinition.RegisteredItem = new WizardElement(Functions_WizardName, Functions_FieldPartWizard, Functions_WizardBin);
                                        function.Name = Resources.Resource.GetInfoPathAttachmentsDescription;
                                        function.MethodDescription = Resources.Resource.GetInfoPathAttachments;
                                        function.ValueType = typeof(string);

                                        //Add the new fieldpart to the control
                                        var p = new List<K2FieldPart>(k2TextBox.FieldParts);
                                        p.Add(function);
                                        // Appended to the end, like the document-list case.
                                        k2TextBox.K2Field = new K2Field(p.ToArray());
                                    }
                                    else
                                    {
                                        //Default XML Fields
                                        FunctionFieldPart f = new FunctionFieldPart();
                                        // The filename is left empty, and the content is typed as
                                        // object rather than string, unlike the whole-document
                                        // case above.
                                        f.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromContentFilename, Description = Resources.Resource.GetFileFromContentFilenameDescription, Type = typeof(string), Value = new K2Field() });
                                        f.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromContentContent, Description = Resources.Resource.GetFileFromContentContentDescription, Type = typeof(object), Value = new K2Field(xmlFieldPart) });
                                        f.MethodPath = Functions_BinName + "|" + Function_Name_GetFileFromContent;
                                        f.ReturnType = typeof(string);

                                        f.WizardDefinition = (WizardDefinition)objWizDef;
                                        f.WizardDefinition.RegisteredItem = new WizardElement(Functions_WizardName, Functions_FieldPartWizard, Functions_WizardBin);
                                        f.Name = Resources.Resource.GetFileFromContent;
                                        f.MethodDescription = Resources.Resource.GetFileFromContentDescription;
                                        f.ValueType = typeof(string);

                                        //Add the new fieldpart to the control
                                        var p = new List<K2FieldPart>(k2TextBox.FieldParts);
                                        k2TextBox.K2Field = new K2Field(p.ToArray());
                                        // Inserted at the caret position, like the data-field
                                        // branch.
                                        k2TextBox.InsertFieldPart(f, k2TextBox.CaretPosition, true);
                                    }   //End if (bIsInfoPathDocument)
                                }
                                catch { }
                            }   //End If string.IsNullOrEmpty(xmlFieldPart.XPath)
                        }   //End if xmlField ! = null
                    }   //End objWizDef != null
                }   //End xmlFieldPart != null
            }   //End fieldpart is XmlFieldPart
        }   //End WrapFieldPart

        /// <summary>
        /// Wraps the workflow context field part as readonly wfcontent function in a function, adds it in place of the field part
        /// </summary>
        /// <param name="fieldPart">The field part.</param>
        /// <param name="k2TextBox">The k2 text box.</param>
        internal static void WrapWorkflowAttachmentsInFunction(K2FieldPart fieldPart, ref K2TextBox k2TextBox)
        {
            // The part is found with == among the box's FieldParts. The cast throws
            // InvalidCastException if the matching part is not a WorkflowContextFieldPart;
            // WrapFieldPart checks the type before calling here.
            WorkflowContextFieldPart contextFieldPart = null;

            //Locate the fieldPart in the current K2TextBox parts
            foreach (K2FieldPart curFp in k2TextBox.FieldParts)
            {
                if (curFp == fieldPart)
                {
                    contextFieldPart = (WorkflowContextFieldPart)curFp;
                    break;
                }
            }

            if (contextFieldPart != null)
            {
                // The definition is fetched before the part is removed, so a null result leaves
                // the box unchanged.
                object objWizDef = GetFunctionWizardDefinition();

                if (objWizDef != null)
                {
                    //remove the fieldPart, convert, then add as function
                    var parts = new List<K2FieldPart>(k2TextBox.FieldParts);
                    parts.Remove(contextFieldPart);
                    k2TextBox.K2Field = new K2Field(parts.ToArray());

                    // The clone, not the found part, is rewritten. WfProps switches to
                    // ProcessAttachmentsFunction, the value type is recomputed for it, and the
                    // display text stays ProcessAttachments.
                    WorkflowContextFieldPart contextFieldPart2 = contextFieldPart.Clone<WorkflowContextFieldPart>();
                    contextFieldPart2.WfProps = WorkflowContextProperties.ProcessAttachmentsFunction.ToString();
                    // Enum.Parse of the name just stored round-trips to
                    // ProcessAttachmentsFunction, so the value type always matches the new
                    // WfProps.
                    contextFieldPart2.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), contextFieldPart2.WfProps));
                    contextFieldPart2.DisplayText = WorkflowContextProperties.ProcessAttachments.ToString();

                    //convert the field part
                    FunctionFieldPart function = new FunctionFieldPart();
                    // The rewritten clone is the single input of GetProcessAttachments, typed as
                    // object.
                    function.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromWorkflowAttachments, Description = Resources.Resource.GetFileFromWorkflowAttachmentsDescription, Type = typeof(object), Value = new K2Field(contextFieldPart2) });

                    function.MethodPath = Functions_BinName + "|" + Function_Name_GetProcessAttachments;
                    function.ReturnType = typeof(string);
                    function.WizardDefinition = (WizardDefinition)objWizDef;
                    function.WizardDefinition.RegisteredItem = new WizardElement(Functions_WizardName, Functions_FieldPartWizard, Functions_WizardBin);
                    function.Name = Resources.Resource.GetFileFromWorkflowAttachments;
                    function.MethodDescription = Resources.Resource.GetFileFromWorkflowAttachmentsDescription;
                    function.ValueType = typeof(string);
                    // CustomName is set to the ProcessAttachments name, the same text used as the
                    // clone's DisplayText.
                    function.CustomName = WorkflowContextProperties.ProcessAttachments.ToString();

                    //Add the function to the short box
                    var parts2 = new List<K2FieldPart>(k2TextBox.FieldParts);
                    // The function is appended to the end, not put back at the removed part's
                    // position.
                    parts2.Add(function);
                    k2TextBox.K2Field = new K2Field(parts2.ToArray());
                }
            }
        }

        /// <summary>
        /// Performs the same clone-and-rewrite as WrapWorkflowAttachmentsInFunction, but with no
        /// function around it. The rewritten clone replaces the found part directly, so no wizard
        /// definition is needed and the box is changed whenever a match is found.
        /// </summary>
        public static void WrapWorkflowAttachments(K2FieldPart fieldPart, ref K2TextBox k2TextBox)
        {
            WorkflowContextFieldPart contextFieldPart = null;

            //Locate the fieldPart in the current K2TextBox parts
            foreach (K2FieldPart curFp in k2TextBox.FieldParts)
            {
                if (curFp == fieldPart)
                {
                    contextFieldPart = (WorkflowContextFieldPart)curFp;
                    break;
                }
            }

            if (contextFieldPart != null)
            {
                //remove the fieldPart, convert, then add it back
                var parts = new List<K2FieldPart>(k2TextBox.FieldParts);
                parts.Remove(contextFieldPart);
                k2TextBox.K2Field = new K2Field(parts.ToArray());

                WorkflowContextFieldPart contextFieldPart2 = contextFieldPart.Clone<WorkflowContextFieldPart>();
                contextFieldPart2.WfProps = WorkflowContextProperties.ProcessAttachmentsFunction.ToString();
                contextFieldPart2.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), contextFieldPart2.WfProps));
                contextFieldPart2.DisplayText = WorkflowContextProperties.ProcessAttachments.ToString();

                var p = new List<K2FieldPart>(k2TextBox.FieldParts);
                // Appended at the end, so the part's position in the box changes when it was not
                // already last.
                p.Add(contextFieldPart2);
                k2TextBox.K2Field = new K2Field(p.ToArray());
            }
        }

        /// <summary>
        /// Replaces a comments context part in the box's HTML field with a DecoratorPart that wraps
        /// a clone set to ProcessCommentsFormatted, keeping the part's original position. It reads
        /// and writes HTML rather than K2Field.
        /// </summary>
        public static void WrapWorkflowComments(K2FieldPart fieldPart, ref K2TextBox k2TextBox)
        {
            WorkflowContextFieldPart contextFieldPart = null;

            //Locate the fieldPart (in the current K2Field not the current K2FieldPart!)
            foreach (K2FieldPart curFp in k2TextBox.HTML.Parts)
            {
                if (curFp == fieldPart)
                {
                    contextFieldPart = (WorkflowContextFieldPart)curFp;
                    break;
                }
            }

            //Wrap because we found the part
            if (contextFieldPart != null)
            {
                //Get index of fieldPart in HTML collection
                int index = k2TextBox.HTML.Parts.IndexOf(contextFieldPart);

                //remove the fieldPart, convert, then add as decorator part 
                var parts = new List<K2FieldPart>();
                // The index was taken from the unchanged collection. After Remove, Insert at that
                // same index puts the decorator exactly where the part was, e.g. [A, C, B] with C
                // at 1 becomes [A, B] and then [A, D, B].
                parts.AddRange(k2TextBox.HTML.Parts.ToArray());
                parts.Remove(contextFieldPart);

                WorkflowContextFieldPart contextFieldPart2 = contextFieldPart.Clone<WorkflowContextFieldPart>();
                // As in the attachment wrappers, the value type is derived by parsing the new
                // WfProps name back into the enum, and the display text keeps the ProcessComments
                // name.
                contextFieldPart2.WfProps = WorkflowContextProperties.ProcessCommentsFormatted.ToString();
                contextFieldPart2.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), contextFieldPart2.WfProps));
                contextFieldPart2.DisplayText = WorkflowContextProperties.ProcessComments.ToString();

                DecoratorPart decoratorPart = new DecoratorPart(contextFieldPart2);
                // Rendered as a simple list: formatted as HTML when the box has formatting
                // enabled, otherwise as plain text.
                decoratorPart.DecoratorPartOption = DecoratorPartOptions.SimpleList;
                decoratorPart.DecoratorPartFormatOption = k2TextBox.EnableFormatting ? DecoratorPartFormatOptions.Html : DecoratorPartFormatOptions.PlainText;

                parts.Insert(index, decoratorPart);
                // Assigning a new K2Field to HTML is what applies the change to the box.
                k2TextBox.HTML = new K2Field(parts.ToArray());
            }
        }

        /// <summary>
        /// Opens a file dialog and adds one GetFileFromLocation function per chosen file, with the
        /// file name and full path as constant inputs. With allowMultiples false, the box is
        /// cleared first; otherwise the functions are appended after the existing parts.
        /// </summary>
        public static void BrowseForAttachment(ref K2TextBox k2TextBox, bool allowMultiples)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Attachment";
            dlg.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
            dlg.FilterIndex = 2;
            dlg.Multiselect = allowMultiples;
            dlg.RestoreDirectory = true;

            bool? dlgResult = dlg.ShowDialog();
            // Only a true result proceeds; cancelling returns false and leaves the box unchanged.
            if (dlgResult.Value == true)
            {
                //if pick a file add all selected to the control
                if (!allowMultiples)
                    k2TextBox.Clear();

                // The definition is looked up after the clear, so in single mode a missing
                // definition still leaves the box emptied.
                object objWizDef = GetFunctionWizardDefinition();

                if (objWizDef != null)
                {
                    foreach (string file in dlg.FileNames)
                    {
                        // With Multiselect off, FileNames holds one entry, so this clear runs
                        // once, just before that file's function is built.
                        if (!allowMultiples)
                            k2TextBox.K2Field.Parts.Clear();

                        FunctionFieldPart function = new FunctionFieldPart();
                        // The name input is the text after the last backslash, e.g. C:\Docs\a.pdf
                        // gives a.pdf; with no backslash, LastIndexOf returns -1 and the whole
                        // string is kept.
                        function.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromLocationFileName, Description = Resources.Resource.GetFileFromLocationFileNameDescription, Type = typeof(string), Value = new K2Field(new ValueTypePart(file.Substring(file.LastIndexOf('\\') + 1))) });
                        // The location input holds the full path, file name included.
                        function.Inputs.Add(new FunctionInput() { Name = Resources.Resource.GetFileFromLocationLocation, Description = Resources.Resource.GetFileFromLocationLocationDescription, Type = typeof(string), Value = new K2Field(new ValueTypePart(file)) });
                        function.MethodPath = Functions_BinName + "|" + Function_Name_GetFileFromLocation;
                        function.ReturnType = typeof(string);

                        function.WizardDefinition = (WizardDefinition)objWizDef;
                        function.WizardDefinition.RegisteredItem = new WizardElement(Functions_WizardName, Functions_FieldPartWizard, Functions_WizardBin);
                        function.Name = Resources.Resource.GetFileFromLocation;
                        function.MethodDescription = Resources.Resource.GetFileFromLocationDescription;
                        function.ValueType = typeof(string);

                        //Add the new fieldpart to the control
                        var p = new List<K2FieldPart>(k2TextBox.FieldParts);
                        p.Add(function);
                        // Appended to the end, so with several files the functions keep the order
                        // of FileNames.
                        k2TextBox.K2Field = new K2Field(p.ToArray());
                    }
                }
            }

            dlg = null;
        }

        /// <summary>
        /// Binding adapter over a MailAttachmentItem. The *Display properties read and write the
        /// item's K2Fields directly, the Show* pair maps IsSingleLineAttachments to opposite
        /// visibilities, and the *DisplayText properties build strings. Their empty setters ignore
        /// any assignment.
        /// </summary>
        public class MailItemWrapper
        {
            private MailAttachmentItem _item;

            public MailItemWrapper(MailAttachmentItem item)
            {
                _item = item;
            }

            /// <summary>
            /// Stored only on the wrapper; it is never copied to the wrapped item.
            /// </summary>
            public bool IsSelected { get; set; }

            public K2Field FileNameDisplay { get { return _item.FileName; } set { _item.FileName = value; } }
            public K2Field LocationDisplay { get { return _item.Location; } set { _item.Location = value; } }
            public K2Field ContentDisplay { get { return _item.Content; } set { _item.Content = value; } }

            /// <summary>
            /// Single-line attachments show the K2Field view and collapse the text-only one;
            /// otherwise the reverse, so exactly one of the pair is Visible.
            /// </summary>
            public Visibility ShowK2Fields { get { if (!_item.IsSingleLineAttachments) return Visibility.Collapsed; return Visibility.Visible; } set { } }
            public Visibility ShowTextOnly { get { if (!_item.IsSingleLineAttachments) return Visibility.Visible; return Visibility.Collapsed; } set { } }

            /// <summary>
            /// Concatenates each part's Text with no separator; an empty collection gives an empty
            /// string.
            /// </summary>
            public string GetDisplayValue(K2FieldPartCollection parts)
            {
                string desc = string.Empty;
                foreach (K2FieldPart p in parts)
                {
                    desc += p.Text;
                }
                return desc;
            }

            /// <summary>
            /// Items on disk show Location and FileName design-time values joined by a backslash,
            /// e.g. C:\Docs and a.pdf give C:\Docs\a.pdf. An IsSOListField item shows its
            /// ListContent parts. Any other item shows FileName's design-time value, or its parts'
            /// text when that value is null or empty.
            /// </summary>
            public string FileNameDisplayText
            {
                get
                {
                    if (_item.IsFileOnDisk) return _item.Location.DesignTimeValue + "\\" + _item.FileName.DesignTimeValue;
                    else if (_item.IsSOListField)
                    {
                        return GetDisplayValue(_item.ListContent.Parts);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(_item.FileName.DesignTimeValue))
                            return _item.FileName.DesignTimeValue;
                        else
                            return GetDisplayValue(_item.FileName.Parts);
                    }
                }
                set { }
            }

            public string LocationDisplayText
            {
                get
                {
                    // Only files on disk have a location to show; every other item gives an empty
                    // string.
                    if (_item.IsFileOnDisk) return _item.Location.DesignTimeValue;
                    return string.Empty;
                }
                set { }
            }

            /// <summary>
            /// Returns the wrapped item itself, so code holding the wrapper can reach the
            /// MailAttachmentItem; assignments are ignored.
            /// </summary>
            public Object Tag { get { return _item; } set { } }
        }
    }
}
