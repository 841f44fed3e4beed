/*
 * Turns a resolver string into a field made of parts. If the string holds a tilde, it is split on
 * '~'. The second segment then picks a branch, and most branches hand the segments and a new field
 * to a helper that adds parts to it. A string with no tilde becomes a single literal value part. A
 * shorter expression overload passes trailing nulls to a fuller overload. Two private helpers read
 * the integer startIndex and stopIndex attributes of XML nodes to find where groups start and how
 * deeply an index is nested.
 */
using System;
using System.Xml;
using SourceCode.Framework.Wizard;
using SourceCode.Framework.Wizard.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using Process = SourceCode.Workflow.Authoring.Process;
using Activity = SourceCode.Workflow.Authoring.Activity;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Security;
using SourceCode.Framework.Configuration;
using SourceCode.Data.EnvironmentSettings.Client;
using System.Linq;
using SourceCode.Framework.ResolverFramework;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Data.SmartObjects.Client;
using SourceCode.Data.SmartObjects.Client.Metadata;
using SourceCode.Data.SmartObjects.Client.MessageParts;
using SourceCode.Environments.Client;

namespace SourceCode.WebDesigner.DynamicEvents
{
    public partial class DynamicEvents : IDisposable
    {
        #region Methods

        /// <summary>
        /// Segment 0 is a type name, segment 1 selects the branch, and later segments are
        /// arguments. Most branches read at least the third segment, so the input needs three or
        /// more tilde segments. For example, "System.String~Foo~Bar" hits the default branch and
        /// yields a workflow context part with WfProps "Bar".
        /// </summary>
        public K2Field GetResolverValue(String Data, Process newProcess, Activity newActivity, K2Field SmartObjectServer, string ContextType, string CurrentEnvironment)
        {
            // Input without a tilde skips all parsing and is returned as a literal value.
            if (Data.Contains("~"))
            {
                K2Field k2Field = new K2Field();

                String[] Prms = Data.Split('~');

                // This local stays null here. It is passed by value, so a helper that assigns its
                // parameter does not change it.
                XmlFieldPart xmlFieldPart = null;
                switch (Prms[1])
                {
                    case "DocumentMetaData":
                        // The local-name() tests match elements whether or not they carry a
                        // namespace prefix. For an activity "Approve" and segment "Title", the
                        // field name is "ApproveMetaData" and the path is
                        // MetaData/Items/Item/Title.
                        xmlFieldPart = new XmlFieldPart("Process", newActivity.Name + "MetaData", "MetaData/Items/Item/" + Prms[2], "/*[local-name()='MetaData']/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='"+Prms[2] +"']");
                        k2Field.Parts.Add(xmlFieldPart);
                        break;
                    case "InfoPathContext":
                        GetInfoPathContext(Prms, k2Field, xmlFieldPart, newProcess);
                        break;
                    case "XmlFieldContext":
                        GetXmlFieldContext(Prms, SmartObjectServer, k2Field);
                        break;
                    case "DataFieldContext":
                        GetDataFieldContext(Prms, SmartObjectServer, k2Field);
                        break;
                    case "DocumentContext":
                        GetDocumentContext(Prms, SmartObjectServer, k2Field, newProcess, xmlFieldPart);
                        break;
                    case "SharePoint.Columns.SmartObjectFieldPart":
                        GetSharePointDocumentAndListSmartObjectFieldPart(Prms, SmartObjectServer, k2Field, ContextType);
                        break;
                    case "MSCRMEntityColumnsDynamic":
                        GetMSCRMEntityColumnsDynamic(Prms, SmartObjectServer, k2Field);
                        break;
                    case "SharePointListItemDynamic":
                        GetSharePointListItemDynamic(Prms, SmartObjectServer, k2Field);
                        break;
                    case "SharePointDocumentDynamic":
                        GetSharePointDocumentDynamic(Prms, SmartObjectServer, k2Field);
                        break;
                    case "SourceCode.Workflow.Design.WorkflowContextFieldPart":
                        GetWorkflowContextFieldPart(Prms, SmartObjectServer, k2Field, CurrentEnvironment, false);
                        break;
                    case "ItemReferencesXPathDynamic":
                        GetItemReferencesXPathDynamic(Prms, k2Field, xmlFieldPart);
                        break;
                    case "SmartObjectItemDynamic":
                        GetSmartObjectItemDynamic(Prms, SmartObjectServer, k2Field, CurrentEnvironment);
                        break;
                    case "SharePointDocumentSetDynamic":
                        // The fifth tilde segment is itself pipe-delimited. When its fifth item is
                        // "ItemReferencesXPathDynamic", the item references handler is used;
                        // otherwise the document set handler is used. This branch needs at least
                        // five tilde segments.
                        string[] sharePointDocumentSetDynamicParams = Prms[4].Split('|');
                        if ((sharePointDocumentSetDynamicParams.Length > 4) && (sharePointDocumentSetDynamicParams[4] == "ItemReferencesXPathDynamic"))
                        {
                            GetItemReferencesXPathDynamic(Prms, k2Field, xmlFieldPart);
                        }
                        else
                        {
                            GetSharePointDocumentSetDynamic(Prms, SmartObjectServer, k2Field);
                        }
                        break;
                    case "ClientContext":
                        GetClientContext(Prms, SmartObjectServer, k2Field, false);
                        break;
                    case "Favorites":
                        // The third segment is used as a literal value unchanged.
                        ValueTypePart valuePart = new ValueTypePart();
                        valuePart.Value = Prms[2];
                        k2Field.Parts.Add(valuePart);
                        break;
                    case "EnvironmentFields":
                        SetEnvironmentField(Prms, k2Field, CurrentEnvironment);
                        break;
                    case "Environment":
                        GetEnvironment(Prms, SmartObjectServer, k2Field, CurrentEnvironment);
                        break;
                    case "Environment.MailServer":
                        GetEnvironmentMailServer(Prms, SmartObjectServer, k2Field, CurrentEnvironment);
                        break;
                    case "Environment.SmartObjectServer":
                        GetEnvironmentSmartObjectServer(Prms, SmartObjectServer, k2Field, CurrentEnvironment);
                        break;
                    case "InlineFunctions":
                        GetInlineFunctions(Prms, SmartObjectServer, k2Field);
                        break;
                    case "SerialNumberFieldPart":
                        // This part is built from no segment data, so only the selector matters.
                        k2Field.Parts.Add(new SerialNoFieldPart());
                        break;
                    default:
                        // Any selector not listed above is treated as a workflow context property.
                        // Type.GetType is called with throwOnError false and ignoreCase true. An
                        // unresolvable type name therefore gives a null ValueType on both the part
                        // and the field rather than an exception.
                        WorkflowContextFieldPart workflowContextFieldPart = new WorkflowContextFieldPart();
                        workflowContextFieldPart.WfProps = Prms[2];
                        workflowContextFieldPart.ValueType = Type.GetType(Prms[0], false, true);
                        k2Field.ValueType = Type.GetType(Prms[0], false, true);
                        k2Field.Parts.Add(workflowContextFieldPart);
                        break;
                }
                return k2Field;
            }
            else
                return new K2Field(new ValueTypePart(Data));
        }

