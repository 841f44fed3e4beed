/*
 * Builds ready-configured workflow designer model objects (context and text fields, expressions,
 * activities, events, forms, wizard rows and event configurations) behind a few generic public
 * entry points. Each public method switches on an enum value, runs one private builder and returns
 * its result cast through object to the caller's T, so a T that does not match the built type
 * fails with InvalidCastException at run time. Builders often call back into the public entry
 * points for their parts. For example, a client event asks CreateConfiguration for its
 * configuration, and that configuration asks CreateObject for a destination set and a rule. No
 * fields are kept between calls, and builders create new objects on every call. Many child
 * collections number their items by taking the collection's count before Add, plus one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ViewflowCommon;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.DecisionActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.TimerActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.SplitActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.EndActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using System.Reflection;
using SourceCode.SmartObjects.Services.AppWizard.Generation;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio;
using EnvironmentField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.EnvironmentField;
using ReferenceEnvironmentField = SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.EnvironmentField;
using SmartObjectField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartObjectField;
using ReferenceSmartObjectField = SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    public static class ModelFactory
    {
        #region "Enumerations"
        /// <summary>
        /// Selects the builder run by CreateObject. Members are matched in two separate switches,
        /// one per overload, and not all members appear in both. Action, FormParameter,
        /// HtmlElementField and InlineFunctionField work only with the configuration overload, and
        /// the context fields only with the other. CompleteSurvey, ExpressionField and
        /// SmartWizardPropertyMapperRowValueCollection reach the default case of both and throw
        /// InvalidOperationException.
        /// </summary>
        public enum ModelObjects
        {
            Action,
            ActionApprove,
            ActionReject,
            ActivityName,
            CompleteSurvey,
            DataField,
            DestinationSet,
            DestinationSetItem,
            Expression,
            ExpressionField,
            FormParameter,
            FromAddressContextField,
            FromAddressERD,
            HtmlElementField,
            InlineFunctionField,
            ItemReference,
            ItemReferenceSmartField,
            Line,
            Originator,
            OriginatorDisplayName,
            Outcome,
            Port,
            ProcessFolio,
            ProcessInstanceID,
            /// <summary>
            /// This spelling is also passed as a string literal to CreateWorkflowContextField, so
            /// that literal and the case label there must stay spelled identically, or the lookup
            /// throws.
            /// </summary>
            ProcessParticiantDisplayName,
            Rule,
            RuntimeURLEnvLibField,
            SerialNumber,
            SmartObjectServiceFunction,
            SmartObjectSmartField,
            SmartWizardPropertyMapperRowValueCollection,
            TaskEmailFooter,
            Text,
            User,
            Voting,
            WorkFlowItemContextData,
            WorklistConfiguredActions,
            WorklistItemSerialNumber,
            WorklistStandardActions
        }

        /// <summary>
        /// Selects the builder run by CreateActivity, where every member has a case. MultiStep
        /// gives the multi-step empty step, while EmptyActivity gives a separate activity fixed at
        /// y 168 with no deadline.
        /// </summary>
        public enum ModelActivityObjects
        {
            DecisionActivity,
            EmptyActivity,
            EndActivity,
            MultiStep,
            StartActivity,
            PlaceHolder,
            ReviewActivity,
            SplitActivity,
            Timer
        }

        /// <summary>
        /// The two CreateEvent overloads handle different subsets. ClientEvent and MailEvent work
        /// with either overload, SmartObjectEvent only without a configuration, and ReferenceEvent
        /// and SetFolioEvent only with one. Any other pairing throws InvalidOperationException with
        /// an empty message.
        /// </summary>
        public enum ModelEventObjects
        {
            ClientEvent,
            MailEvent,
            ReferenceEvent,
            SetFolioEvent,
            SmartObjectEvent
        }

        /// <summary>
        /// Selects a wizard row in CreateWizardRow, where every member has a case. The rows' text
        /// names controls defined by other rows in braces. For example, cbbMethods from the Method
        /// row is the externalReferenceParent of several others, so a wizard built from a subset of
        /// rows can hold references to names it does not contain.
        /// </summary>
        public enum ModelWizardRows
        {
            Filters,
            FilterInputs,
            Heading,
            Header,
            Method,
            Identifier,
            K2Data,
            ListOptions,
            MappingDataFieldOutputFields,
            MappingDataFields,
            MappingNoOutput,
            MappingReference,
            MappingReferenceSmartFields,
            MethodProperties,
            PropertyInputs,
            PropertyMapper,
            PropertyOutputs
        }

        /// <summary>
        /// Only Custom builds a form; SharePoint and SmartForm return default(T), which is null
        /// when T is a reference type.
        /// </summary>
        public enum ModelFormTypes
        {
            Custom,
            SharePoint,
            SmartForm
        }

        /// <summary>
        /// SmartObjectEventConfiguration and SmartWizardConfiguration both produce a new, plain
        /// SmartWizardConfiguration.
        /// </summary>
        public enum ModelConfigurations
        {
            ClientEventConfiguration,
            MailEventConfiguration,
            SmartObjectEventConfiguration,
            SmartWizardConfiguration
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Builds objects that take caller input. Configuration is cast to what the chosen builder
        /// expects: a ProcessDefinitions.Outcome for Action, a string for FormParameter,
        /// HtmlElementField and Text, and a string dictionary for InlineFunctionField; the other
        /// cases ignore it. A wrong configuration type throws InvalidCastException. Text here
        /// yields internalId 1 holding the given text, whereas the parameterless overload yields an
        /// empty text field with internalId 2.
        /// </summary>
        public static T CreateObject<T>(ModelObjects modelObjects, object Configuration)
        {
            switch (modelObjects)
            {
                case ModelObjects.Action:
                    // Converting to object first boxes the result so the compiler accepts a
                    // conversion to the open generic T; the actual type check happens at run time.
                    return (T)(object)CreateAction((ProcessDefinitions.Outcome)Configuration);
                case ModelObjects.DestinationSet:
                    return (T)(object)CreateDestinationSet();
                case ModelObjects.DestinationSetItem:
                    return (T)(object)CreateDestinationSetItem();
                case ModelObjects.Expression:
                    return (T)(object)CreateExpression();
                case ModelObjects.FormParameter:
                    return (T)(object)CreateFormParameter((string)Configuration);
                case ModelObjects.FromAddressContextField:
                    return (T)(object)CreateFromAdressContextField();
                case ModelObjects.FromAddressERD:
                    return (T)(object)CreateFromAdressERD();
                case ModelObjects.HtmlElementField:
                    return (T)(object)CreateHtmlElementField((string)Configuration);
                case ModelObjects.InlineFunctionField:
                    return (T)(object)CreateInlineFunctionField((Dictionary<string, string>) Configuration);
                case ModelObjects.Outcome:
                    return (T)(object)CreateOutcome();
                case ModelObjects.Port:
                    return (T)(object)CreatePort();
                case ModelObjects.Rule:
                    return (T)(object)CreateRule();
                case ModelObjects.Text:
                    return (T)(object)CreateTextSmartField((string)Configuration);
                case ModelObjects.User:
                    return (T)(object)CreateUserSmartField();
                case ModelObjects.Voting:
                    return (T)(object)CreateVotingField();
                default:
                    throw new InvalidOperationException("Unable to create object: Invalid Object Type");
            }
                    
        }

        /// <summary>
        /// Builds objects that need no input. Eleven workflow context members become string keys
        /// for CreateWorkflowContextField. ActionApprove and ActionReject build client actions
        /// titled Approve and Reject that continue the workflow.
        /// </summary>
        public static T CreateObject<T>(ModelObjects modelObjects)
        {
            switch (modelObjects)
            {
                case ModelObjects.ActionApprove:
                    return (T)(object)CreateAction("Approve");
                case ModelObjects.ActionReject:
                    return (T)(object)CreateAction("Reject");
                case ModelObjects.ActivityName:
                    return (T)(object)CreateWorkflowContextField("ActivityName");
                case ModelObjects.DataField:
                    return (T)(object)CreateDataField();
                case ModelObjects.DestinationSet:
                    return (T)(object)CreateDestinationSet();
                case ModelObjects.DestinationSetItem:
                    return (T)(object)CreateDestinationSetItem();
                case ModelObjects.Expression:
                    return (T)(object)CreateExpression();
                case ModelObjects.FromAddressContextField:
                    return (T)(object)CreateFromAdressContextField();
                case ModelObjects.FromAddressERD:
                    return (T)(object)CreateFromAdressERD();
                case ModelObjects.ItemReference:
                    return (T)(object)CreateItemReference();
                case ModelObjects.ItemReferenceSmartField:
                    return (T)(object)CreateItemReferenceSmartField();
                case ModelObjects.Line:
                    return (T)(object)CreateLine();
                case ModelObjects.Originator:
                    return (T)(object)CreateWorkflowContextField("Originator");
                case ModelObjects.OriginatorDisplayName:
                    return (T)(object)CreateWorkflowContextField("OriginatorDisplayName");
                case ModelObjects.Outcome:
                    return (T)(object)CreateOutcome();
                case ModelObjects.Port:
                    return (T)(object)CreatePort();
                case ModelObjects.ProcessFolio:
                    return (T)(object)CreateWorkflowContextField("ProcessFolio");
                case ModelObjects.ProcessInstanceID:
                    return (T)(object)CreateWorkflowContextField("ProcessInstanceID");
                case ModelObjects.ProcessParticiantDisplayName:
                    return (T)(object)CreateWorkflowContextField("ProcessParticiantDisplayName");
                case ModelObjects.Rule:
                    return (T)(object)CreateRule();
                case ModelObjects.RuntimeURLEnvLibField:
                    // Each call for this case creates an AppCreator and loads environment fields
                    // again, see RuntimeURLEnvLibFieldERD.
                    return (T)(object)RuntimeURLEnvLibFieldERD();
                case ModelObjects.SerialNumber:
                    return (T)(object)CreateWorkflowContextField("SerialNumber");
                case ModelObjects.SmartObjectServiceFunction:
                    return (T)(object)CreateSmOServiceFunction();
                case ModelObjects.SmartObjectSmartField:
                    return (T)(object)CreateSmartObjectSmartField();
                case ModelObjects.TaskEmailFooter:
                    return (T)(object)CreateTaskEmailFooter();
                case ModelObjects.Text:
                    return (T)(object)CreateTextSmartField();
                case ModelObjects.User:
                    return (T)(object)CreateUserSmartField();
                case ModelObjects.Voting:
                    return (T)(object)CreateVotingField();
                case ModelObjects.WorklistConfiguredActions:
                    return (T)(object)CreateWorkflowContextField("WorklistConfiguredActions");
                case ModelObjects.WorkFlowItemContextData:
                    return (T)(object)CreateWorkflowContextField("WorkFlowItemContextData");
                case ModelObjects.WorklistItemSerialNumber:
                    return (T)(object)CreateWorkflowContextField("WorklistItemSerialNumber");
                case ModelObjects.WorklistStandardActions:
                    return (T)(object)CreateWorkflowContextField("WorklistStandardActions");
                default:
                    throw new InvalidOperationException("Unable to create object: Invalid Object Type");
            }

        }

        /// <summary>
        /// Every activity except the decision activity gets twelve ports, three per side, from
        /// AddSidePorts. The decision activity takes its ports from the ModelPorts side enums, so
        /// its port ids are enum names rather than side_index ids.
        /// </summary>
        public static T CreateActivity<T>(ModelActivityObjects modelActivityObjects)
        {
            switch (modelActivityObjects)
            {
                case ModelActivityObjects.DecisionActivity:
                    return (T)(object)CreateDecisionActivity();
                case ModelActivityObjects.EmptyActivity:
                    return (T)(object)CreateEmptyActivity();
                case ModelActivityObjects.EndActivity:
                    return (T)(object)CreateEndActivity();
                case ModelActivityObjects.MultiStep:
                    return (T)(object)CreateEmptyMultiStepActivity();
                case ModelActivityObjects.PlaceHolder:
                    return (T)(object)CreatePlaceholderActivity();
                case ModelActivityObjects.ReviewActivity:
                    return (T)(object)CreateReviewActivity();
                case ModelActivityObjects.StartActivity:
                    return (T)(object)CreateStartActivity();
                case ModelActivityObjects.SplitActivity:
                    return (T)(object)CreateSplitActivity();
                case ModelActivityObjects.Timer:
                    return (T)(object)CreateTimerActivity();
                default:
                    throw new InvalidOperationException("Invalid Activity Type");
            }
        }

        /// <summary>
        /// Without a configuration, ClientEvent gets the fixed name Task and no form, and
        /// SmartObjectEvent is read from an embedded JSON definition.
        /// </summary>
        public static T CreateEvent<T>(ModelEventObjects modelEventObjects)
        {

            switch (modelEventObjects)
            {
                case ModelEventObjects.ClientEvent:
                    return (T)(object)CreateClientEvent();
                case ModelEventObjects.MailEvent:
                    return (T)(object)CreateEmailEvent();
                case ModelEventObjects.SmartObjectEvent:
                    return (T)(object)CreateSmartObjectEvent();
                default:
                    throw new InvalidOperationException("");
            }
        }

        /// <summary>
        /// ClientEvent and SetFolioEvent take a ProcessDefinitions.Event whose Name becomes the
        /// title and, with spaces removed, the system name; MailEvent builds the same email event
        /// as the other overload and does not read Configuration.
        /// </summary>
        public static T CreateEvent<T>(ModelEventObjects modelEventObjects, object Configuration)
        {

            switch (modelEventObjects)
            {
                case ModelEventObjects.ClientEvent:
                    return (T)(object)CreateClientEvent((ProcessDefinitions.Event)Configuration);
                case ModelEventObjects.MailEvent:
                    return (T)(object)CreateEmailEvent();
                case ModelEventObjects.ReferenceEvent:
                    // bool.Parse accepts true or false in any letter case, with surrounding white
                    // space, and throws FormatException for other text; a null Configuration
                    // throws NullReferenceException when ToString is called.
                    return (T)(object)CreateReferenceEvent(bool.Parse(Configuration.ToString()));
                case ModelEventObjects.SetFolioEvent:
                    return (T)(object)CreateFolioEvent((ProcessDefinitions.Event)Configuration);
                default:
                    throw new InvalidOperationException("");
            }
        }

        /// <summary>
        /// InternalID becomes the row's own internalId. Inside each row the controls are numbered
        /// from 1 by the count-before-add rule, so most rows hold one control with internalId 1,
        /// and the data row holds fourteen controls numbered 1 to 14.
        /// </summary>
        public static T CreateWizardRow<T>(ModelWizardRows modelWizardRow, int InternalID)
        {
            switch (modelWizardRow)
            {
                case ModelWizardRows.Heading:
                    return (T)(object)CreateHeadingRow(InternalID);
                case ModelWizardRows.Header:
                    return (T)(object)CreateHeaderRow(InternalID);
                case ModelWizardRows.FilterInputs:
                    return (T)(object)CreateFilterInputsRow(InternalID);
                case ModelWizardRows.Filters:
                    return (T)(object)CreateFiltersRow(InternalID);
                case ModelWizardRows.Identifier:
                    return (T)(object)CreateIdentifierRow(InternalID);
                case ModelWizardRows.K2Data:
                    return (T)(object)CreateK2DataRow(InternalID);
                case ModelWizardRows.ListOptions:
                    return (T)(object)CreateListOptionsRow(InternalID);
                case ModelWizardRows.MappingDataFieldOutputFields:
                    return (T)(object)CreateMappingOutputFieldsRow(InternalID);
                case ModelWizardRows.MappingDataFields:
                    return (T)(object)CreateMappingDataFieldsRow(InternalID);
                case ModelWizardRows.MappingNoOutput:
                    return (T)(object)CreateMappingNoOutputRow(InternalID);
                case ModelWizardRows.MappingReference:
                    return (T)(object)CreateMappingReferenceRow(InternalID);
                case ModelWizardRows.MappingReferenceSmartFields:
                    return (T)(object)CreateMappingReferenceFieldsRow(InternalID);
                case ModelWizardRows.Method:
                    return (T)(object)CreateMethodsRow(InternalID);
                case ModelWizardRows.MethodProperties:
                    return (T)(object)CreateMethodPropertiesRow(InternalID);
                case ModelWizardRows.PropertyInputs:
                    return (T)(object)CreatePropertyInputsRow(InternalID);
                case ModelWizardRows.PropertyMapper:
                    return (T)(object)CreatePropertyMapperRow(InternalID);
                case ModelWizardRows.PropertyOutputs:
                    return (T)(object)CreatePropertyMapperOutputsRow(InternalID);

                default:
                    throw new InvalidOperationException("Invalid Wizard Row Type");
            }
        }

        /// <summary>
        /// For Custom, Configuration must be a ProcessDefinitions.Event; the SharePoint and
        /// SmartForm cases return without reading it.
        /// </summary>
        public static T CreateForm<T>(ModelFormTypes modelFormType, object Configuration)
        {
            switch (modelFormType)
            {
                case ModelFormTypes.Custom:
                    return (T)(object)CreateCustomForm((ProcessDefinitions.Event)Configuration);
                case ModelFormTypes.SharePoint:
                    return default(T);
                case ModelFormTypes.SmartForm:
                    return default(T);
                default:
                    throw new InvalidOperationException("Invalid Form Type");
            }
        }

        /// <summary>
        /// CreateClientEvent calls this with ClientEventConfiguration and then changes a few flags
        /// on the result; MailEventConfiguration returns a bare EmailConfiguration.
        /// </summary>
        public static T CreateConfiguration<T>(ModelConfigurations modelConfigurations)
        {
            switch (modelConfigurations)
            {
                case ModelConfigurations.ClientEventConfiguration:
                    return (T)(object)CreateClientEventConfiguration();
                case ModelConfigurations.MailEventConfiguration:
                    return (T)(object)CreateMailEventConfiguration();
                case ModelConfigurations.SmartObjectEventConfiguration:
                    return (T)(object)CreateSmartWizardConfiguration();
                case ModelConfigurations.SmartWizardConfiguration:
                    return (T)(object)CreateSmartWizardConfiguration();
                default:
                    throw new InvalidOperationException("Invalid ModelConfiguration Option provided");

            }
        }

        #endregion

        #region "Private Methods"
        #region CreateObject
        private static Expression CreateExpression()
        {
            Expression Expression = new Expression();
            return Expression;
        }

        /// <summary>
        /// Wraps the string as the parameter's name: one TextField with internalId 1 is added to
        /// name.smartFields, which CreateCustomForm later reads back at index 0. The value side is
        /// left for the caller to fill.
        /// </summary>
        private static FormParameter CreateFormParameter(string Configuration)
        {
            FormParameter Parameter = new FormParameter();
            Parameter.componentId = 30018;

            TextField smartField = new TextField {internalId = 1, text = Configuration};
            Parameter.name.smartFields.Add(smartField);
            return Parameter;
        }

        /// <summary>
        /// Reads six required keys. A missing key throws KeyNotFoundException, and a non-numeric
        /// assemblyId throws FormatException. returnType must be a code from 1 to 7 accepted by
        /// GetSmartFieldType; for example, a returnType of 4 yields
        /// ConfiguredSmartFieldTypes.OneRow.
        /// </summary>
        private static InlineFunctionField CreateInlineFunctionField(Dictionary<string, string> Configuration)
        {
            InlineFunctionField IF = new InlineFunctionField()
            {
                functionName = Configuration["functionName"],
                assemblyId = int.Parse(Configuration["assemblyId"]),
                className = Configuration["className"],
                methodReturnType = Configuration["methodReturnType"],
                title = Configuration["title"],
                returnType = GetSmartFieldType(Configuration["returnType"])
            };
            return IF;
        }

        /// <summary>
        /// Builds a FONT element with a size attribute of 1. Its children come in order as text,
        /// then the worklist item serial number context field, then more text. Each id is the count
        /// before Add plus one, so the attribute gets 1 and the three children get 1, 2 and 3.
        /// </summary>
        private static HtmlElementField CreateTaskEmailFooter()
        {

            var Html = new HtmlElementField();
            Html.name = "FONT";
            {
                const string attribute = "size";
                const string value = "1";
                var htmlElementAttribute = new HtmlElementAttribute
                {
                    name = attribute,
                    value = value,
                    internalId = Html.attributes.Count + 1
                };
                Html.attributes.Add(htmlElementAttribute);
            }


            {
                // The Text factory case sets internalId 1, which the next line replaces with the
                // position-based id.
                var field = CreateObject<TextField>(ModelObjects.Text, "The serial number for this task, ");
                field.internalId = Html.children.Count + 1;
                Html.children.Add(field);
            }

            {
                var field = CreateObject<WorkflowContextField>(ModelObjects.WorklistItemSerialNumber);
                field.internalId = Html.children.Count + 1;
                Html.children.Add(field);
            }

            {
                var field = CreateObject<TextField>(ModelObjects.Text, ", must be included in the thread in order for the server to process the action. You may also reply with 'Help' or 'Actions' to see further information and examples.");
                field.internalId = Html.children.Count + 1;
                Html.children.Add(field);
            }
            return Html;
        }

        private static SmartObjectField CreateSmartObjectSmartField()
        {
            var field = new SmartObjectField {internalId = 1};
            return field;
        }

        private static ItemReferenceField CreateItemReferenceSmartField()
        {
            var field = new ItemReferenceField {internalId = 1};
            return field;
        }

        /// <summary>
        /// Describes a reference to SmartObject_Service_Functions with three methods:
        /// GetSmartObjectMethods (List), GetSmartObjectMethodType (Read) and
        /// GetSmartObjectMethodProperties (List). Each id is the count before Add plus one, so the
        /// order of the three blocks fixes their internalIds as 1, 2 and 3.
        /// </summary>
        private static ReferenceSmartObjectField CreateSmOServiceFunction() {
            var IColl = new ReferenceSmartObjectField()
            {
                systemName = "SmartObject_Service_Functions",
                internalId = 1
            };

            {
                const string SystemName = "GetSmartObjectMethods";
                const string SmartObjectMethodType = "List";
                var smo = new SmartObjectMethodField
                {
                    systemName = SystemName,
                    type = SmartObjectMethodType,
                    internalId = IColl.methods.Count + 1,
                    componentId = 70005
                };
                IColl.methods.Add(smo);
            }

            {
                const string SystemName = "GetSmartObjectMethodType";
                const string SmartObjectMethodType = "Read";
                var smo = new SmartObjectMethodField
                {
                    systemName = SystemName,
                    type = SmartObjectMethodType,
                    internalId = IColl.methods.Count + 1,
                    componentId = 70005
                };
                IColl.methods.Add(smo);
            }

            {
                const string SystemName = "GetSmartObjectMethodProperties";
                const string SmartObjectMethodType = "List";
                var smo = new SmartObjectMethodField
                {
                    systemName = SystemName,
                    type = SmartObjectMethodType,
                    internalId = IColl.methods.Count + 1,
                    componentId = 70005
                };
                IColl.methods.Add(smo);
            }

            return IColl;
        }
        /// <summary>
        /// The nested collection initializers call Add on the existing objectTypes and serviceTypes
        /// collections rather than assigning new ones, so each ends up holding one more entry.
        /// </summary>
        private static ItemReference CreateItemReference()
        {
            {
                var _itemReference = new ItemReference
                {
                    objectTypes = { "Default" },
                    serviceTypes = { "SourceCode.SmartObjects.Services.SmartBox.SBService" }
                };
                return _itemReference;
            }
        }

        private static DataField CreateDataField()
        {
            var dataField = new DataField(); 
            return dataField;
        }

        /// <summary>
        /// The string becomes the element's tag name; no attributes or children are added.
        /// </summary>
        private static HtmlElementField CreateHtmlElementField(string Configuration)
        {
            var html = new HtmlElementField {name = Configuration};
            return html;
        }

        /// <summary>
        /// Maps the string codes read by CreateInlineFunctionField to field types. Matching is
        /// exact string comparison, so " 1" or "01" throw a plain Exception like any other unknown
        /// code.
        /// </summary>
        private static ConfiguredSmartFieldTypes GetSmartFieldType(string typeID)
        {
            switch (typeID)
            {
                case "1":
                    return ConfiguredSmartFieldTypes.Grid;
                case "2":
                    return ConfiguredSmartFieldTypes.MultipleRows;
                case "3":
                    return ConfiguredSmartFieldTypes.Nugget;
                case "4":
                    return ConfiguredSmartFieldTypes.OneRow;
                case "5":
                    return ConfiguredSmartFieldTypes.Search;
                case "6":
                    return ConfiguredSmartFieldTypes.TwoRows;
                case "7":
                    return ConfiguredSmartFieldTypes.User;
                default:
                    throw new Exception("Invalid SmartField Type");
            }
        }

        /// <summary>
        /// Sets only title; CreateFromAdressERD builds the reference-side field with the same text
        /// stored in name.
        /// </summary>
        private static EnvironmentField CreateFromAdressContextField()
        {
            var ContextField = new EnvironmentField {title = "From Address"};
            return ContextField;
        }

        /// <summary>
        /// The destination set that CreateClientEventConfiguration adds to every client
        /// configuration, marked as a recipient set.
        /// </summary>
        private static DestinationSet CreateDestinationSet()
        {
            var destinationSet = new DestinationSet
            {
                title = "Default Destination Set",
                isRecipient = true
            };
            return destinationSet;
        }

        private static ConfiguredRule CreateRule()
        {
            var rule = new ConfiguredRule();
            return rule;
        }

        /// <summary>
        /// Builds an expression with internalId 1 that holds a user field and then a text field.
        /// Both come from the parameterless CreateObject overload. The user field therefore carries
        /// internalId 1 and identityType 6, and the empty text field carries internalId 2, so the
        /// two ids differ within the expression.
        /// </summary>
        private static Expression CreateDestinationSetItem()
        {
            var destinationSetItem = new Expression {internalId = 1};

            var user = CreateObject<UserField>(ModelObjects.User);
            destinationSetItem.smartFields.Add(user);

            var text = CreateObject<TextField>(ModelObjects.Text);
            destinationSetItem.smartFields.Add(text);
            return destinationSetItem;
        }
        #endregion
        #region CreateActivity
        /// <summary>
        /// Decision configuration with normal priority and no deadline. The deadline members are
        /// set through a nested initializer, which writes into the deadline object the
        /// configuration exposes rather than assigning a new one.
        /// </summary>
        private static DecisionActivityConfiguration CreateDecisionActivityConfiguration()
        {
            var decisionActivityConfiguration = new DecisionActivityConfiguration
            {
                decisionOptionType = DecisionOptionType.ShowEternalDecisionListAndOverrideActualResult,
                priority = ActivityPriorityTypes.Normal,
                deadline =
                {
                    actionType = DeadlineActionType.None,
                    noDeadline = true
                }
            };
            return decisionActivityConfiguration;
        }

        /// <summary>
        /// Adds one port per name of the enum type. Each port's portId is the name, and internalId
        /// counts 1, 2, 3 from the first name, whatever the collection already holds. Enum.GetNames
        /// returns names ordered by underlying value. Ports come from the Port factory case, so
        /// each has showLabel set. A portType that is not an enum makes Enum.GetNames throw
        /// ArgumentException.
        /// </summary>
        private static void AddPorts(VariantListCollection<ArtefactNodePort> portCollection, Type portType)
        {
            int i = 1;
            foreach (string val in Enum.GetNames(portType))
            {
                var port = CreateObject<ArtefactNodePort>(ModelObjects.Port);
                port.internalId = i;
                port.portId = val;
                portCollection.Add(port);
                i++;
            }
        }
        /// <summary>
        /// Assembles the decision step with fixed names and ui values, the decision configuration,
        /// and then ports on all four sides taken from the ModelPorts side enums in the order left,
        /// right, top, bottom.
        /// </summary>
        private static Activity CreateDecisionActivity()
        {
            const string SYSTEM_NAME = "Decision", TITLE = "Decision", TEMPLATE = "DecisionStep", ICON = "decisionStep";
            const int Y = 168, LABEL_Y = 0;

            var decisionActivity = new Activity {
                systemName = SYSTEM_NAME,
                title = TITLE,
                customTitle = true
            };

            decisionActivity.ui.y = Y;
            decisionActivity.ui.labelY = LABEL_Y;
            decisionActivity.ui.showLabel = true;
            decisionActivity.ui.template = TEMPLATE;
            decisionActivity.ui.icon = ICON;

            decisionActivity.configuration =
                (ActivityConfiguration)CreateDecisionActivityConfiguration();

            AddPorts(decisionActivity.ui.leftPorts, typeof(ModelPorts.Left));
            AddPorts(decisionActivity.ui.rightPorts, typeof(ModelPorts.Right));
            AddPorts(decisionActivity.ui.topPorts, typeof(ModelPorts.Top));
            AddPorts(decisionActivity.ui.bottomPorts, typeof(ModelPorts.Bottom));
            return decisionActivity;
        }
        #endregion


        #region CreateEvent
        /// <summary>
        /// Used for the fixed Approve and Reject actions; unlike the outcome overload it leaves
        /// alwaysVisible at its default.
        /// </summary>
        private static ClientEventConfigurationAction CreateAction(string title)
        {
            var William = new ClientEventConfigurationAction  
            {
                actionTitle = title,
                continueWorkflow = true
            };
            return William;
        }

        /// <summary>
        /// Builds the custom form a client event uses. The URL is two smart fields in order: first
        /// an environment field titled with the name found for
        /// Constants.smartFormsRuntimeSSLTypeId, then the text /Form.aspx. Two parameters follow,
        /// numbered 1 and 2 by the count-before-add rule. A fresh AppCreator loads environment
        /// fields on every call.
        /// </summary>
        private static CustomForm CreateCustomForm(SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Event WorkingEvent)
        {
            const string FORMNAME = "/Form.aspx";
            const string _NAME = "_name", SN = "SN";

            var envField = new EnvironmentField {internalId = 1};
            var app = new AppCreator();
            app.StoreEnvironmentFields();
            var evnField = app.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId);
            envField.title = evnField.FieldName;

            // Add URL to the custom form
            var form = new CustomForm
            {
                internalId = 1
            };
            form.url.smartFields.Add(envField);

            const string formName = FORMNAME;
            var textField = new TextField
            {
                internalId = 2,
                text = formName
            };
            form.url.smartFields.Add(textField);

            // Add Form Parameters to the Custom Form
            FormParameter workflowFormParameter =CreateObject< FormParameter >(ModelObjects.FormParameter, SN);
                workflowFormParameter.name.type = "tworows";
                // Index 0 is the TextField that CreateFormParameter placed in the name, so this
                // line relabels that text instead of adding a field.
                workflowFormParameter.name.smartFields[0].customTitle = "Serial Number";
                workflowFormParameter.internalId = form.parameters.Count + 1;
                // The value is the serial number context field from the parameterless factory,
                // with fieldName SerialNo under parent Task.
                workflowFormParameter.value.smartFields.Add(CreateObject<WorkflowContextField>(ModelObjects.SerialNumber));
                form.parameters.Add(workflowFormParameter);

                // The _name parameter gets only its name text; its value smart fields are left
                // empty.
                FormParameter nameParameter = CreateObject< FormParameter >(ModelObjects.FormParameter, _NAME);
                nameParameter.internalId = form.parameters.Count + 1;
                form.parameters.Add(nameParameter);

            return form;
        }

        /// <summary>
        /// Maps a process outcome to a client action titled with the outcome's name, not always
        /// visible, that continues the workflow. A null outcome throws NullReferenceException when
        /// Name is read.
        /// </summary>
        private static ClientEventConfigurationAction CreateAction(ProcessDefinitions.Outcome Outcome)
        {

            var cea = new ClientEventConfigurationAction
            {
                actionTitle = Outcome.Name,
                alwaysVisible = false,
                continueWorkflow = true
            };
            return cea;
        }

        /// <summary>
        /// The returned field's value is MatchAll, the later of the two assignments.
        /// </summary>
        private static VotingOutcomeField CreateVotingField()
        {
            var voting = new VotingOutcomeField();
            voting.value = VotingOutcomeValues.Majority;
            voting.value = VotingOutcomeValues.MatchAll;
            return voting;
        }

        /// <summary>
        /// internalId 1 here and 2 in the parameterless text field let CreateDestinationSetItem
        /// hold both fields without repeating an id.
        /// </summary>
        private static UserField CreateUserSmartField()
        {
            var user = new UserField {internalId = 1, returnType = ConfiguredSmartFieldTypes.User}; 
            user.identityType = "6";
            return user;
        }

        /// <summary>
        /// The parameterless overload leaves text unset and uses internalId 2, and the string
        /// overload below uses 1. Callers that put several text fields in one collection reassign
        /// internalId, as CreateTaskEmailFooter and CreateControlValueExpression do.
        /// </summary>
        private static TextField CreateTextSmartField()
        {
            var field = new TextField {internalId = 2};
            return field;
        }
        private static TextField CreateTextSmartField(string Configuration)
        {
            var field = new TextField {internalId = 1, text = Configuration };
            return field;
        }

        /// <summary>
        /// Creates one field with internalId 1 and passes it to the helper chosen by FieldName,
        /// which fills fieldName, title and parentName. The keys are string literals passed from
        /// CreateObject, so each key there must match a case here exactly; anything else throws
        /// InvalidOperationException. For example, SerialNumber gives fieldName SerialNo under
        /// parent Task.
        /// </summary>
        private static WorkflowContextField CreateWorkflowContextField(string FieldName)
        {
            var field = new WorkflowContextField {internalId = 1};

            switch (FieldName)
            {
                case "ActivityName":
                    return (CreateActivityNameField(field));
                case "Originator":
                    return (CreateWorkflowOriginatorField(field));
                case "OriginatorDisplayName":
                    return (CreateWorkflowOriginatorDisplayNameField(field));
                case "ProcessFolio":
                    return (CreateWorkflowFolioField(field));
                case "ProcessInstanceID":
                    return (CreateWorkflowProcInstanceIDField(field));
                case "ProcessParticiantDisplayName":
                    return (CreateWorkflowParticipantDisplayNameField(field));
                case "SerialNumber":
                    return (CreateSNField(field));
                case "WorklistItemSerialNumber":
                    return (CreateWorklistItemSNField(field));
                case "WorkFlowItemContextData":
                    return (CreateWorkFlowItemContextDataField(field));
                case "WorklistStandardActions":
                    return (CreateWorklistStandardActionsField(field));
                case "WorklistConfiguredActions":
                    return (CreateWorklistConfiguredActionsField(field));
                default:
                    throw new InvalidOperationException("Invalid FieldName for Workflow Context Field");
            }
        }
        /// <summary>
        /// Each helper below writes fieldName, title, parentName and internalId on the field it
        /// receives and returns that same instance.
        /// </summary>
        private static WorkflowContextField CreateSNField(WorkflowContextField field)
        {
            field.fieldName = "SerialNo";
            field.title = "Serial Number";
            field.parentName = "Task";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorkFlowItemContextDataField(WorkflowContextField field)
        {
            field.fieldName = "WorkFlowItemContextData";
            field.title = "Worklist Item Link";
            field.parentName = "Task";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorklistItemSNField(WorkflowContextField field)
        {
            field.fieldName = "WorklistItemSerialNumber";
            field.title = "Worklist Item Serial Number";
            field.parentName = "Task";
            field.internalId = 1;
            return field;
        }

        /// <summary>
        /// Only the originator helper also sets customTitle, so the field is labelled Originator
        /// while its title stays FQN.
        /// </summary>
        private static WorkflowContextField CreateWorkflowOriginatorField(WorkflowContextField field)
        {
            field.fieldName = "ProcessOriginatorFQN";
            field.title = "FQN";
            field.customTitle = "Originator";
            field.parentName = "Originator's";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorkflowProcInstanceIDField(WorkflowContextField field)
        {
            field.fieldName = "ProcessId";
            field.title = "ID";
            field.parentName = "Workflow";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorkflowFolioField(WorkflowContextField field)
        {
            field.fieldName = "ProcessFolio";
            field.title = "Folio";
            field.parentName = "Workflow";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateActivityNameField(WorkflowContextField field)
        {
            field.fieldName = "EventInstanceName";
            field.title = "Name";
            field.parentName = "Step";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorkflowParticipantDisplayNameField(WorkflowContextField field)
        {
            field.fieldName = "ActivityInstanceDestUserDisplayName";
            field.title = "Participant Name";
            field.parentName = "Task";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorkflowOriginatorDisplayNameField(WorkflowContextField field)
        {
            field.fieldName = "ProcessOriginatorDisplayName";
            field.title = "Display Name";
            field.parentName = "Originator's";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorklistConfiguredActionsField(WorkflowContextField field)
        {
            field.fieldName = "WorklistConfiguredActions";
            field.title = "Configured Actions";
            field.parentName = "Task";
            field.internalId = 1;
            return field;
        }

        private static WorkflowContextField CreateWorklistStandardActionsField(WorkflowContextField field)
        {
            field.fieldName = "WorklistStandardActions";
            field.title = "Standard Actions";
            field.parentName = "Task";
            field.internalId = 1;
            return field;
        }



        #endregion

        #region CreateActivity

        /// <summary>
        /// Marks the activity as the start, places it at y 56 and adds twelve ports, giving ids
        /// topPorts_0 to topPorts_2, then leftPorts, rightPorts and bottomPorts in the same
        /// pattern.
        /// </summary>
        private static Activity CreateStartActivity()
        {
            const string SYSTEM_NAME = "Start", TITLE = "Start", TEMPLATE = "StartStep";
            const int Y = 56;
            var startActivity = new Activity
            {
                isStartActivity = true
            };

            startActivity.systemName = SYSTEM_NAME;
            startActivity.title = TITLE;
            startActivity.ui.y = Y;
            startActivity.ui.template = TEMPLATE;

            AddPorts(startActivity);

            return startActivity;
        }
        /// <summary>
        /// Adds three ports to each side in the order top, left, right, bottom, prefixing each
        /// side's portIds with that side's collection name.
        /// </summary>
        private static void AddPorts(Activity WorkingActivity)
        {
            AddSidePorts(WorkingActivity.ui.topPorts, "topPorts");
            AddSidePorts(WorkingActivity.ui.leftPorts, "leftPorts");
            AddSidePorts(WorkingActivity.ui.rightPorts, "rightPorts");
            AddSidePorts(WorkingActivity.ui.bottomPorts, "bottomPorts");
        }

        /// <summary>
        /// Creates PORT_COUNT ports named prefix_0, prefix_1 and prefix_2, each with an internalId
        /// one above the side's current count, so on an empty side the ids are 1, 2 and 3.
        /// CreateLine's default ids bottomPorts_1 and topPorts_1 name the middle port of the bottom
        /// and top sides made here.
        /// </summary>
        private static void AddSidePorts(VariantListCollection<ArtefactNodePort> SideToAddPorts, string PortIDPrefix)
        {

            const int PORT_COUNT = 3;
            for (int i = 0; i < PORT_COUNT; i++)
            {
                var NewPort = new ArtefactNodePort
                {
                    portId = PortIDPrefix + "_" + i,
                    internalId = SideToAddPorts.Count + 1
                };
                SideToAddPorts.Add(NewPort);
            }
        }

        /// <summary>
        /// Placeholder step that writes its options into activity.configuration directly, without
        /// assigning a new configuration, and then adds the twelve side ports.
        /// </summary>
        private static Activity CreatePlaceholderActivity()
        {
            const string SYSTEM_NAME = "PlaceholderStep", TEMPLATE = "PlaceholderStep";
            const bool SHOW_LABEL = true;
            const int LABEL_Y = 0;

            var placeholderActivity = new Activity();

            placeholderActivity.configuration.decisionOptionType = DecisionOptionType.ShowActionList;
            placeholderActivity.configuration.priority = ActivityPriorityTypes.Normal;
            placeholderActivity.systemName = SYSTEM_NAME;
            placeholderActivity.customTitle = true;
            placeholderActivity.title = "PlaceholderStep";
            placeholderActivity.ui.labelY = LABEL_Y;
            placeholderActivity.ui.showLabel = SHOW_LABEL;
            placeholderActivity.ui.template = TEMPLATE;

            AddPorts(placeholderActivity);
            return placeholderActivity;
        }

        /// <summary>
        /// Review step with the MultiStep template and the user task icon; like the placeholder, it
        /// edits activity.configuration in place.
        /// </summary>
        private static Activity CreateReviewActivity()
        {
            const string TITLE = "Review Step", TEMPLATE = "MultiStep", SYSTEM_NAME = "ReviewStep", ICON = "userTaskStep";
            const bool SHOW_LABEL = true, CUSTOM_TITLE = true;
            const int LABEL_Y = 0;



            var reviewActivity = new Activity();

            reviewActivity.configuration.decisionOptionType = DecisionOptionType.ShowActionList;
            reviewActivity.configuration.priority = ActivityPriorityTypes.Normal;
            reviewActivity.systemName = SYSTEM_NAME;
            reviewActivity.title = TITLE;



            reviewActivity.ui.labelY = LABEL_Y;
            reviewActivity.ui.showLabel = SHOW_LABEL;
            reviewActivity.ui.template = TEMPLATE;
            reviewActivity.customTitle = CUSTOM_TITLE;
            reviewActivity.ui.icon = ICON;
            AddPorts(reviewActivity);
            return reviewActivity;
        }

        /// <summary>
        /// Timer step that replaces the configuration with a new TimerActivityConfiguration. It
        /// also sets internalId 1 and a componentId on the activity itself, which the other
        /// activity builders do not do.
        /// </summary>
        private static Activity CreateTimerActivity()
        {
            const string TITLE = "TimerStep", TEMPLATE = "TimerStep", ICON = "timerStep", SYSTEM_NAME = "TimerStep";
            const bool CUSTOM_TITLE = true, SHOW_LABEL = true;

            var timerActivity = new Activity();

            timerActivity.ui.template = TEMPLATE;
            timerActivity.ui.icon = ICON;
            timerActivity.ui.showLabel = SHOW_LABEL;
            timerActivity.componentId = 40005;
            timerActivity.title = TITLE;
            timerActivity.systemName = SYSTEM_NAME;
            timerActivity.customTitle = CUSTOM_TITLE;
            timerActivity.internalId = 1;
            var tac = new TimerActivityConfiguration();
            timerActivity.configuration = tac;

            AddPorts(timerActivity);
            return timerActivity;

        }

        /// <summary>
        /// Shares its title, system name and icon with CreateEmptySingleStepActivity; the two
        /// differ only in template, MultiStep here and DefaultStep there.
        /// </summary>
        private static Activity CreateEmptyMultiStepActivity()
        {
            const string TITLE = "Empty Step", TEMPLATE = "MultiStep", SYSTEM_NAME = "EmptyStep", ICON = "smartObjectWizardStep";
            const bool SHOW_LABEL = true, CUSTOM_TITLE = true;
            const int LABEL_Y = 0;


            var emptyMultiStepActivity = new Activity();

            emptyMultiStepActivity.configuration.decisionOptionType = DecisionOptionType.ShowActionList;
            emptyMultiStepActivity.configuration.priority = ActivityPriorityTypes.Normal;
            emptyMultiStepActivity.customTitle = CUSTOM_TITLE;
            emptyMultiStepActivity.systemName = SYSTEM_NAME;
            emptyMultiStepActivity.title = TITLE;
            emptyMultiStepActivity.ui.labelY = LABEL_Y;
            emptyMultiStepActivity.ui.showLabel = SHOW_LABEL;
            emptyMultiStepActivity.ui.template = TEMPLATE;
            emptyMultiStepActivity.ui.icon = ICON;

            AddPorts(emptyMultiStepActivity);
            return emptyMultiStepActivity;
        }

        /// <summary>
        /// Single-step counterpart of CreateEmptyMultiStepActivity, identical apart from the
        /// DefaultStep template.
        /// </summary>
        private static Activity CreateEmptySingleStepActivity()
        {
            const string TITLE = "Empty Step", TEMPLATE = "DefaultStep", SYSTEM_NAME = "EmptyStep", ICON = "smartObjectWizardStep";
            const bool SHOW_LABEL = true, CUSTOM_TITLE = true;
            const int LABEL_Y = 0;


            var emptySingleStepActivity = new Activity();

            emptySingleStepActivity.configuration.decisionOptionType = DecisionOptionType.ShowActionList;
            emptySingleStepActivity.configuration.priority = ActivityPriorityTypes.Normal;
            emptySingleStepActivity.customTitle = CUSTOM_TITLE;
            emptySingleStepActivity.systemName = SYSTEM_NAME;
            emptySingleStepActivity.title = TITLE;
            emptySingleStepActivity.ui.labelY = LABEL_Y;
            emptySingleStepActivity.ui.showLabel = SHOW_LABEL;
            emptySingleStepActivity.ui.template = TEMPLATE;
            emptySingleStepActivity.ui.icon = ICON;

            AddPorts(emptySingleStepActivity);
            return emptySingleStepActivity;
        }

        /// <summary>
        /// Empty activity placed at y 168, the same y as the decision step, with no deadline set on
        /// its configuration.
        /// </summary>
        private static Activity CreateEmptyActivity()
        {
            const string TITLE = "Empty Activity", TEMPLATE = "Empty Activity", SYSTEM_NAME = "EmptyActivity", ICON = "DefaultStep";
            const bool SHOW_LABEL = true, CUSTOM_TITLE = true;
            const int Y = 168, LABEL_Y = 0;


            var emptyActivity = new Activity();

            emptyActivity.configuration.decisionOptionType = DecisionOptionType.ShowActionList;
            emptyActivity.configuration.priority = ActivityPriorityTypes.Normal;
            emptyActivity.systemName = SYSTEM_NAME;
            emptyActivity.title = TITLE;
            emptyActivity.ui.y = Y;
            emptyActivity.ui.labelY = LABEL_Y;
            emptyActivity.customTitle = CUSTOM_TITLE;
            emptyActivity.ui.showLabel = SHOW_LABEL;
            emptyActivity.ui.template = TEMPLATE;
            emptyActivity.ui.icon = ICON;
            emptyActivity.configuration.deadline.actionType = DeadlineActionType.None;
            emptyActivity.configuration.deadline.noDeadline = true;


            AddPorts(emptyActivity);
            return emptyActivity;
        }

        /// <summary>
        /// Builds a SplitActivity with its own configuration that logs exceptions and uses normal
        /// priority, hides its label, and gets the standard twelve side ports.
        /// </summary>
        private static Activity CreateSplitActivity()
        {
            var splitActivity = new SplitActivity();


            var splitActivityConfig = new SplitActivityConfiguration();

            splitActivityConfig.exceptionSettings.logException = true;
            splitActivityConfig.decisionOptionType = DecisionOptionType.ShowActionList;
            splitActivityConfig.priority = ActivityPriorityTypes.Normal;

            splitActivity.configuration = splitActivityConfig;

            splitActivity.systemName = "SplitStep";
            splitActivity.title = "Split Step";
            splitActivity.ui.labelY = 0;
            splitActivity.customTitle = true;
            splitActivity.ui.showLabel = false;
            splitActivity.ui.template = "SplitStep";
            splitActivity.ui.icon = "splitStep";
            AddPorts(splitActivity);
            return splitActivity;
        }

        /// <summary>
        /// End step whose configuration ends the process and logs exceptions, with its label hidden
        /// and the standard twelve side ports.
        /// </summary>
        private static Activity CreateEndActivity()
        {
            var endActivity = new EndActivity();


            var endActivityConfig = new EndActivityConfiguration();
            endActivityConfig.decisionOptionType = DecisionOptionType.ShowEternalDecisionList;
            endActivityConfig.priority = ActivityPriorityTypes.Normal;

            endActivityConfig.endConfig = EndConfig.EndProcess;

            endActivity.configuration = endActivityConfig;

            endActivity.systemName = "End";
            endActivity.title = "End";
            endActivity.ui.labelY = 0;
            endActivity.ui.showLabel = false;
            endActivity.ui.template = "EndStep";
            endActivity.ui.icon = "endStep";
            endActivity.configuration.decisionOptionType = DecisionOptionType.ShowActionList;
            endActivity.configuration.exceptionSettings.logException = true;
            AddPorts(endActivity);
            return endActivity;
        }

        /// <summary>
        /// Ports from this case have showLabel set; AddPorts with an enum type then assigns their
        /// ids.
        /// </summary>
        private static ArtefactNodePort CreatePort()
        {
            var port = new ArtefactNodePort {showLabel = true};
            return port;
        }

        #endregion

        #region "Extra Create Methods"

        private static Outcome CreateOutcome()
        {
            var outcome = new Outcome();
            return outcome;
        }


        private static ReferenceEnvironmentField CreateFromAdressERD()
        {
            var ContextField = new ReferenceEnvironmentField { name = "From Address" };
            return ContextField;
        }

        /// <summary>
        /// Performs the same environment field lookup as CreateCustomForm, creating and loading a
        /// new AppCreator on each call. It stores the found field name in name, on a field with
        /// internalId 1.
        /// </summary>
        private static ReferenceEnvironmentField RuntimeURLEnvLibFieldERD()
        {
            var ContextField = new ReferenceEnvironmentField { internalId = 1 };

            var app = new AppCreator();
            app.StoreEnvironmentFields();
            var evnField = app.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId);
            ContextField.name = evnField.FieldName;
            return ContextField;
        }
        /// <summary>
        /// Loads a wizard event from one of two JSON definitions embedded in the executing
        /// assembly, chosen by IsListMethod, and deserialises it with
        /// ComponentController.LoadFromJson. If the name matches no embedded resource,
        /// GetManifestResourceStream returns null and the StreamReader constructor throws
        /// ArgumentNullException. Both using blocks dispose the reader and stream once the text has
        /// been read.
        /// </summary>
        private static SmartWizardEvent CreateReferenceEvent(bool IsListMethod)
        {
            SmartWizardEvent E;
            string JSONPath;
            if (IsListMethod)
            {
                JSONPath = Constants.AssemblyNamespace + @".JsonDefinitions.GetListReferenceEvent.json";
            }

            else
            {
                JSONPath = Constants.AssemblyNamespace + @".JsonDefinitions.ReferenceWizardDef.json";
            }

            var Factory = new ComponentController();
            using (var JSONDefinition = Assembly.GetExecutingAssembly().GetManifestResourceStream(JSONPath))
            {
                using (var Reader = new StreamReader(JSONDefinition))
                {
                    E = Factory.LoadFromJson<SmartWizardEvent>(Reader.ReadToEnd());
                }
            }
            return E;
        }

        /// <summary>
        /// Task event with fixed names and a client event configuration from CreateConfiguration
        /// that resolves voting groups to individuals; no form configuration is set.
        /// </summary>
        private static ClientEvent CreateClientEvent()
        {
            var ClientEvent = new ClientEvent();
            ClientEvent.wizardDefinition = null;
            ClientEvent.wizardId = 3000;
            ClientEvent.systemName = "Task";
            ClientEvent.title = "Task";
            ClientEvent.ui.template = "DefaultStep";
            ClientEvent.ui.icon = "userTaskStep";

            // CreateConfiguration routes to CreateClientEventConfiguration, which supplies the
            // destination set, rule and slot; only the voting flag is added here.
            var CEC = CreateConfiguration<ClientEventConfiguration>(ModelConfigurations.ClientEventConfiguration);
            CEC.votingResolveGroupsToIndividuals = true;
            ClientEvent.configuration = CEC;
            return ClientEvent;
        }

        /// <summary>
        /// Named from the process event: the title keeps Event.Name and the system name drops its
        /// spaces, so Manager Approval becomes ManagerApproval. A null Event or Name throws
        /// NullReferenceException.
        /// </summary>
        private static ClientEvent CreateClientEvent(ProcessDefinitions.Event Event)
        {
                var ClientEvent = new ClientEvent();
                ClientEvent.wizardDefinition = null;
                ClientEvent.wizardId = 3000;
                ClientEvent.systemName = Event.Name.Replace(" ", "");
                ClientEvent.title = Event.Name;
                ClientEvent.ui.template = "DefaultStep";
                ClientEvent.ui.icon = "userTaskStep";
                var CEC = CreateConfiguration<ClientEventConfiguration>(ModelConfigurations.ClientEventConfiguration);
                CEC.votingResolveGroupsToIndividuals = true;
                CEC.allRecipients = true;
                // CreateForm with Custom routes to CreateCustomForm, so every client event built
                // here also loads environment fields through a new AppCreator.
                CEC.formConfiguration = CreateForm<CustomForm>(ModelFormTypes.Custom, Event);
                ClientEvent.configuration = CEC;
                return ClientEvent;
        }
        #endregion

        #region HelperFunctionsForEfficiency

        /// <summary>
        /// Builds a SmartObject picker named spSmartObject. The Method row refers to that name,
        /// enabling its combo box when {spSmartObject} differs from {kdEmpty} and using it as the
        /// externalReferenceParent. Braced tokens such as {wizard_asset_heading} are stored as
        /// written. The click value is a comma-separated list of names.
        /// </summary>
        private static SmartWizardRow CreateHeadingRow(int InternalID)
        {
            var smartWizardRow = new SmartWizardRow {internalId = InternalID};
            var control = new SmartWizardSmartObjectPicker
            {
                internalId = smartWizardRow.controls.Count + 1,
                categoryIcon = "icon icon-set-toolbox icon-size16 ic-category",
                click = "LoadSmartObjectMethods,CopySmartObjectName",
                dropDownIcon = "icon-set-steps ic-smartobjectevent selected",
                enabledValue = true,
                heading = "{wizard_asset_heading}",
                icon = "icon icon-size16 icon-set-steps ic-smartobjectevent",
                name = "spSmartObject",
                recentContextValue = "SmartObject",
                required = "True",
                requiredMessage = "{wizard_smartobject_required}",
                text = "SmartObject Name",
                type = "SmartObjectPicker",
                visibleValue = true,
                watermarkText = "{wizard_pick_smartObject}"
            };
            smartWizardRow.controls.Add(control);
            return smartWizardRow;
        }

        /// <summary>
        /// Header rows share this plain SmartWizardControl shape with type Header, as do the
        /// Identifier, Filters, PropertyInputs and PropertyOutputs rows; only the name, text and
        /// visibility differ.
        /// </summary>
        private static SmartWizardRow CreateHeaderRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardControl
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                name = "lnMethodHeading",
                text = "{wizard_label}",
                type = "Header",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        /// <summary>
        /// Combo box cbbMethods, which depends on the picked SmartObject through {spSmartObject}.
        /// The method properties, filter inputs, property mapper, output mapper and list options
        /// rows all use {cbbMethods} as their externalReferenceParent, so renaming this control
        /// would break all of those references.
        /// </summary>
        private static SmartWizardRow CreateMethodsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardComboBox
            {
                internalId = SWR.controls.Count + 1,
                click = "GetMethodType,GetMethodProperties,LoadInputs,LoadOutputs,CopyNames",
                enabled = "{spSmartObject} != {kdEmpty}",
                enabledValue = true,
                externalReferenceParent = "{spSmartObject}",
                externalReferenceType = "SmartObjectMethod",
                name = "cbbMethods",
                required = "True",
                requiredMessage = "{wizard_method_required}",
                text = "Save",
                type = "Combobox",
                visibleValue = true,
                watermarkText = "{wizard_pick_method}"
            };
            SWR.controls.Add(Contrl);
            return SWR;
        }

        private static SmartWizardRow CreateIdentifierRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardControl
            {
                internalId = SWR.controls.Count + 1,
                click = "CopyNames",
                enabledValue = true,
                name = "lnIdentifier",
                text = "{wizard_identifier}",
                type = "Header",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        /// <summary>
        /// Shown only when {kdMethodType} equals {kdList}, names defined as controls in the data
        /// row, and set to hide itself when it has no items.
        /// </summary>
        private static SmartWizardRow CreateMethodPropertiesRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardComboBox
            {
                internalId = SWR.controls.Count + 1,
                autoHideIfNoItems = true,
                enabledValue = true,
                externalReferenceParent = "{cbbMethods}",
                externalReferenceType = "SmartObjectMethodProperty",
                name = "cbbMethodProperties",
                required = "True",
                requiredMessage = "{wizard_identifier_required}",
                text = "{wizard_label}",
                type = "Combobox",
                visible = "{kdMethodType} == {kdList}"
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        /// <summary>
        /// Uses the same list-only visibility text as the method properties, filter inputs and list
        /// options rows.
        /// </summary>
        private static SmartWizardRow CreateFiltersRow(int InternalID)
        {
            
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardControl
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                name = "hdrFilters",
                text = "{wizard_filters}",
                type = "Header",
                visible = "{kdMethodType} == {kdList}"
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }
        private static SmartWizardRow CreateFilterInputsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardFilterControl
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                name = "pmFilterInputs",
                type = "FilterControl",
                visible = "{kdMethodType} == {kdList}",
                externalReferenceParent = "{cbbMethods}"
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        private static SmartWizardRow CreatePropertyInputsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardControl
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                name = "lnPropertiesInput",
                text = "{wizard_input}",
                type = "Header",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }
        private static SmartWizardRow CreatePropertyMapperRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardPropertyMapper
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                externalReferenceParent = "{cbbMethods}",
                icon = "icon-set-steps ic-executesmartobject selected",
                name = "pmInputs",
                text = "{wizard_label}",
                type = "PropertyMapper",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);
            return SWR;
        }

        /// <summary>
        /// The visible text holds two comparisons separated by a comma; all six output and mapping
        /// rows share this exact text.
        /// </summary>
        private static SmartWizardRow CreatePropertyMapperOutputsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardControl
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                name = "lnPropertiesOuput",
                text = "{wizard_ouput}",
                type = "Header",
                visible = "{kdMethodType} != {kdDelete},{kdMethodType} != {kdExecute}",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        /// <summary>
        /// Radio buttons radReference, radOutputs and radNoOutputs share the group SmartObject.
        /// radReference is checked when {kdDefaultLoad} differs from {Empty}, and radOutputs when
        /// {!radReference}. The reference fields row and the output mapper name these buttons in
        /// their enabled text.
        /// </summary>
        private static SmartWizardRow CreateMappingReferenceRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardRadioButton
            {
                internalId = SWR.controls.Count + 1,
                enabled = "{kdDefaultLoad} != {Empty}",
                enabledValue = true,
                group = "SmartObject",
                isChecked = "{kdDefaultLoad} != {Empty}",
                name = "radReference",
                text = "{wizard_map_reference}",
                type = "RadioButton",
                visible = "{kdMethodType} != {kdDelete},{kdMethodType} != {kdExecute}",
                visibleValue = true

            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        /// <summary>
        /// The enabled text joins two terms with a comma: the radReference button and a check that
        /// {cbbMethods} is not {Empty}.
        /// </summary>
        private static SmartWizardRow CreateMappingReferenceFieldsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardSaveSmartfieldControl
            {
                internalId = SWR.controls.Count + 1,
                enabled = "{radReference},{cbbMethods} != {Empty}",
                name = "ccReference",
                text = "{wizard_label}",
                type = "SaveSmartfieldControl",
                visible = "{kdMethodType} != {kdDelete},{kdMethodType} != {kdExecute}",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        private static SmartWizardRow CreateMappingDataFieldsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardRadioButton
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                group = "SmartObject",
                isChecked = "{!radReference}",
                name = "radOutputs",
                text = "{wizard_map_outputs}",
                type = "RadioButton",
                visible = "{kdMethodType} != {kdDelete},{kdMethodType} != {kdExecute}",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        /// <summary>
        /// Output mapper pmOutputs, enabled by {radOutputs}; unlike the input mapper pmInputs it
        /// sets no text.
        /// </summary>
        private static SmartWizardRow CreateMappingOutputFieldsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardPropertyMapper
            {
                internalId = SWR.controls.Count + 1,
                enabled = "{radOutputs}",
                externalReferenceParent = "{cbbMethods}",
                icon = "icon-set-steps ic-executesmartobject selected",
                name = "pmOutputs",
                type = "PropertyMapper",
                visible = "{kdMethodType} != {kdDelete},{kdMethodType} != {kdExecute}",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        private static SmartWizardRow CreateMappingNoOutputRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardRadioButton
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                group = "SmartObject",
                name = "radNoOutputs",
                text = "{wizard_dont_map_outputs}",
                type = "RadioButton",
                visible = "{kdMethodType} != {kdDelete},{kdMethodType} != {kdExecute}",
                visibleValue = true
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        private static SmartWizardRow CreateListOptionsRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};
            var Contrl = new SmartWizardListOptionsControl
            {
                internalId = SWR.controls.Count + 1,
                enabledValue = true,
                externalReferenceParent = "{cbbMethods}",
                name = "loOptions",
                type = "ListOptionsControl",
                visible = "{kdMethodType} == {kdList}"
            };
            SWR.controls.Add(Contrl);

            return SWR;
        }

        /// <summary>
        /// Fourteen named data controls, numbered 1 to 14 in order because the row's count is read
        /// before each Add. They supply the names other rows compare in braces, such as
        /// kdMethodType with text create, kdList, kdDelete, kdExecute and Empty. DefaultLoad, Empty
        /// and kdEmpty carry no text.
        /// </summary>
        private static SmartWizardRow CreateK2DataRow(int InternalID)
        {
            var SWR = new SmartWizardRow {internalId = InternalID};

                SWR.controls.Add(CreateK2DataControl("DefaultLoad", string.Empty, SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdDefaultLoad", "Load", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("Empty", string.Empty, SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdMethodPropertiesType", "return", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdIgnoreIfDefaultLoadFound", "true", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdReturnOnlyKeys", "true", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdMethodType", "create", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdCreate", "create", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdRead", "read", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdList", "list", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdDelete", "delete", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdExecute", "execute", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdDefaultMethodType", "read", SWR.controls.Count + 1));
                SWR.controls.Add(CreateK2DataControl("kdEmpty", string.Empty, SWR.controls.Count + 1));

            return SWR;
        }

        /// <summary>
        /// Text is assigned only when it is non-empty, so string.Empty leaves text at the new
        /// control's default; Text must not be null because its Length is read.
        /// </summary>
        private static SmartWizardControl CreateK2DataControl(string Name, string Text, int InternalID)
        {
            var SWC = new SmartWizardControl();
            SWC.internalId = InternalID;
            SWC.type = "K2Data";
            SWC.name = Name;

            if (Text.Length > 0)
            {
                SWC.text = Text;
            }


            return SWC;
        }


        #endregion



        /// <summary>
        /// Email event with a fixed wizard id, icon and template, and an empty EmailConfiguration.
        /// The ui members are set through a nested initializer on the event's existing ui object.
        /// </summary>
        private static EmailEvent CreateEmailEvent()
        {
            var EmailEvent = new EmailEvent
            {
                wizardDefinition = null,
                wizardId = 3001,
                ui =
                {
                    icon = "emailStep",
                    template = "DefaultStep"
                },
                configuration = CreateMailEventConfiguration()
            };
            return EmailEvent;
        }

        /// <summary>
        /// Set-folio event named from the process event in the same way as
        /// CreateClientEvent(Event). Its folio field starts with a single placeholder text field,
        /// To Be Configured, and its configuration logs exceptions.
        /// </summary>
        private static SetFolio CreateFolioEvent(ProcessDefinitions.Event Event)
        {
            var setFolio = new SetFolio();

            setFolio.systemName = Event.Name.Replace(" ", "");
            setFolio.title = Event.Name;
            setFolio.ui.icon = "setFolioStep";
            setFolio.ui.template = "DefaultStep";



            setFolio.wizardDefinition = null;
            var folioConfig = new SetFolioConfiguration();

            folioConfig.exceptionSettings.logException = true;
            folioConfig.folioField.smartFields.Add(new TextField {text = "To Be Configured", internalId = 1});
            setFolio.configuration = folioConfig;
            return setFolio;
        }

        /// <summary>
        /// Uses the same embedded-JSON loading as CreateReferenceEvent, with one fixed definition
        /// and the same behaviour when the resource is missing.
        /// </summary>
        private static SmartWizardEvent CreateSmartObjectEvent()
        {
            SmartWizardEvent E;

            var JSONPath = Constants.AssemblyNamespace + @".JsonDefinitions.SmartObjectEventWizard.json";

            var Factory = new ComponentController();
            using (var JSONDefinition = Assembly.GetExecutingAssembly().GetManifestResourceStream(JSONPath))
            {
                using (var Reader = new StreamReader(JSONDefinition))
                {
                    E = Factory.LoadFromJson<SmartWizardEvent>(Reader.ReadToEnd());
                }
            }
            return E;
        }
        /// <summary>
        /// Default client event configuration: one default destination set, a blank rule used as
        /// the destination rule, and one slot given as the text 1. It also turns notifications on,
        /// selects the standard template and sets the action statement rule type to Destinations.
        /// The set and rule come back through CreateObject, so changes to CreateDestinationSet or
        /// CreateRule reach every client event.
        /// </summary>
        private static ClientEventConfiguration CreateClientEventConfiguration()
        {
                var william = new ClientEventConfiguration();

                var Destinations = CreateObject<DestinationSet>(ModelObjects.DestinationSet);
                william.destinationSets.Add(Destinations);
                william.internalId = 1;
                william.allRecipients = true;
                william.sendNotification = true;
                william.useStandardTemplate = true;

                var Rule = CreateObject<ConfiguredRule>(ModelObjects.Rule);
                william.destintationRule = Rule;
                william.slots.smartFields.Add(new TextField() { text = "1" });
                william.actionStatementRuleType = RuleTemplateTypes.Destinations;

                return william;
        }
        private static EmailConfiguration CreateMailEventConfiguration()
        {
            var EC = new EmailConfiguration();
            return EC;
        }

        private static SmartWizardConfiguration CreateSmartWizardConfiguration()
        {
            var Configuration = new SmartWizardConfiguration();
            return Configuration;
        }

        #region CreateHelper
        /// <summary>
        /// Wraps one string in an expression as a single text field. The field's internalId, 1 from
        /// the factory, is reset to the expression's count plus one, which is also 1 on a new
        /// expression.
        /// </summary>
        private static Expression CreateControlValueExpression(string ExpressionValue)
        {
            var Expression = new Expression();
            var TextField = CreateObject<TextField>(ModelObjects.Text, ExpressionValue);
            TextField.internalId = Expression.smartFields.Count + 1;
            Expression.smartFields.Add(TextField);
            return Expression;
        }
      
        #endregion


        /// <summary>
        /// Builds a smart wizard configuration that logs exceptions.
        /// </summary>
        private static SmartWizardConfiguration CreateSmartWizardEventConfiguration()
        {
            var CEC = new SmartWizardConfiguration();
            CEC.exceptionSettings.logException = true;
            return CEC;
        }
        /// <summary>
        /// Default line named DefaultLine, running from the middle bottom port to the middle top
        /// port. It uses the side_index ids that AddSidePorts generates, and its runtime link and
        /// error information are cleared.
        /// </summary>
        private static Line CreateLine()
        {
            
            const string System_Name = "DefaultLine", DefaultFromPortId = "bottomPorts_1", DefaultToPortId = "topPorts_1";
            var Line = new Line { viewflowRuntimeLink = null };
            Line.ui.errorInformation = null;
            Line.ui.childErrorInformation = null;
            Line.systemName = System_Name;
            Line.ui.fromPortId = DefaultFromPortId;
            Line.ui.toPortId = DefaultToPortId;
            Line.internalId = 1;

            return Line;
        }


        #endregion
    }

}
