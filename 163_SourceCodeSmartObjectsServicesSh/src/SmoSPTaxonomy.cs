/*
 * Exposes a SharePoint managed-metadata taxonomy as a service object named "Taxonomy", with
 * fourteen Property definitions and five methods: three List methods over terms and two Read
 * methods for a single term or a term set. CreateServiceObject builds the schema by calling
 * DefineProperties and then DefineMethods, and each method definition reuses this instance's
 * Property fields for its inputs, required properties and returns. At run time Execute dispatches
 * first on the method type and then on the method name to an execute handler. Each handler parses
 * GUIDs and strings from the inputs and calls TaxonomyFunctions with the Context, the locale and,
 * except for GetTerm, the term store id from ContentService.Settings. It then turns the resulting
 * terms or term set into DataTable rows through buildReturnResultTable.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml;
    using SourceCode.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint.Common;

    /// <summary>
    /// The Property definitions are instance fields, so each SmoSPTaxonomy creates its own set and
    /// hands those same objects to the service object it builds and to every method of that object.
    /// </summary>
    public class SmoSPTaxonomy
    {
        /// <summary>
        /// SharePoint client context handed to each TaxonomyFunctions instance that the execute
        /// handlers create.
        /// </summary>
        private SourceCode.SharePoint.Client.Context _context;
        /// <summary>
        /// Source of Settings: Dynamic decides whether methods get a site URL parameter, and
        /// TermStoreId and LocaleId are passed into the taxonomy queries.
        /// </summary>
        private ContentService _contentService;
        /// <summary>
        /// Assigned only by the three-argument constructor; the two-argument constructor leaves it
        /// null.
        /// </summary>
        private ServiceObject _serviceObject;

        /// <summary>
        /// Readable by anyone but settable only within the assembly; the constructors assign it.
        /// </summary>
        public SourceCode.SharePoint.Client.Context Context
        {
            get
            {
                return this._context;
            }

            internal set
            {
                this._context = value;
            }
        }

        public ContentService ContentService
        {
            get
            {
                return this._contentService;
            }

            internal set
            {
                this._contentService = value;
            }
        }

        public SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject ServiceObject
        {
            get
            {
                return this._serviceObject;
            }

            internal set
            {
                this._serviceObject = value;
            }
        }

        /// <summary>
        /// The Name given to each Property here is also the key that the handlers read through
        /// GetPropertyValue and the column name that createTableRowForFields writes, so renaming
        /// one means renaming all three.
        /// </summary>
        private Property _termId = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "TermId", "System.Guid", SoType.Guid, new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                    Resources.TermId, string.Empty));

        private Property _termSetId = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "TermSetId", "System.Guid", SoType.Guid,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.TermSetId, string.Empty));

        private Property _label = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
            "Label", "System.String", SoType.Text,
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                    Resources.Label, string.Empty));

        private Property _defaultTerm = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "DefaultTerm", "System.Boolean", SoType.YesNo,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.DefaultTerm, string.Empty));

        private Property _hasChildTerms = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "HasChildTerms", "System.Boolean", SoType.YesNo,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.HasChildTerms, string.Empty));

        /// <summary>
        /// ParentTermId is declared as text, while TermId and TermSetId are Guid properties; the
        /// handlers parse the text back into a Guid before querying.
        /// </summary>
        private Property _parentTermId = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "ParentTermId", "System.String", SoType.Text,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.ParentTermId, string.Empty));

        private Property _parentTermLabel = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "ParentTermLabel", "System.String", SoType.Text,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.ParentTermLabel, string.Empty));

        private Property _path = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "Path", "System.String", SoType.Text,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.Path, string.Empty));

        private Property _name = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "Name", "System.String", SoType.Text,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.Name, string.Empty));

        private Property _description = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
                "Description", "System.String", SoType.Memo,
                    new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                        Resources.Description, string.Empty));

        private Property _submissionPolicy =
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
            "SubmissionPolicy", "System.String", SoType.Text,
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                    Resources.label_SubmissionPolicy, string.Empty));

        /// <summary>
        /// The property is named "Tagging", which is the column that createTableRowForFields fills
        /// from TermSet.AvailableForTagging.
        /// </summary>
        private Property _availalbleForTagging =
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
            "Tagging", "System.String", SoType.YesNo,
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                    Resources.label_AvailableForTagging, string.Empty));

        private Property _contact = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
            "Contact", "System.String", SoType.Text,
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                    Resources.label_Contact, string.Empty));

        /// <summary>
        /// Numeric property; the queries take their locale from ContentService.Settings.LocaleId
        /// rather than from an input.
        /// </summary>
        private Property _localeId =
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property(
            "LocaleId", "System.Int32", SoType.Number,
                new SourceCode.SmartObjects.Services.ServiceSDK.Objects.MetaData(
                    Resources.LocaleId, string.Empty));

        /// <summary>
        /// Leaves ServiceObject null.
        /// </summary>
        public SmoSPTaxonomy(ContentService broker, Context context)
        {
            this.ContentService = broker;
            this.Context = context;
        }

        /// <summary>
        /// Same as the two-argument constructor, but also stores the given service object.
        /// </summary>
        public SmoSPTaxonomy(
            ContentService broker, Context context,
                ServiceSDK.Objects.ServiceObject svcObject)
        {
            this.ContentService = broker;
            this.Context = context;
            this.ServiceObject = svcObject;
        }

        /// <summary>
        /// Returns a new, empty "Taxonomy" element owned by schema; XmlDocument.CreateElement does
        /// not insert it, so the caller must append it where it belongs.
        /// </summary>
        public XmlElement DiscoverSchema(XmlDocument schema)
        {
            return schema.CreateElement("Taxonomy");
        }

        /// <summary>
        /// Builds the service object in this order: name and metadata, then every property, then
        /// the five methods. DefineProperties and DefineMethods are virtual, so a subclass can
        /// change either set.
        /// </summary>
        public SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject
                CreateServiceObject()
        {
            var serviceObject = new
                    SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject();

            serviceObject.Name = "Taxonomy";
            serviceObject.MetaData.DisplayName = Resources.TaxonomyServiceObject_DisplayName;
            serviceObject.MetaData.Description = Resources.TaxonomyServiceObject_Description;
            // The type string is recorded both as a service property here and in
            // serviceObject.Type below.
            serviceObject.MetaData.ServiceProperties.Add("Type", "Taxonomy");
            serviceObject.MetaData.ServiceProperties.Add(
                    "ImageUrl", "_layouts/Images/EMMRoot.png");

            serviceObject.Active = true;
            serviceObject.Type = "Taxonomy";

            this.DefineProperties(serviceObject);
            this.DefineMethods(serviceObject);

            return serviceObject;
        }

        /// <summary>
        /// Registers all fourteen Property fields, a superset of every input and return list that
        /// DefineMethods builds, so each column any method returns is also a property of the
        /// object.
        /// </summary>
        public virtual void DefineProperties(
                SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject svcObj)
        {
            svcObj.Properties.Add(this._termId);
            svcObj.Properties.Add(this._termSetId);
            svcObj.Properties.Add(this._description);
            svcObj.Properties.Add(this._name);
            svcObj.Properties.Add(this._submissionPolicy);
            svcObj.Properties.Add(this._availalbleForTagging);
            svcObj.Properties.Add(this._label);
            svcObj.Properties.Add(this._defaultTerm);
            svcObj.Properties.Add(this._hasChildTerms);
            svcObj.Properties.Add(this._localeId);
            svcObj.Properties.Add(this._parentTermId);
            svcObj.Properties.Add(this._parentTermLabel);
            svcObj.Properties.Add(this._path);
            svcObj.Properties.Add(this._contact);
        }

        /// <summary>
        /// Adds the five methods in a fixed order; each define call builds a fresh Method but
        /// reuses this instance's Property fields.
        /// </summary>
        public virtual void DefineMethods(
                SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject svcObj)
        {
            svcObj.Methods.Add(this.defineGetTermsInTermSetMethod());
            svcObj.Methods.Add(this.defineGetAllTermsInTermSetMethod());
            svcObj.Methods.Add(this.defineGetTermMethod());
            svcObj.Methods.Add(this.defineGetTermsInTermMethod());
            svcObj.Methods.Add(this.defineGetTermSetMethod());
        }

        /// <summary>
        /// Adds the five term-level properties as inputs and, when addParentTerm is true, the three
        /// parent and path properties as well.
        /// </summary>
        private void addInputProperties(
                SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method,
                    bool addParentTerm)
        {
            method.InputProperties.Add(this._termId);
            method.InputProperties.Add(this._termSetId);
            method.InputProperties.Add(this._label);
            method.InputProperties.Add(this._defaultTerm);
            method.InputProperties.Add(this._hasChildTerms);
            if (addParentTerm)
            {
                method.InputProperties.Add(this._parentTermId);
                method.InputProperties.Add(this._parentTermLabel);
                method.InputProperties.Add(this._path);
            }
        }

        /// <summary>
        /// The three parent properties are added together. createTableRowForFields tests only for
        /// ParentTermId and then writes ParentTermLabel and Path too, so a return list holding one
        /// of them needs all three.
        /// </summary>
        private void addReturnProperties(
                SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method,
                    bool addParentTerm)
        {
            method.ReturnProperties.Add(this._termId);
            method.ReturnProperties.Add(this._termSetId);
            method.ReturnProperties.Add(this._label);
            method.ReturnProperties.Add(this._defaultTerm);
            method.ReturnProperties.Add(this._hasChildTerms);
            if (addParentTerm)
            {
                method.ReturnProperties.Add(this._parentTermId);
                method.ReturnProperties.Add(this._parentTermLabel);
                method.ReturnProperties.Add(this._path);
            }
        }

        /// <summary>
        /// Defines GetChildTermsInTermSet as a List method. TermSetId is required, and its inputs
        /// and returns cover only the five term-level properties, with no parent or path columns.
        /// </summary>
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method
                defineGetTermsInTermSetMethod()
        {
            var method = new ServiceSDK.Objects.Method("GetChildTermsInTermSet");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.GetTermsInTermSet;

            // With the Dynamic setting, each method also takes the site URL parameter from
            // ServiceObjectHelper; every define method repeats this same check.
            if (this._contentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.Validation.RequiredProperties.Add(this._termSetId);
            this.addInputProperties(method, false);
            this.addReturnProperties(method, false);

            return method;
        }

        /// <summary>
        /// Like GetChildTermsInTermSet but with the parent and path properties in both inputs and
        /// returns. Only TermSetId is required, so ParentTermId is optional here and its handler
        /// treats an empty value as Guid.Empty.
        /// </summary>
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method
                defineGetAllTermsInTermSetMethod()
        {
            var method = new ServiceSDK.Objects.Method("GetAllChildTermsInTermSet");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.GetAllTermsInTermSet;

            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.Validation.RequiredProperties.Add(this._termSetId);
            this.addInputProperties(method, true);
            this.addReturnProperties(method, true);

            return method;
        }

        /// <summary>
        /// Read method: TermId is both the only input and required, and the returns are the
        /// term-level properties without parent or path.
        /// </summary>
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method
                defineGetTermMethod()
        {
            var method = new ServiceSDK.Objects.Method("GetTerm");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.label_GetTerm;

            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.Validation.RequiredProperties.Add(this._termId);
            method.InputProperties.Add(this._termId);

            this.addReturnProperties(method, false);

            return method;
        }

        /// <summary>
        /// List method that requires both TermSetId and ParentTermId. Its handler parses both
        /// without an empty check, so any value that is not a GUID string makes new Guid throw.
        /// </summary>
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method
                defineGetTermsInTermMethod()
        {
            var method = new ServiceSDK.Objects.Method("GetChildTermsInTerm");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.GetTermsInTerm;

            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.Validation.RequiredProperties.Add(this._termSetId);
            method.Validation.RequiredProperties.Add(this._parentTermId);
            this.addInputProperties(method, true);
            this.addReturnProperties(method, true);

            return method;
        }

        /// <summary>
        /// Read method for the term set itself. It returns term-set columns (name, description,
        /// submission policy, tagging, contact) rather than term columns, which matches the TermSet
        /// overload of createTableRowForFields.
        /// </summary>
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method
                defineGetTermSetMethod()
        {
            var method = new ServiceSDK.Objects.Method("GetTermSet");

            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.label_GetTermSet;

            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.Validation.RequiredProperties.Add(this._termSetId);
            method.InputProperties.Add(this._termSetId);
            method.ReturnProperties.Add(this._termSetId);
            method.ReturnProperties.Add(this._name);
            method.ReturnProperties.Add(this._description);
            method.ReturnProperties.Add(this._submissionPolicy);
            method.ReturnProperties.Add(this._availalbleForTagging);
            method.ReturnProperties.Add(this._contact);

            return method;
        }

        /// <summary>
        /// Entry point at run time: dispatches on method.Type to the list, read or execute helper
        /// and returns that helper's table. A method type that no case matches leaves the result
        /// null.
        /// </summary>
        public DataTable Execute(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.RequiredProperties required,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            try
            {
                DataTable rtnTable = null;
                switch (method.Type)
                {
                    case SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List:
                        rtnTable = this.callListMethod(inputs, returns, method);
                        break;
                    case SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read:
                        rtnTable = this.callReadMethod(inputs, returns, method);
                        break;
                    case SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Execute:
                        rtnTable = this.callExecuteMethod(inputs, returns, method);
                        break;
                }

                return rtnTable;
            }
            catch (Exception ex)
            {
                // Any exception from parsing, TaxonomyFunctions or row building ends up here. It
                // is rethrown as a new Exception whose message is formatted from
                // Resources.error_ExecuteFailed with the class name and the caught exception.
                throw new Exception(
                        string.Format(Resources.error_ExecuteFailed, "SmoSPTaxonomy", ex));
            }
        }

        /// <summary>
        /// Picks the List handler by method.Name, so these strings must match the names given in
        /// the define methods exactly. GetAllChildTermsInTermSet is routed to
        /// executeGetAllChildTermsInTermMethod.
        /// </summary>
        public DataTable callListMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            DataTable rtnTable = null;
            switch (method.Name)
            {
                case "GetChildTermsInTermSet":
                    rtnTable = this.executeGetChildTermsInTermSetMethod(inputs, returns);
                    break;
                case "GetAllChildTermsInTermSet":
                    rtnTable = this.executeGetAllChildTermsInTermMethod(inputs, returns);
                    break;
                case "GetChildTermsInTerm":
                    rtnTable = this.executeGetChildTermsInTermMethod(inputs, returns);
                    break;
                // An unmatched name falls through and returns null.
                default:
                    break;
            }

            return rtnTable;
        }

        /// <summary>
        /// Read counterpart that routes GetTermSet and GetTerm by name; any other name returns
        /// null.
        /// </summary>
        public DataTable callReadMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            DataTable rtnTable = null;
            switch (method.Name)
            {
                case "GetTermSet":
                    rtnTable = this.executeGetTermSetMethod(inputs, returns);
                    break;
                case "GetTerm":
                    rtnTable = this.executeGetTermMethod(inputs, returns);
                    break;
                default:
                    break;
            }

            return rtnTable;
        }

        private DataTable callExecuteMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            return null;
        }

        /// <summary>
        /// Handles GetChildTermsInTermSet. TermSetId is parsed directly, so it must be a GUID
        /// string, while TermId is optional. Label, DefaultTerm and HasChildTerms are passed on as
        /// raw strings, unparsed.
        /// </summary>
        private DataTable executeGetChildTermsInTermSetMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns)
        {
            Guid termSetId = new Guid(
                ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));

            string termIdString = ServiceObjectHelper.GetPropertyValue(
                "TermId", inputs);
            // For example, an unset TermId yields Guid.Empty, while non-empty text that is not a
            // GUID makes new Guid throw a FormatException, which Execute rewraps.
            Guid termId = string.IsNullOrEmpty(termIdString) ?
                Guid.Empty :
                new Guid(termIdString);

            string label = ServiceObjectHelper.GetPropertyValue("Label", inputs);
            string isDefault = ServiceObjectHelper.GetPropertyValue(
                "DefaultTerm", inputs);
            string hasChildTerms = ServiceObjectHelper.GetPropertyValue(
                "HasChildTerms", inputs);

            // A new TaxonomyFunctions is created for each call, around the shared Context.
            var taxFunctions = new TaxonomyFunctions(this.Context);

            // The argument order here is store, locale, term set, label, default, has-children,
            // then term id. GetChildTermsInTerm and GetAllChildTermsInTermSet use different
            // orders, so each call has to be checked against its own signature.
            return this.buildReturnResultTable(
                taxFunctions.GetChildTermsInTermSet(
                    this._contentService.Settings.TermStoreId,
                    this.ContentService.Settings.LocaleId,
                    termSetId, label, isDefault, hasChildTerms, termId),
                        returns);
        }

        /// <summary>
        /// Handles GetTerm. Only TermId is read, and it must parse as a GUID; unlike the other
        /// handlers, GetTerm receives the locale but no term store id.
        /// </summary>
        private DataTable executeGetTermMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns)
        {
            Guid termId = new Guid(
                ServiceObjectHelper.GetPropertyValue("TermId", inputs));

            var taxFunctions = new TaxonomyFunctions(this.Context);

            Term term = taxFunctions.GetTerm(termId, this.ContentService.Settings.LocaleId);

            // When the returned term's Id equals Guid.Empty, no row is built and a fresh DataTable
            // with no columns is returned, not one shaped by returns.
            if (term.Id.Equals(Guid.Empty))
            {
                return new DataTable();
            }

            // Wraps the single term in an array so that the Term overload of
            // buildReturnResultTable produces exactly one row.
            return this.buildReturnResultTable(new Term[] { term }, returns);
        }

        /// <summary>
        /// Handles GetChildTermsInTerm. TermSetId and ParentTermId are both parsed without an empty
        /// check, in line with their status as required properties, while TermId stays optional.
        /// </summary>
        private DataTable executeGetChildTermsInTermMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns)
        {

            Guid termSetId = new Guid(
                ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));

            Guid parentTermId = new Guid(
                ServiceObjectHelper.GetPropertyValue("ParentTermId", inputs));

            string termIdString = ServiceObjectHelper.GetPropertyValue(
                "TermId", inputs);
            Guid termId = string.IsNullOrEmpty(termIdString) ?
                Guid.Empty :
                new Guid(termIdString);

            string label = ServiceObjectHelper.GetPropertyValue(
                "Label", inputs);
            string isDefault = ServiceObjectHelper.GetPropertyValue(
                "DefaultTerm", inputs);
            string hasChildTerms = ServiceObjectHelper.GetPropertyValue(
                "HasChildTerms", inputs);

            var taxFunctions = new TaxonomyFunctions(this.Context);

            // Here parentTermId and termId come right after termSetId, ahead of the label and flag
            // strings.
            return this.buildReturnResultTable(
                 taxFunctions.GetChildTermsInTerm(
                    this.ContentService.Settings.TermStoreId,
                        this.ContentService.Settings.LocaleId,
                            termSetId, parentTermId, termId, label,
                                isDefault, hasChildTerms),
                                    returns);
        }

        /// <summary>
        /// Handles GetAllChildTermsInTermSet, the handler that reads the most inputs. TermId and
        /// ParentTermId are both optional and become Guid.Empty when empty, and ParentTermLabel and
        /// Path are read as strings alongside the term-level values.
        /// </summary>
        private DataTable executeGetAllChildTermsInTermMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns)
        {
            Guid termSetId = new Guid(
                ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));

            string termIdString = ServiceObjectHelper.GetPropertyValue(
                "TermId", inputs);
            Guid termId = string.IsNullOrEmpty(termIdString) ?
                Guid.Empty :
                new Guid(termIdString);

            string parentTermIdString = ServiceObjectHelper.GetPropertyValue(
                "ParentTermId", inputs);
            // For example, leaving ParentTermId empty passes Guid.Empty, whereas
            // executeGetChildTermsInTermMethod would throw on the same input.
            Guid parentTermId = string.IsNullOrEmpty(parentTermIdString) ?
                Guid.Empty :
                new Guid(parentTermIdString);

            string label = ServiceObjectHelper.GetPropertyValue(
                "Label", inputs);
            string isDefault = ServiceObjectHelper.GetPropertyValue(
                "DefaultTerm", inputs);
            string hasChildTerms = ServiceObjectHelper.GetPropertyValue(
                "HasChildTerms", inputs);
            string parentLabel = ServiceObjectHelper.GetPropertyValue(
                "ParentTermLabel", inputs);
            string path = ServiceObjectHelper.GetPropertyValue(
                "Path", inputs);

            var taxFunctions = new TaxonomyFunctions(this.Context);

            // Argument order: store, locale, term set, label, default, has-children, term id,
            // parent id, parent label, path.
            return this.buildReturnResultTable(
                 taxFunctions.GetAllChildTermsInTermSet(
                    this.ContentService.Settings.TermStoreId,
                        this.ContentService.Settings.LocaleId,
                            termSetId, label, isDefault,
                                hasChildTerms, termId, parentTermId, parentLabel, path),
                                    returns);
        }

        /// <summary>
        /// Handles GetTermSet. TermSetId must parse as a GUID, and the term store and locale come
        /// from the settings.
        /// </summary>
        private DataTable executeGetTermSetMethod(
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] inputs,
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property[] returns)
        {
            Guid termSetId = new Guid(
                ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));

            var taxFunctions = new TaxonomyFunctions(this.Context);

            TermSet termSet = taxFunctions.GetTermSet(
                    this.ContentService.Settings.TermStoreId,
                            this.ContentService.Settings.LocaleId,
                                termSetId);

            // Same check as in executeGetTermMethod: an Id equal to Guid.Empty yields an empty
            // table with no columns.
            if (termSet.Id.Equals(Guid.Empty))
            {
                return new DataTable();
            }

            return this.buildReturnResultTable(new TermSet[] { termSet }, returns);
        }

        /// <summary>
        /// Creates the result table from returns through RuntimeHelper and appends one row per
        /// term, in array order; an empty array yields the table with no rows.
        /// </summary>
        internal DataTable buildReturnResultTable(
            Term[] termColl, Property[] returns)
        {
            DataTable rtnDt = RuntimeHelper.instantiateResultTable(returns);

            foreach (Term term in termColl)
            {
                this.createTableRowForFields(rtnDt, term);
            }

            return rtnDt;
        }

        /// <summary>
        /// TermSet overload with the same pattern: one row per term set, on a table built from
        /// returns.
        /// </summary>
        internal DataTable buildReturnResultTable(
            TermSet[] termSetColl, Property[] returns)
        {
            DataTable rtnDt = RuntimeHelper.instantiateResultTable(returns);

            foreach (TermSet termSet in termSetColl)
            {
                this.createTableRowForFields(rtnDt, termSet);
            }

            return rtnDt;
        }

        /// <summary>
        /// Writes the five term-level columns unconditionally, so the table must contain TermId,
        /// TermSetId, Label, DefaultTerm and HasChildTerms. DataRow's string indexer throws
        /// ArgumentException for a missing column, and Execute rewraps that exception.
        /// </summary>
        private void createTableRowForFields(DataTable dt, Term term)
        {
            DataRow dr = dt.NewRow();
            dr["TermId"] = term.Id;
            dr["TermSetId"] = term.TermSetId;
            dr["Label"] = term.Label;
            dr["DefaultTerm"] = term.DefaultTerm;
            dr["HasChildTerms"] = term.HasChildTerms;

            // Only ParentTermId is tested. The return lists always add ParentTermId,
            // ParentTermLabel and Path together, so the other two are taken to be present.
            if (dt.Columns.Contains("ParentTermId"))
            {
                dr["ParentTermId"] = term.ParentTermId;
                dr["ParentTermLabel"] = term.ParentTermLabel;
                dr["Path"] = term.Path;
            }

            // NewRow only creates a row that follows the table's schema; the row does not belong
            // to the table until Rows.Add.
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Fills the six term-set columns that defineGetTermSetMethod puts in its return list; any
        /// return list used with this overload must include all six.
        /// </summary>
        private void createTableRowForFields(DataTable dt, TermSet termSet)
        {
            DataRow dr = dt.NewRow();
            dr["TermSetId"] = termSet.Id;
            dr["Name"] = termSet.Name;
            dr["Description"] = termSet.Description;
            dr["SubmissionPolicy"] = termSet.SubmissionPolicy;
            // AvailableForTagging goes into the column named "Tagging", matching that property's
            // Name.
            dr["Tagging"] = termSet.AvailableForTagging;
            dr["Contact"] = termSet.Contact;

            dt.Rows.Add(dr);
        }
    }
}