        /// <summary>
        /// This overload fills the six trailing parameters of the fuller overload with null.
        /// </summary>
        public void GetResolverValueForExpression(String Data, Process newProcess, Activity newActivity, K2Field SmartObjectServer, string ContextType, K2Field CurrentK2Field, bool SimpleExpression, string CurrentEnvironment, bool Html)
        {
            GetResolverValueForExpression(Data, newProcess, newActivity, SmartObjectServer, ContextType, CurrentK2Field, SimpleExpression, CurrentEnvironment, Html, null, null, null, null, null, null);
        }

        /// <summary>
        /// This returns true at the first node whose startIndex equals index. An empty list gives
        /// false. Every node must carry an integer startIndex attribute, or the parse throws.
        /// </summary>
        private bool IsAtGroupStart(int index, XmlNodeList group)
        {
            foreach (XmlNode node in group)
            {
                if (int.Parse(node.Attributes["startIndex"].Value) == index)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The level goes up by one for each node whose inclusive start–stop range contains index,
        /// so nested groups add depth. With ranges 0–10 and 3–5, index 4 adds 2 and index 8 adds 1.
        /// Because level is passed by ref, the count adds to whatever value the caller starts with.
        /// </summary>
        private void GetLevel(int index, ref int level, XmlNodeList group)
        {
            foreach (XmlNode node in group)
            {
                int start = int.Parse(node.Attributes["startIndex"].Value);
                int end = int.Parse(node.Attributes["stopIndex"].Value);
                if (index >= start && index <= end) { level = level + 1; }
            }
        }

        #endregion
    }
}
