/*
 * Defines the schema of the "Tab" service object and runs its four methods (Create,
 * CreateAnchored, List, Load) against DsClient. DescribeServiceObject registers every property
 * first and then the methods, because each method's input, return and required lists are built by
 * looking properties up by name in svcObj.Properties. At run time Execute dispatches on
 * ServiceMethodName. Both create methods go through CreateTabControl, which parses the Type
 * property, builds the matching tab subclass through a chain of Populate helpers that each fill
 * one layer of the tab hierarchy, sends the tab and writes back its new ID. List and Load fetch
 * the tabs of one envelope and recipient and write them out as rows with the same nine columns.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    using Data;
    using Extensions;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;
    using System;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Represents the Tab Service Object.
    /// </summary>
    internal sealed class TabServiceObject : BaseServiceObject
    {
        #region Constants

        /// <summary>
        /// Tab Service Object Name.
        /// </summary>
        internal const string ServiceObjectName = "Tab";

        /// <summary>
        /// Tab Method Create.
        /// </summary>
        private const string MethodCreate = "Create";

        /// <summary>
        /// Tab Method Create Anchored.
        /// </summary>
        private const string MethodCreateAnchored = "CreateAnchored";

        /// <summary>
        /// Tab Method List.
        /// </summary>
        private const string MethodList = "List";

        /// <summary>
        /// Tab Method Load.
        /// </summary>
        private const string MethodLoad = "Load";

        /// <summary>
        /// Tab Property EnvelopeID.
        /// </summary>
        private const string PropEnvelopeId = "EnvelopeID";

        /// <summary>
        /// Tab Property RecipientID.
        /// </summary>
        private const string PropRecipientId = "RecipientID";

        /// <summary>
        /// Tab Property DocumentID.
        /// </summary>
        private const string PropDocumentId = "DocumentID";

        /// <summary>
        /// Tab Property ID.
        /// </summary>
        private const string PropId = "ID";

        /// <summary>
        /// Tab Property AnchorString.
        /// </summary>
        private const string PropAnchorString = "AnchorString";

        /// <summary>
        /// Tab Property AnchorIgnoreIfNotPresent.
        /// </summary>
        private const string PropAnchorIgnoreIfNotPresent = "AnchorIgnoreIfNotPresent";

        /// <summary>
        /// Tab Property AnchorUnits.
        /// </summary>
        private const string PropAnchorUnits = "AnchorUnits";

        /// <summary>
        /// Tab Property AnchorXOffset.
        /// </summary>
        private const string PropAnchorXOffset = "AnchorXOffset";

        /// <summary>
        /// Tab Property AnchorYOffset.
        /// </summary>
        private const string PropAnchorYOffset = "AnchorYOffset";

        /// <summary>
        /// Tab Property Bold.
        /// </summary>
        private const string PropBold = "Bold";

        /// <summary>
        /// Tab Property ButtonText.
        /// </summary>
        private const string PropButtonText = "ButtonText";

        /// <summary>
        ///  Tab Property ConcealValueOnDocument.
        /// </summary>
        private const string PropConcealValueOnDocument = "ConcealValueOnDocument";

        /// <summary>
        /// Tab Property ConditionalParentLabel.
        /// </summary>
        private const string PropConditionalParentLabel = "ConditionalParentLabel";

        /// <summary>
        /// Tab Property ConditionalParentValue.
        /// </summary>
        private const string PropConditionalParentValue = "ConditionalParentValue";

        /// <summary>
        /// Tab Property DisableAutoSize.
        /// </summary>
        private const string PropDisableAutoSize = "DisableAutoSize";

        /// <summary>
        /// Tab Property Font.
        /// </summary>
        private const string PropFont = "Font";

        /// <summary>
        /// Tab Property FontColor.
        /// </summary>
        private const string PropFontColor = "FontColor";

        /// <summary>
        /// Tab Property FontSize.
        /// </summary>
        private const string PropFontSize = "FontSize";

        /// <summary>
        /// Tab Property Height.
        /// </summary>
        private const string PropHeight = "Height";

        /// <summary>
        /// Tab Property IsPaymentAmount.
        /// </summary>
        private const string PropIsPaymentAmount = "IsPaymentAmount";

        /// <summary>
        /// Tab Property Italic.
        /// </summary>
        private const string PropItalic = "Italic";

        /// <summary>
        /// Tab Property Locked.
        /// </summary>
        private const string PropLocked = "Locked";

        /// <summary>
        /// Tab Property Name.
        /// </summary>
        private const string PropName = "Name";

        /// <summary>
        /// Tab Property Optional.
        /// </summary>
        private const string PropOptional = "Optional";

        /// <summary>
        /// Tab Property PageNumber.
        /// </summary>
        private const string PropPageNumber = "PageNumber";

        /// <summary>
        /// Tab Property Required.
        /// </summary>
        private const string PropRequired = "Required";

        /// <summary>
        /// Tab Property RequireInitialOnSharedChange.
        /// </summary>
        private const string PropRequireInitialOnSharedChange = "RequireInitialOnSharedChange";

        /// <summary>
        /// Tab Property ScaleValue.
        /// </summary>
        private const string PropScaleValue = "ScaleValue";

        /// <summary>
        /// Tab Property Selected.
        /// </summary>
        private const string PropSelected = "Selected";

        /// <summary>
        /// Tab Property Shared.
        /// </summary>
        private const string PropShared = "Shared";

        /// <summary>
        /// Tab Property TabLabel.
        /// </summary>
        private const string PropLabel = "TabLabel";

        /// <summary>
        /// Tab Property TemplateLocked.
        /// </summary>
        private const string PropTemplateLocked = "TemplateLocked";

        /// <summary>
        /// Tab Property TemplateRequired.
        /// </summary>
        private const string PropTemplateRequired = "TemplateRequired";

        /// <summary>
        /// Tab Property Value.
        /// </summary>
        private const string PropValue = "Value";

        /// <summary>
        /// Tab Property Underline.
        /// </summary>
        private const string PropUnderline = "Underline";

        /// <summary>
        /// Tab Property Width.
        /// </summary>
        private const string PropWidth = "Width";

        /// <summary>
        /// Tab Property XPosition.
        /// </summary>
        private const string PropXPosition = "XPosition";

        /// <summary>
        /// Tab Property YPosition.
        /// </summary>
        private const string PropYPosition = "YPosition";

        /// <summary>
        /// Tab Property ValidationMessage.
        /// </summary>
        private const string PropValidationMessage = "ValidationMessage";

        /// <summary>
        /// Tab Property ValidationPattern.
        /// </summary>
        private const string PropValidationPattern = "ValidationPattern";

        /// <summary>
        /// Tab Property Type.
        /// </summary>
        private const string PropType = "Type";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TabServiceObject"/> class.
        /// </summary>
        /// <param name="svcObject">The Service Object.</param>
        /// <param name="settings">The service instance settings.</param>
        public TabServiceObject(ServiceObject svcObject, IDsContext settings) : base(svcObject, settings)
        {
        }

        #region Public Methods

        /// <summary>
        /// Creates the Service Object.
        /// </summary>
        /// <returns>Returns the service object.</returns>
        public static ServiceObject DescribeServiceObject()
        {
            // The object is created active, with a localized display name and an empty
            // description; every property and method added below is attached to this same
            // instance.
            ServiceObject svcObject = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = DocuSign.Properties.SoProps.TabObj,
                    Description = string.Empty
                }
            };

            // Stores the full type name of this class under the "typeName" service property key of
            // the object's metadata.
            svcObject.MetaData.ServiceProperties.Add("typeName", typeof(TabServiceObject).FullName);
            
            // This must come before AddMethods, because each helper that AddMethods calls indexes
            // svcObj.Properties by name. It depends on every property those lists name already
            // being registered here.
            AddProperties(svcObject);
            AddMethods(svcObject);

            return svcObject;
        }

        /// <summary>
        /// Add the methods for the service object.
        /// </summary>
        /// <param name="svcObj">The Service Object.</param>
        private static void AddMethods(ServiceObject svcObj)
        {
            // Each method is described by four helper calls keyed on the method name. Validation
            // lists what the caller must supply, MethodParameters is always empty, InputProperties
            // lists what the caller may supply, and ReturnProperties lists the columns that come
            // back. The name passed to the helpers must equal the method's own name, or the switch
            // statements fall through to their default lists.
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method createMethod = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method(MethodCreate)
            {
                MetaData =
                {
                    DisplayName = DocuSign.Properties.SoProps.TabMethodCreateTab
                },
                Type = MethodType.Create,
                Validation = GetRequiredProperties(svcObj, MethodCreate),
                MethodParameters = GetMethodParameters(MethodCreate),
                InputProperties = GetInputProperties(svcObj, MethodCreate),
                ReturnProperties = GetReturnProperties(svcObj, MethodCreate)
            };
            // Registers the finished method on the object; the name given in its constructor is
            // what Execute later sees as ServiceMethodName.
            svcObj.Methods.Create(createMethod);
            

            // Shares MethodType.Create and, at run time, the CreateTabControl path with Create. It
            // differs only in its property lists: anchor text and offsets take the place of page
            // number and X/Y position.
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method createAnchoredMethod = new ServiceSDK.Objects.Method(MethodCreateAnchored)
            {
                MetaData =
                {
                    DisplayName = DocuSign.Properties.SoProps.TabMethodCreateAnchored
                },
                Type = MethodType.Create,
                Validation = GetRequiredProperties(svcObj, MethodCreateAnchored),
                MethodParameters = GetMethodParameters(MethodCreateAnchored),
                InputProperties = GetInputProperties(svcObj, MethodCreateAnchored),
                ReturnProperties = GetReturnProperties(svcObj, MethodCreateAnchored)
            };
            svcObj.Methods.Create(createAnchoredMethod);
            

            // A Read method: given an envelope, a recipient and a tab ID, it returns the matching
            // tab's details, or no row at all if nothing matches.
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method loadMethod = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method(MethodLoad)
            {
                MetaData =
                {
                    DisplayName = DocuSign.Properties.SoProps.TabMethodLoad,
                },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, MethodLoad),
                MethodParameters = GetMethodParameters(MethodLoad),
                InputProperties = GetInputProperties(svcObj, MethodLoad),
                ReturnProperties = GetReturnProperties(svcObj, MethodLoad)
            };
            svcObj.Methods.Create(loadMethod);
            

            // A List method: given an envelope and a recipient, it returns one row per tab. It is
            // the only method whose return list includes ID, so callers use it to find the ID that
            // Load needs.
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method listMethod = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method(MethodList)
            {
                MetaData =
                {
                    DisplayName = DocuSign.Properties.SoProps.TabMethodList,
                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };
            svcObj.Methods.Create(listMethod);
        }

        /// <summary>
        /// Add the properties for the service object.
        /// </summary>
        /// <param name="svcObj">The Service Object.</param>
        private static void AddProperties(ServiceObject svcObj)
        {
            // The names passed here are the same constants the lookup helpers and the run-time
            // property reads use, so renaming a constant changes the public property name
            // everywhere at once. This registers 41 properties, each with an empty description.
            // The SoType given to each property sets the type exposed to callers.
            svcObj.AddProperty(PropId, SoType.Text, DocuSign.Properties.SoProps.TabPropId, string.Empty);
            svcObj.AddProperty(PropEnvelopeId, SoType.Text, DocuSign.Properties.SoProps.TabPropEnvelopeId, string.Empty);
            svcObj.AddProperty(PropDocumentId, SoType.Number, DocuSign.Properties.SoProps.TabPropDocumentId, string.Empty);
            svcObj.AddProperty(PropRecipientId, SoType.Text, DocuSign.Properties.SoProps.TabPropRecipientId, string.Empty);
            svcObj.AddProperty(PropType, SoType.Text, DocuSign.Properties.SoProps.TabPropType, string.Empty);
            svcObj.AddProperty(PropAnchorString, SoType.Text, DocuSign.Properties.SoProps.TabPropAnchorString, string.Empty);
            svcObj.AddProperty(PropAnchorXOffset, SoType.Number, DocuSign.Properties.SoProps.TabPropAnchorXOffset, string.Empty);
            svcObj.AddProperty(PropAnchorYOffset, SoType.Number, DocuSign.Properties.SoProps.TabPropAnchorYOffset, string.Empty);
            svcObj.AddProperty(PropAnchorIgnoreIfNotPresent, SoType.YesNo, DocuSign.Properties.SoProps.TabPropAnchorIgnoreIfNotPresent, string.Empty);
            svcObj.AddProperty(PropAnchorUnits, SoType.Text, DocuSign.Properties.SoProps.TabPropAnchorUnits, string.Empty);
            svcObj.AddProperty(PropBold, SoType.YesNo, DocuSign.Properties.SoProps.TabPropBold, string.Empty);
            svcObj.AddProperty(PropButtonText, SoType.Text, DocuSign.Properties.SoProps.TabPropButtonText, string.Empty);
            svcObj.AddProperty(PropConcealValueOnDocument, SoType.YesNo, DocuSign.Properties.SoProps.TabPropConcealValueOnDocument, string.Empty);
            svcObj.AddProperty(PropConditionalParentLabel, SoType.Text, DocuSign.Properties.SoProps.TabPropConditionalParentLabel, string.Empty);
            svcObj.AddProperty(PropConditionalParentValue, SoType.Text, DocuSign.Properties.SoProps.TabPropConditionalParentValue, string.Empty);
            svcObj.AddProperty(PropDisableAutoSize, SoType.YesNo, DocuSign.Properties.SoProps.TabPropDisableAutoSize, string.Empty);
            svcObj.AddProperty(PropFont, SoType.Text, DocuSign.Properties.SoProps.TabPropFont, string.Empty);
            svcObj.AddProperty(PropFontColor, SoType.Text, DocuSign.Properties.SoProps.TabPropFontColor, string.Empty);
            svcObj.AddProperty(PropFontSize, SoType.Number, DocuSign.Properties.SoProps.TabPropFontSize, string.Empty);
            svcObj.AddProperty(PropHeight, SoType.Number, DocuSign.Properties.SoProps.TabPropHeight, string.Empty);
            svcObj.AddProperty(PropIsPaymentAmount, SoType.YesNo, DocuSign.Properties.SoProps.TabPropIsPaymentAmount, string.Empty);
            svcObj.AddProperty(PropItalic, SoType.YesNo, DocuSign.Properties.SoProps.TabPropItalic, string.Empty);
            svcObj.AddProperty(PropLabel, SoType.Text, DocuSign.Properties.SoProps.TabPropLabel, string.Empty);
            svcObj.AddProperty(PropLocked, SoType.YesNo, DocuSign.Properties.SoProps.TabPropLocked, string.Empty);
            svcObj.AddProperty(PropName, SoType.Text, DocuSign.Properties.SoProps.TabPropName, string.Empty);
            svcObj.AddProperty(PropOptional, SoType.YesNo, DocuSign.Properties.SoProps.TabPropOptional, string.Empty);
            svcObj.AddProperty(PropPageNumber, SoType.Number, DocuSign.Properties.SoProps.TabPropPageNumber, string.Empty);
            svcObj.AddProperty(PropRequired, SoType.YesNo, DocuSign.Properties.SoProps.TabPropRequired, string.Empty);
            svcObj.AddProperty(PropRequireInitialOnSharedChange, SoType.YesNo, DocuSign.Properties.SoProps.TabPropRequireInitialOnSharedChange, string.Empty);
            svcObj.AddProperty(PropScaleValue, SoType.Number, DocuSign.Properties.SoProps.TabPropScaleValue, string.Empty);
            svcObj.AddProperty(PropSelected, SoType.YesNo, DocuSign.Properties.SoProps.TabPropSelected, string.Empty);
            svcObj.AddProperty(PropShared, SoType.YesNo, DocuSign.Properties.SoProps.TabPropShared, string.Empty);
            svcObj.AddProperty(PropTemplateLocked, SoType.YesNo, DocuSign.Properties.SoProps.TabPropTemplateLocked, string.Empty);
            svcObj.AddProperty(PropTemplateRequired, SoType.YesNo, DocuSign.Properties.SoProps.TabPropTemplateRequired, string.Empty);
            svcObj.AddProperty(PropUnderline, SoType.YesNo, DocuSign.Properties.SoProps.TabPropUnderline, string.Empty);
            svcObj.AddProperty(PropXPosition, SoType.Number, DocuSign.Properties.SoProps.TabPropXPosition, string.Empty);
            svcObj.AddProperty(PropYPosition, SoType.Number, DocuSign.Properties.SoProps.TabPropYPosition, string.Empty);
            svcObj.AddProperty(PropValidationMessage, SoType.Text, DocuSign.Properties.SoProps.TabPropValidationMessage, string.Empty);
            svcObj.AddProperty(PropValidationPattern, SoType.Text, DocuSign.Properties.SoProps.TabPropValidationPattern, string.Empty);
            svcObj.AddProperty(PropValue, SoType.Text, DocuSign.Properties.SoProps.TabPropValue, string.Empty);
            svcObj.AddProperty(PropWidth, SoType.Text, DocuSign.Properties.SoProps.TabPropWidth, string.Empty);
        }

        /// <summary>
        /// Get the Return Properties for a given method.
        /// </summary>
        /// <param name="svcObj">The Service Object.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>Returns the return properties.</returns>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            // Starts empty, so a method name that matches no case gets an empty return list rather
            // than null.
            ReturnProperties returnProperties = new ReturnProperties();
            switch (methodName)
            {
                // Both create methods return only the ID, which CreateTabControl fills from the
                // value DsClient.CreateTab returns.
                case MethodCreate:
                case MethodCreateAnchored:
                    returnProperties.Add(svcObj.Properties[PropId]);
                    break;
                // These nine columns are exactly the ones ExecuteList writes for each tab, so the
                // list here and the SetValue calls there must be changed together.
                case MethodList:
                    returnProperties.Add(svcObj.Properties[PropType]);
                    returnProperties.Add(svcObj.Properties[PropId]);
                    returnProperties.Add(svcObj.Properties[PropRecipientId]);
                    returnProperties.Add(svcObj.Properties[PropDocumentId]);
                    returnProperties.Add(svcObj.Properties[PropLabel]);
                    returnProperties.Add(svcObj.Properties[PropPageNumber]);
                    returnProperties.Add(svcObj.Properties[PropAnchorString]);
                    returnProperties.Add(svcObj.Properties[PropXPosition]);
                    returnProperties.Add(svcObj.Properties[PropYPosition]);
                    break;
                // The same columns as List except ID, which Load already receives as an input.
                // ExecuteLoad still writes all nine values into its row.
                case MethodLoad:
                    returnProperties.Add(svcObj.Properties[PropType]);
                    returnProperties.Add(svcObj.Properties[PropRecipientId]);
                    returnProperties.Add(svcObj.Properties[PropDocumentId]);
                    returnProperties.Add(svcObj.Properties[PropLabel]);
                    returnProperties.Add(svcObj.Properties[PropPageNumber]);
                    returnProperties.Add(svcObj.Properties[PropAnchorString]);
                    returnProperties.Add(svcObj.Properties[PropXPosition]);
                    returnProperties.Add(svcObj.Properties[PropYPosition]);
                    break;
            }

            return returnProperties;
        }

        /// <summary>
        /// Get the Input properties for a given method.
        /// </summary>
        /// <param name="svcObj">The Service Object.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>Returns the input properties.</returns>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            // Every method starts with envelope and recipient as inputs; the two switch statements
            // then add per-method properties.
            InputProperties inputProperties = null;

            inputProperties = new InputProperties();
            inputProperties.Add(svcObj.Properties[PropEnvelopeId]);
            inputProperties.Add(svcObj.Properties[PropRecipientId]);
            // The first switch adds what is common to each method family. Load adds only ID.
            // Create and CreateAnchored share 30 tab-detail properties, from DocumentID through
            // ValidationPattern. List falls through and keeps just the two shared inputs.
            switch (methodName)
            {
                case MethodLoad:
                    inputProperties.Add(svcObj.Properties[PropId]);
                    break;
                case MethodCreate:
                case MethodCreateAnchored:
                    inputProperties.Add(svcObj.Properties[PropDocumentId]);
                    inputProperties.Add(svcObj.Properties[PropType]);
                    inputProperties.Add(svcObj.Properties[PropLabel]);
                    inputProperties.Add(svcObj.Properties[PropBold]);
                    inputProperties.Add(svcObj.Properties[PropButtonText]);
                    inputProperties.Add(svcObj.Properties[PropConcealValueOnDocument]);
                    inputProperties.Add(svcObj.Properties[PropConditionalParentLabel]);
                    inputProperties.Add(svcObj.Properties[PropConditionalParentValue]);
                    inputProperties.Add(svcObj.Properties[PropDisableAutoSize]);
                    inputProperties.Add(svcObj.Properties[PropFont]);
                    inputProperties.Add(svcObj.Properties[PropFontColor]);
                    inputProperties.Add(svcObj.Properties[PropFontSize]);
                    inputProperties.Add(svcObj.Properties[PropHeight]);
                    inputProperties.Add(svcObj.Properties[PropIsPaymentAmount]);
                    inputProperties.Add(svcObj.Properties[PropItalic]);
                    inputProperties.Add(svcObj.Properties[PropLocked]);
                    inputProperties.Add(svcObj.Properties[PropName]);
                    inputProperties.Add(svcObj.Properties[PropOptional]);
                    inputProperties.Add(svcObj.Properties[PropRequired]);
                    inputProperties.Add(svcObj.Properties[PropRequireInitialOnSharedChange]);
                    inputProperties.Add(svcObj.Properties[PropScaleValue]);
                    inputProperties.Add(svcObj.Properties[PropSelected]);
                    inputProperties.Add(svcObj.Properties[PropShared]);
                    inputProperties.Add(svcObj.Properties[PropTemplateLocked]);
                    inputProperties.Add(svcObj.Properties[PropTemplateRequired]);
                    inputProperties.Add(svcObj.Properties[PropValue]);
                    inputProperties.Add(svcObj.Properties[PropWidth]);
                    inputProperties.Add(svcObj.Properties[PropUnderline]);
                    inputProperties.Add(svcObj.Properties[PropValidationMessage]);
                    inputProperties.Add(svcObj.Properties[PropValidationPattern]);
                    break;
            }

            // The second switch adds only the positioning properties, split by method. Create gets
            // fixed X/Y/PageNumber, making 2 + 30 + 3 = 35 inputs. CreateAnchored gets the five
            // anchor properties, making 2 + 30 + 5 = 37 inputs. PopulateTabControl reads exactly
            // one of these two groups, chosen by method name.
            switch (methodName)
            {
                case MethodCreate:
                    inputProperties.Add(svcObj.Properties[PropXPosition]);
                    inputProperties.Add(svcObj.Properties[PropYPosition]);
                    inputProperties.Add(svcObj.Properties[PropPageNumber]);
                    break;
                case MethodCreateAnchored:
                    inputProperties.Add(svcObj.Properties[PropAnchorString]);
                    inputProperties.Add(svcObj.Properties[PropAnchorXOffset]);
                    inputProperties.Add(svcObj.Properties[PropAnchorYOffset]);
                    inputProperties.Add(svcObj.Properties[PropAnchorIgnoreIfNotPresent]);
                    inputProperties.Add(svcObj.Properties[PropAnchorUnits]);
                    break;
            }

            return inputProperties;
        }

        /// <summary>
        /// Get the Method Parameters for a given method.
        /// </summary>
        /// <param name="methodName">The method name.</param>
        /// <returns>Returns the method parameters.</returns>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            // The method name is ignored and an empty collection is returned, so no method
            // declares parameters. Every value reaches the code through properties.
            return new MethodParameters();
        }

        /// <summary>
        /// Get the Required Properties for a given method.
        /// </summary>
        /// <param name="svcObj">The Service Object.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>Returns the required properties.</returns>
        private static Validation GetRequiredProperties(
            ServiceObject svcObj,
            string methodName)
        {
            // Envelope and recipient are required by all four methods. The switch adds the rest:
            // Create requires 8 properties, CreateAnchored 6, Load 3 and List only the shared 2.
            RequiredProperties required = new RequiredProperties();

            Validation validation = new Validation();

            required.Add(svcObj.Properties[PropEnvelopeId]);
            required.Add(svcObj.Properties[PropRecipientId]);

            switch (methodName)
            {
                // For example, a Create call must carry EnvelopeID, RecipientID, DocumentID,
                // TabLabel, PageNumber, XPosition, YPosition and Type. These match the values
                // PopulateTabControl and CreateTabControl read with the flag argument set to true
                // on this path.
                case MethodCreate:
                    required.Add(svcObj.Properties[PropDocumentId]);
                    required.Add(svcObj.Properties[PropLabel]);
                    required.Add(svcObj.Properties[PropPageNumber]);
                    required.Add(svcObj.Properties[PropXPosition]);
                    required.Add(svcObj.Properties[PropYPosition]);
                    required.Add(svcObj.Properties[PropType]);
                    break;
                // Anchored creation requires AnchorString instead of page and coordinates.
                // AnchorXOffset, AnchorYOffset, AnchorUnits and AnchorIgnoreIfNotPresent stay
                // optional, and PopulateTabControl reads them with the flag set to false.
                case MethodCreateAnchored:
                    required.Add(svcObj.Properties[PropDocumentId]);
                    required.Add(svcObj.Properties[PropLabel]);
                    required.Add(svcObj.Properties[PropAnchorString]);
                    required.Add(svcObj.Properties[PropType]);
                    break;
                // Load additionally requires the tab ID, which ExecuteLoad uses to pick a single
                // tab from the fetched list.
                case MethodLoad:
                    required.Add(svcObj.Properties[PropId]);
                    break;
            }

            // The required set is wrapped in a Validation object because that is the type the
            // Method.Validation property takes.
            validation.RequiredProperties = required;
            return validation;
        }

        #endregion 

        #region Method Implementations

        /// <summary>
        /// Executes the Service Object method.
        /// </summary>
        /// <returns>The execute result.</returns>
        public override DataTable Execute()
        {
            // Dispatches on the name of the method being called. Create and CreateAnchored share
            // one implementation, which branches on the name again inside PopulateTabControl. A
            // name matching no case leaves ResultTable untouched.
            switch (this.ServiceMethodName)
            {
                case MethodCreate:
                case MethodCreateAnchored:
                    this.CreateTabControl();
                    break;
                case MethodList:
                    this.ExecuteList();
                    break;
                case MethodLoad:
                    this.ExecuteLoad();
                    break;
            }

            // Each branch adds its rows straight into ResultTable, the same table returned here;
            // the helpers themselves return nothing.
            return this.ResultTable;
        }

        /// <summary>
        /// Executes the load method.
        /// </summary>
        private void ExecuteLoad()
        {
            // All three lookups pass true, matching the three properties GetRequiredProperties
            // marks as required for Load. The recipient is read as an int here, as in ExecuteList,
            // while PopulateTabControl reads it as a string.
            var envelopeId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            var tabId = this.Properties.TryGetValue<string>(PropId, true);
            var recipientId = this.Properties.TryGetValue<int>(PropRecipientId, true);

            // Load has no single-tab fetch; it fetches every tab for the envelope and recipient
            // and filters on the client side.
            var tabs = this.DsClient.GetTabs(envelopeId, recipientId);

            // A null result from GetTabs ends the call with no row added, so the caller sees an
            // empty result rather than an error.
            if (tabs == null)
            {
                return;
            }

            // The match uses C# string equality, which is ordinal and case-sensitive. If more than
            // one tab carries the same ID, the first in the returned order wins.
            var tab = tabs.FirstOrDefault(prop => prop.TabId == tabId);

            // An unknown tab ID likewise returns without adding a row.
            if (tab == null)
            {
                return;
            }

            // The nine SetValue calls below are the same, in the same order, as those in
            // ExecuteList. Type is written as the enum member's name through ToString, so it
            // round-trips with the Enum.Parse in CreateTabControl.
            var row = this.ResultTable.NewRow();

            row.SetValue(PropType, tab.Type.ToString());
            row.SetValue(PropId, tab.TabId);
            row.SetValue(PropRecipientId, tab.RecipientId);
            row.SetValue(PropDocumentId, tab.DocumentId);
            row.SetValue(PropLabel, tab.Label);
            row.SetValue(PropAnchorString, tab.AnchorString);
            row.SetValue(PropPageNumber, tab.PageNumber);
            row.SetValue(PropXPosition, tab.XPosition);
            row.SetValue(PropYPosition, tab.YPosition);
            this.ResultTable.Rows.Add(row);
        }

        /// <summary>
        /// Executes the list method.
        /// </summary>
        private void ExecuteList()
        {
            // These are the two properties GetRequiredProperties marks as required for List.
            var envelopeId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            var recipientId = this.Properties.TryGetValue<int>(PropRecipientId, true);

            // Unlike ExecuteLoad, this path does not check the result for null before enumerating
            // it.
            var tabs = this.DsClient.GetTabs(envelopeId, recipientId);

            // Each tab becomes one row. A recipient with no tabs yields zero rows.
            foreach (var tab in tabs)
            {
                var row = this.ResultTable.NewRow();
                row.SetValue(PropType, tab.Type.ToString());
                row.SetValue(PropId, tab.TabId);
                row.SetValue(PropRecipientId, tab.RecipientId);
                row.SetValue(PropDocumentId, tab.DocumentId);
                row.SetValue(PropLabel, tab.Label);
                row.SetValue(PropAnchorString, tab.AnchorString);
                row.SetValue(PropPageNumber, tab.PageNumber);
                row.SetValue(PropXPosition, tab.XPosition);
                row.SetValue(PropYPosition, tab.YPosition);
                this.ResultTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Creates a tab based on the input properties.
        /// </summary>
        public void CreateTabControl()
        {
            // Enum.Parse throws ArgumentException when the string names no TabType member, and it
            // is case-sensitive by default: "Text" parses but "text" fails. A numeric string is
            // accepted as the underlying value. The parsed value both selects the builder below
            // and is passed on to CreateTab.
            var type = (TabType)Enum.Parse(typeof(TabType), this.Properties.TryGetValue<string>(PropType, true));
            var envelopeId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            var documentId = this.Properties.TryGetValue<int>(PropDocumentId, true);

            // Stays null if the parsed type has no case in the switch. Otherwise it ends up
            // holding the subclass built for that type.
            TabControl tab = null;

            // Each builder creates its own tab subclass and fills it from the input properties
            // through one of the Populate helpers. It then reads only the extra fields that
            // subclass has, so input properties irrelevant to the chosen type are never read.
            switch (type)
            {
                case TabType.Approve:
                    tab = this.CreateApproveTab();
                    break;
                case TabType.Checkbox:
                    tab = this.CreateCheckboxTab();
                    break;
                case TabType.Company:
                    tab = this.CreateCompanyTab();
                    break;
                case TabType.Date:
                    tab = this.CreateDateTab();
                    break;
                case TabType.DateSigned:
                    tab = this.CreateDateSignedTab();
                    break;
                case TabType.Decline:
                    tab = this.CreateDeclineTab();
                    break;
                case TabType.Email:
                    tab = this.CreateEmailTab();
                    break;
                case TabType.EmailAddress:
                    tab = this.CreateEmailAddressTab();
                    break;
                case TabType.FirstName:
                    tab = this.CreateFirstNameTab();
                    break;
                case TabType.FullName:
                    tab = this.CreateFullNameTab();
                    break;
                case TabType.InitialHere:
                    tab = this.CreateInitialHereTab();
                    break;
                case TabType.LastName:
                    tab = this.CreateLastNameTab();
                    break;
                case TabType.Note:
                    tab = this.CreateNoteTab();
                    break;
                case TabType.Number:
                    tab = this.CreateNumberTab();
                    break;
                case TabType.SSN:
                    tab = this.CreateSsnTab();
                    break;
                case TabType.SignHere:
                    tab = this.CreateSignHereTab();
                    break;
                case TabType.SignerAttachment:
                    tab = this.CreateSignerAttachmentTab();
                    break;
                case TabType.Text:
                    tab = this.CreateTextTab();
                    break;
                case TabType.Title:
                    tab = this.CreateTitleTab();
                    break;
                case TabType.Zip:
                    tab = this.CreateZipTab();
                    break;
            }

            // The recipient passed here is the string PopulateTabControl stored on the tab, not a
            // fresh read of the property. The returned ID is the only value this method sends
            // back.
            var tabId = this.DsClient.CreateTab(envelopeId, tab.RecipientId, tab, type);

            // SetValue returns the row it was called on, so the ID can be set on the new row in a
            // single expression before the row is added.
            var row = this.ResultTable.NewRow().SetValue(PropId, tabId);

            this.ResultTable.Rows.Add(row);
        }

        /// <summary>
        /// Populates the tab control base values from the input properties.
        /// </summary>
        /// <param name="control">The tab control to populate.</param>
        private void PopulateTabControl(TabControl control)
        {
            // Every create path runs through here, whatever the chain of Populate calls above it.
            // DocumentID and RecipientID are read as strings for the tab, although both are read
            // as int elsewhere in this class.
            control.DocumentId = this.Properties.TryGetValue<string>(PropDocumentId, true);
            control.Label = this.Properties.TryGetValue<string>(PropLabel, true);
            control.RecipientId = this.Properties.TryGetValue<string>(PropRecipientId, true);
            
            // CreateAnchored positions the tab by searching for AnchorString in the document. Only
            // AnchorString is read with the flag set to true; the units, the offsets and
            // AnchorIgnoreIfNotPresent are read with false, in line with their optional status in
            // validation.
            if (this.ServiceMethodName == MethodCreateAnchored)
            {
                control.AnchorIgnoreIfNotPresent = this.Properties.TryGetValue<bool>(PropAnchorIgnoreIfNotPresent, false);
                control.AnchorString = this.Properties.TryGetValue<string>(PropAnchorString, true);
                control.AnchorUnits = this.Properties.TryGetValue<string>(PropAnchorUnits, false);
                control.AnchorXOffSet = this.Properties.TryGetValue<int>(PropAnchorXOffset, false);
                control.AnchorYOffSet = this.Properties.TryGetValue<int>(PropAnchorYOffset, false);
            }
            else
            {
                // Plain Create positions the tab absolutely. For example, PageNumber 1, XPosition
                // 100 and YPosition 200 place it at those coordinates on the first page. None of
                // the anchor properties are read on this branch, even if the caller supplied them.
                control.PageNumber = this.Properties.TryGetValue<int>(PropPageNumber, true);
                control.XPosition = this.Properties.TryGetValue<int>(PropXPosition, true);
                control.YPosition = this.Properties.TryGetValue<int>(PropYPosition, true);
            }
        }

        /// <summary>
        /// Populate a conditional tab.
        /// </summary>
        /// <param name="tab">The tab to populate.</param>
        private void PopulateConditionalTab(ConditionalTab tab)
        {
            // The general layer is filled first and the conditional-parent fields after it. Each
            // Populate helper below follows the same order, calling the next more general helper
            // before adding its own fields.
            this.PopulateTabControl(tab);
            tab.ConditionalParentLabel = this.Properties.TryGetValue<string>(PropConditionalParentLabel, false);
            tab.ConditionalParentValue = this.Properties.TryGetValue<string>(PropConditionalParentValue, false);
        }

        /// <summary>
        /// Populate a template tab.
        /// </summary>
        /// <param name="tab">The tab to populate.</param>
        private void PopulateTemplateTab(TemplateTab tab)
        {
            // Adds the two template flags on top of the conditional and base fields.
            // CreateSignerAttachmentTab enters the chain here, so signer attachments get no
            // styling or name.
            this.PopulateConditionalTab(tab);
            tab.TemplateLocked = this.Properties.TryGetValue<bool>(PropTemplateLocked, false);
            tab.TemplateRequired = this.Properties.TryGetValue<bool>(PropTemplateRequired, false);
        }

        /// <summary>
        /// Populate a styled tab.
        /// </summary>
        /// <param name="tab">The tab to populate.</param>
        private void PopulateStyledTab(StyledTab tab)
        {
            // Adds font, size, colour, bold and underline. Approve and Decline tabs enter the
            // chain here, so they carry styling but no Name.
            this.PopulateTemplateTab(tab);
            tab.Bold = this.Properties.TryGetValue<bool>(PropBold, false);
            tab.Font = this.Properties.TryGetValue<string>(PropFont, false);
            tab.FontColor = this.Properties.TryGetValue<string>(PropFontColor, false);
            tab.FontSize = this.Properties.TryGetValue<int>(PropFontSize, false);
            tab.Underline = this.Properties.TryGetValue<bool>(PropUnderline, false);
        }

        /// <summary>
        /// Populate a named tab.
        /// </summary>
        /// <param name="tab">The tab to populate.</param>
        private void PopulateNamedTab(NamedTab tab)
        {
            // The top of the chain: one call fills the base, conditional, template, styled and
            // named layers in that order, then sets Name. Most builders below start here.
            this.PopulateStyledTab(tab);
            tab.Name = this.Properties.TryGetValue<string>(PropName, false);
        }

        /// <summary>
        /// Create an approval tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private ApproveTab CreateApproveTab()
        {
            // Approve and Decline are built the same way: styled fields plus button text, height
            // and width, with no Name.
            ApproveTab approveigTab = new ApproveTab();
            this.PopulateStyledTab(approveigTab);
            approveigTab.ButtonText = this.Properties.TryGetValue<string>(PropButtonText, false);
            approveigTab.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            approveigTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return approveigTab;
        }

        /// <summary>
        /// Create a checkbox tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private CheckboxTab CreateCheckboxTab()
        {
            // Besides the named fields, a checkbox reads only its three flags: the initial
            // requirement on shared change, Selected and Shared. Value is never read for this
            // type.
            CheckboxTab checkboxTab = new CheckboxTab();
            this.PopulateNamedTab(checkboxTab);
            checkboxTab.RequireInitialOnSharedTabChange = this.Properties.TryGetValue<bool>(PropRequireInitialOnSharedChange, false);
            checkboxTab.Selected = this.Properties.TryGetValue<bool>(PropSelected, false);
            checkboxTab.Shared = this.Properties.TryGetValue<bool>(PropShared, false);
            return checkboxTab;
        }

        /// <summary>
        /// Create a company tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private CompanyTab CreateCompanyTab()
        {
            // Company, Email and Number tabs read overlapping field sets. Only Email and Number
            // also read Height and the initial requirement on shared change.
            CompanyTab companyTab = new CompanyTab();
            this.PopulateNamedTab(companyTab);
            companyTab.ConcealValueOnDocument = this.Properties.TryGetValue<bool>(PropConcealValueOnDocument, false);
            companyTab.DisableAutoSize = this.Properties.TryGetValue<bool>(PropDisableAutoSize, false);
            companyTab.Locked = this.Properties.TryGetValue<bool>(PropLocked, false);
            companyTab.Required = this.Properties.TryGetValue<bool>(PropRequired, false);
            companyTab.Value = this.Properties.TryGetValue<string>(PropValue, false);
            companyTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return companyTab;
        }

        /// <summary>
        /// Create a date signed tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private DateSignedTab CreateDateSignedTab()
        {
            // The Value property is read as a DateTime for both date tab types, while every other
            // builder reads it as a string.
            DateSignedTab dateSignedTab = new DateSignedTab();
            this.PopulateNamedTab(dateSignedTab);
            dateSignedTab.Value = this.Properties.TryGetValue<DateTime>(PropValue, false);
            return dateSignedTab;
        }

        /// <summary>
        /// Create a date tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private DateTab CreateDateTab()
        {
            DateTab dateTab = new DateTab();
            this.PopulateNamedTab(dateTab);
            dateTab.Value = this.Properties.TryGetValue<DateTime>(PropValue, false);
            return dateTab;
        }

        /// <summary>
        /// Create a decline tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private DeclineTab CreateDeclineTab()
        {
            // The same fields as CreateApproveTab, applied to a decline tab.
            DeclineTab declineTab = new DeclineTab();
            this.PopulateStyledTab(declineTab);
            declineTab.ButtonText = this.Properties.TryGetValue<string>(PropButtonText, false);
            declineTab.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            declineTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return declineTab;
        }

        /// <summary>
        /// Create a email tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private EmailTab CreateEmailTab()
        {
            EmailTab emailTab = new EmailTab();
            this.PopulateNamedTab(emailTab);
            emailTab.ConcealValueOnDocument = this.Properties.TryGetValue<bool>(PropConcealValueOnDocument, false);
            emailTab.DisableAutoSize = this.Properties.TryGetValue<bool>(PropDisableAutoSize, false);
            emailTab.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            emailTab.Locked = this.Properties.TryGetValue<bool>(PropLocked, false);
            emailTab.RequireInitialOnSharedTabChange = this.Properties.TryGetValue<bool>(PropRequireInitialOnSharedChange, false);
            emailTab.Required = this.Properties.TryGetValue<bool>(PropRequired, false);
            emailTab.Value = this.Properties.TryGetValue<string>(PropValue, false);
            emailTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return emailTab;
        }

        /// <summary>
        /// Create a email address tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private EmailAddressTab CreateEmailAddressTab()
        {
            // EmailAddress, FirstName, FullName and LastName tabs take only what PopulateNamedTab
            // fills, so inputs such as Value, Locked or Width are not read for them.
            EmailAddressTab tab = new EmailAddressTab();
            this.PopulateNamedTab(tab);
            return tab;
        }

        /// <summary>
        /// Create a first name tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private FirstNameTab CreateFirstNameTab()
        {
            FirstNameTab tab = new FirstNameTab();
            this.PopulateNamedTab(tab);
            return tab;
        }

        /// <summary>
        /// Create a full name tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private FullNameTab CreateFullNameTab()
        {
            FullNameTab tab = new FullNameTab();
            this.PopulateNamedTab(tab);
            return tab;
        }

        /// <summary>
        /// Create a initial here tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private InitialHereTab CreateInitialHereTab()
        {
            // InitialHere and SignHere tabs are built the same way: the named fields plus Optional
            // and ScaleValue, with ScaleValue read as an int.
            InitialHereTab initialHereTab = new InitialHereTab();
            this.PopulateNamedTab(initialHereTab);
            initialHereTab.Optional = this.Properties.TryGetValue<bool>(PropOptional, false);
            initialHereTab.ScaleValue = this.Properties.TryGetValue<int>(PropScaleValue, false);
            return initialHereTab;
        }

        /// <summary>
        /// Create a last name tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private LastNameTab CreateLastNameTab()
        {
            LastNameTab tab = new LastNameTab();
            this.PopulateNamedTab(tab);
            return tab;
        }

        /// <summary>
        /// Create a note tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private NoteTab CreateNoteTab()
        {
            // A note tab reads size, Shared and Value, but none of the locked, required or
            // validation flags.
            NoteTab noteTab = new NoteTab();
            this.PopulateNamedTab(noteTab);
            noteTab.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            noteTab.Shared = this.Properties.TryGetValue<bool>(PropShared, false);
            noteTab.Value = this.Properties.TryGetValue<string>(PropValue, false);
            noteTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return noteTab;
        }

        /// <summary>
        /// Create a number tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private NumberTab CreateNumberTab()
        {
            NumberTab numberTab = new NumberTab();
            this.PopulateNamedTab(numberTab);
            numberTab.ConcealValueOnDocument = this.Properties.TryGetValue<bool>(PropConcealValueOnDocument, false);
            numberTab.DisableAutoSize = this.Properties.TryGetValue<bool>(PropDisableAutoSize, false);
            numberTab.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            numberTab.Locked = this.Properties.TryGetValue<bool>(PropLocked, false);
            numberTab.RequireInitialOnSharedTabChange = this.Properties.TryGetValue<bool>(PropRequireInitialOnSharedChange, false);
            numberTab.Required = this.Properties.TryGetValue<bool>(PropRequired, false);
            numberTab.Value = this.Properties.TryGetValue<string>(PropValue, false);
            numberTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return numberTab;
        }

        /// <summary>
        /// Create a sign here tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private SignHereTab CreateSignHereTab()
        {
            SignHereTab signHereTab = new SignHereTab();
            this.PopulateNamedTab(signHereTab);
            signHereTab.Optional = this.Properties.TryGetValue<bool>(PropOptional, false);
            signHereTab.ScaleValue = this.Properties.TryGetValue<int>(PropScaleValue, false);
            return signHereTab;
        }

        /// <summary>
        /// Create a signer attachment tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private SignerAttachmentTab CreateSignerAttachmentTab()
        {
            // Enters the chain at PopulateTemplateTab, so font, bold, underline and Name are
            // skipped even when supplied. It then sets both the Optional and Required flags.
            SignerAttachmentTab signerAttachment = new SignerAttachmentTab();
            this.PopulateTemplateTab(signerAttachment);
            signerAttachment.Optional = this.Properties.TryGetValue<bool>(PropOptional, false);
            signerAttachment.Required = this.Properties.TryGetValue<bool>(PropRequired, false);
            return signerAttachment;
        }

        /// <summary>
        /// Create a ssn tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private SSNTab CreateSsnTab()
        {
            // The SSN tab sets RequireInitialOnSharedChange, while Email, Number and Checkbox tabs
            // set RequireInitialOnSharedTabChange. Both are fed from the same input property.
            SSNTab ssnTab = new SSNTab();
            this.PopulateNamedTab(ssnTab);
            ssnTab.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            ssnTab.Shared = this.Properties.TryGetValue<bool>(PropShared, false);
            ssnTab.Value = this.Properties.TryGetValue<string>(PropValue, false);
            ssnTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            ssnTab.Locked = this.Properties.TryGetValue<bool>(PropLocked, false);
            ssnTab.RequireInitialOnSharedChange = this.Properties.TryGetValue<bool>(PropRequireInitialOnSharedChange, false);
            return ssnTab;
        }

        /// <summary>
        /// Create a text tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private TextTab CreateTextTab()
        {
            // The text tab reads the widest set of fields. It is the only builder that reads
            // IsPaymentAmount and the validation message and pattern.
            TextTab textTab = new TextTab();
            this.PopulateNamedTab(textTab);
            textTab.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            textTab.Locked = this.Properties.TryGetValue<bool>(PropLocked, false);
            textTab.Required = this.Properties.TryGetValue<bool>(PropRequired, false);
            textTab.IsPaymentAmount = this.Properties.TryGetValue<bool>(PropIsPaymentAmount, false);
            textTab.RequireInitialOnSharedChange = this.Properties.TryGetValue<bool>(PropRequireInitialOnSharedChange, false);
            textTab.ValidationMessage = this.Properties.TryGetValue<string>(PropValidationMessage, false);
            // The pattern is copied as given; nothing in this code checks its syntax before it is
            // sent.
            textTab.ValidationPAttern = this.Properties.TryGetValue<string>(PropValidationPattern, false);
            textTab.Shared = this.Properties.TryGetValue<bool>(PropShared, false);
            textTab.Value = this.Properties.TryGetValue<string>(PropValue, false);
            textTab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return textTab;
        }

        /// <summary>
        /// Create a title tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private TitleTab CreateTitleTab()
        {
            TitleTab tab = new TitleTab();
            this.PopulateNamedTab(tab);
            tab.Locked = this.Properties.TryGetValue<bool>(PropLocked, false);
            tab.Required = this.Properties.TryGetValue<bool>(PropRequired, false);
            tab.Value = this.Properties.TryGetValue<string>(PropValue, false);
            tab.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return tab;
        }

        /// <summary>
        /// Create a zip tab.
        /// </summary>
        /// <returns>The tab control.</returns>
        private ZipTab CreateZipTab()
        {
            // Zip reads the same size, lock, required, shared and value fields as the text tab,
            // but not the payment or validation fields.
            ZipTab zip = new ZipTab();
            this.PopulateNamedTab(zip);
            zip.Height = this.Properties.TryGetValue<int>(PropHeight, false);
            zip.Locked = this.Properties.TryGetValue<bool>(PropLocked, false);
            zip.Required = this.Properties.TryGetValue<bool>(PropRequired, false);
            zip.RequireInitialOnSharedChange = this.Properties.TryGetValue<bool>(PropRequireInitialOnSharedChange, false);
            zip.Shared = this.Properties.TryGetValue<bool>(PropShared, false);
            zip.Value = this.Properties.TryGetValue<string>(PropValue, false);
            zip.Width = this.Properties.TryGetValue<int>(PropWidth, false);
            return zip;
        }

        #endregion
    }
}
