/*
 * Publishes a SmartObject service object over DocuSign templates with two methods. List returns a
 * summary row for each template, and Load returns one template's details by ID.
 * DescribeServiceObject registers fifteen properties first and then both methods. For each method
 * name, the static helpers choose the inputs, the required properties and the returns by looking
 * up those registered properties. At run time Execute dispatches on ServiceMethodName to
 * ExecuteListTemplates or ExecuteLoad. Each of them calls DsClient and turns the response into
 * rows of ResultTable, whose column names are the Prop constants.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Data.Templates;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SoProps = SourceCode.SmartObjects.Services.DocuSign.Properties.SoProps;
using SsObjects = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SsTypes = SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    /// <summary>
    /// Handles dynamic service object generation, and serving data for the <see cref="TemplateServiceObject"/> object.
    /// </summary>
    internal sealed class TemplateServiceObject : BaseServiceObject
    {
        /// <summary>
        /// The name to be used when constructing so instances of this type
        /// </summary>
        internal static string ServiceObjectName = "Template";

        #region Methods

        /// <summary>
        /// These strings are matched in GetReturnProperties, GetInputProperties,
        /// GetRequiredProperties and Execute, so all four must use the same constants.
        /// </summary>
        private const string MethodList = "List";
        private const string MethodLoad = "Load";

        #endregion

        #region Properties

        /// <summary>
        /// ID is Load's only input and its only required property. List returns it, but Load does
        /// not.
        /// </summary>
        private const string PropId = "ID";
        private const string PropName = "Name";
        private const string PropAllowMarkup = "AllowMarkup";
        private const string PropAuthoritativeCopy = "AuthoritativeCopy";
        private const string PropEnableWetSign = "EnableWetSign";
        private const string PropDescription = "Description";
        private const string PropModifiedBy = "ModifiedBy";
        private const string PropFolderId = "FolderID";
        private const string PropEmailSubject = "EmailSubject";
        private const string PropEmailBlurb = "EmailBlurb";
        private const string PropFolderName = "FolderName";
        private const string PropModifiedOn = "ModifiedOn";
        private const string PropPageCount = "PageCount";
        private const string PropIsShared = "IsShared";
        private const string PropSigningLocation = "SigningLocation";

        #endregion

        public TemplateServiceObject(ServiceSDK.Objects.ServiceObject svcObject, IDsContext settings) : base(svcObject, settings) { }

        /// <summary>
        /// Properties are added before methods because each method helper indexes svcObj.Properties
        /// by name. The "typeName" service property carries this class's full type name.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            var svcObj = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData = { DisplayName = SoProps.TemplateSvcObj, Description = "" }
            };
            svcObj.MetaData.ServiceProperties.Add("typeName", typeof(TemplateServiceObject).FullName);

            AddProperties(svcObj);
            AddMethods(svcObj);
            return svcObj;
        }

        #region Description Methods and Properties

        /// <summary>
        /// List is declared as a List-type method with no inputs. Load is a Read-type method whose
        /// ID input is also marked required.
        /// </summary>
        private static void AddMethods(ServiceObject svcObj)
        {
            var method = new ServiceSDK.Objects.Method(MethodList)
            {
                MetaData = { DisplayName = SoProps.TemplateMethodList },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };

            svcObj.Methods.Create(method);

            method = new ServiceSDK.Objects.Method(MethodLoad)
            {
                MetaData = { DisplayName = SoProps.TemplateMethodLoad },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, MethodLoad),
                MethodParameters = GetMethodParameters(MethodLoad),
                InputProperties = GetInputProperties(svcObj, MethodLoad),
                ReturnProperties = GetReturnProperties(svcObj, MethodLoad)
            };

            svcObj.Methods.Create(method);
        }

        /// <summary>
        /// The SoType for each property follows the data it carries: YesNo for the flags, Memo for
        /// Description, DateTime for ModifiedOn, Number for PageCount, and Text for the rest.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropId, SoType.Text, SoProps.TemplatePropId);

            svcObj.AddProperty(PropName, SoType.Text, SoProps.TemplatePropName);

            svcObj.AddProperty(PropAllowMarkup, SoType.YesNo, SoProps.TemplatePropAllowMarkup);

            svcObj.AddProperty(PropAuthoritativeCopy, SoType.YesNo, SoProps.TemplatePropAuthoritativeCopy);

            svcObj.AddProperty(PropDescription, SoType.Memo, SoProps.TemplatePropDescription);

            svcObj.AddProperty(PropEmailBlurb, SoType.Text, SoProps.TemplatePropEmailBlurb);

            svcObj.AddProperty(PropEmailSubject, SoType.Text, SoProps.TemplatePropEmailSubject);

            svcObj.AddProperty(PropEnableWetSign, SoType.YesNo, SoProps.TemplatePropEnableWetSign);

            svcObj.AddProperty(PropFolderId, SoType.Text, SoProps.TemplatePropFolderId);

            svcObj.AddProperty(PropFolderName, SoType.Text, SoProps.TemplatePropFolderName);

            svcObj.AddProperty(PropModifiedBy, SoType.Text, SoProps.TemplatePropModifiedBy);

            svcObj.AddProperty(PropModifiedOn, SoType.DateTime, SoProps.TemplatePropModifiedOn);

            svcObj.AddProperty(PropPageCount, SoType.Number, SoProps.TemplatePropPageCount);

            svcObj.AddProperty(PropIsShared, SoType.YesNo, SoProps.TemplatePropShared);

            svcObj.AddProperty(PropSigningLocation, SoType.Text, SoProps.TemplatePropSigningLocation);
        }

        /// <summary>
        /// Any method name other than List or Load gets an empty collection.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returns = new ReturnProperties();
            switch (methodName)
            {
                // List declares only four returns: ID, Name, FolderName and SigningLocation.
                case MethodList:

                    returns.Add(svcObj.Properties[PropId]);

                    returns.Add(svcObj.Properties[PropName]);

                    returns.Add(svcObj.Properties[PropFolderName]);

                    returns.Add(svcObj.Properties[PropSigningLocation]);

                    break;

                // Load returns fourteen properties, which is every registered property except ID,
                // the one it takes as input.
                case MethodLoad:

                    returns.Add(svcObj.Properties[PropName]);

                    returns.Add(svcObj.Properties[PropAllowMarkup]);

                    returns.Add(svcObj.Properties[PropAuthoritativeCopy]);

                    returns.Add(svcObj.Properties[PropEnableWetSign]);

                    returns.Add(svcObj.Properties[PropDescription]);

                    returns.Add(svcObj.Properties[PropEmailBlurb]);

                    returns.Add(svcObj.Properties[PropEmailSubject]);

                    returns.Add(svcObj.Properties[PropModifiedBy]);

                    returns.Add(svcObj.Properties[PropFolderId]);

                    returns.Add(svcObj.Properties[PropFolderName]);

                    returns.Add(svcObj.Properties[PropModifiedOn]);

                    returns.Add(svcObj.Properties[PropIsShared]);

                    returns.Add(svcObj.Properties[PropSigningLocation]);

                    returns.Add(svcObj.Properties[PropPageCount]);
                    break;
            }
            return returns;
        }

        /// <summary>
        /// Only Load receives an input, the template ID. List's collection stays empty.
        /// </summary>
        static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var returns = new InputProperties();
            if (methodName == MethodLoad)
            {
                returns.Add(svcObj.Properties[PropId]);
            }
            return returns;
        }

        /// <summary>
        /// Neither method takes method parameters, so the collection is always empty.
        /// </summary>
        static MethodParameters GetMethodParameters(string methodName)
        {
            var methodParameters = new MethodParameters();
            return methodParameters;
        }

        /// <summary>
        /// Load marks ID as required. List's validation holds an empty set of required properties.
        /// </summary>
        private static SsObjects.Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProperties = new RequiredProperties();

            var valid = new SsObjects.Validation();

            if (methodName == MethodLoad)
            {
                requiredProperties.Add(svcObj.Properties[PropId]);
            }

            valid.RequiredProperties = requiredProperties;

            return valid;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// An unknown method name leaves ResultTable as it was and returns it.
        /// </summary>
        public override DataTable Execute()
        {
            switch (ServiceMethodName)
            {
                case MethodList:
                    ExecuteListTemplates();
                    break;
                case MethodLoad:
                    ExecuteLoad();
                    break;
            }
            return ResultTable;
        }

        /// <summary>
        /// Reads the ID from the property values and loads that single template through DsClient.
        /// Its fields are then copied into exactly one row. Most values come from
        /// EnvelopeTemplateDefinition, while AllowMarkup, AuthoritativeCopy, the email fields,
        /// EnableWetSign and SigningLocation come from the template itself.
        /// </summary>
        private void ExecuteLoad()
        {
            var templateId = Properties.TryGetValue<string>(PropId, true);
            var template = DsClient.LoadTemplate(templateId);

            var dr = ResultTable.NewRow();
            dr.SetValue(PropName, template.EnvelopeTemplateDefinition.Name);
            dr.SetValue(PropAllowMarkup, template.AllowMarkup);
            dr.SetValue(PropAuthoritativeCopy, template.AuthoritativeCopy);
            dr.SetValue(PropDescription, template.EnvelopeTemplateDefinition.Description);
            dr.SetValue(PropEmailSubject, template.EmailSubject);
            dr.SetValue(PropEmailBlurb, template.EmailBlurb);
            dr.SetValue(PropEnableWetSign, template.EnableWetSign);
            dr.SetValue(PropFolderId, template.EnvelopeTemplateDefinition.FolderId);
            dr.SetValue(PropFolderName, template.EnvelopeTemplateDefinition.FolderName);
            dr.SetValue(PropModifiedOn, template.EnvelopeTemplateDefinition.LastModified);
            // ModifiedBy is filled from the user name of the LastModifiedBy entry, not from the
            // entry itself.
            dr.SetValue(PropModifiedBy, template.EnvelopeTemplateDefinition.LastModifiedBy.UserName);
            dr.SetValue(PropIsShared, template.EnvelopeTemplateDefinition.Shared);
            dr.SetValue(PropPageCount, template.EnvelopeTemplateDefinition.PageCount);
            dr.SetValue(PropSigningLocation, template.SigningLocation);

            ResultTable.Rows.Add(dr);
        }

        /// <summary>
        /// Fetches all template summaries and writes one row per summary, in the order the client
        /// returns them.
        /// </summary>
        private void ExecuteListTemplates()
        {
            var templates = DsClient.GetTemplates();
            // A null response ends the call with no rows, instead of failing on the loop below.
            if (templates == null) return;
            // A null EnvelopeTemplates collection is treated as an empty sequence, which gives
            // zero rows.
            foreach (var template in templates.EnvelopeTemplates ?? Enumerable.Empty<TemplatesInfo.TemplateSummary>())
            {
                var dr = ResultTable.NewRow();
                dr.SetValue(PropId, template.TemplateId);
                dr.SetValue(PropFolderName, template.FolderName);
                dr.SetValue(PropName, template.Name);
                dr.SetValue(PropModifiedOn, template.LastModified);
                dr.SetValue(PropPageCount, template.PageCount);
                dr.SetValue(PropIsShared, template.Shared);
                dr.SetValue(PropSigningLocation, template.SigningLocation);
                ResultTable.Rows.Add(dr);
            }
        }

        #endregion
    }
}
