/*
 * Publishes SharePoint managed metadata (term stores, term sets and terms) as a service object and
 * answers calls against it. DefineProperties registers a shared set of Property instances, and
 * DefineMethods builds eight method definitions from subsets of those same instances. At runtime
 * ExecuteObject picks CallReadMethod or CallListMethod by method type, and each of those picks an
 * Execute wrapper by method name. Each wrapper pulls the executing method's input and return
 * properties from OperationContext.ServiceAssemblyBase and hands them to an overload that queries
 * TaxonomyFunctions over the shared _context. Results are DataTables whose columns come from the
 * return properties, filled row by row using column-name strings. Those strings must match the
 * property names, and the context is disposed when ExecuteObject finishes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy
{
    /// <summary>
    /// The same Property objects are reused across several methods, so editing one field changes it
    /// on every method definition that adds it.
    /// </summary>
    public class TaxonomyExecutableObject : IExecutableObject
    {
        /// <summary>
        /// Handed to every TaxonomyFunctions instance this class creates; DefineGetTermSetMethod
        /// also reads its ClientContext, so it must be set before DefineMethods runs.
        /// </summary>
        internal Context _context;

        /// <summary>
        /// Set only by the IOperationContext constructor; ExecuteObject needs it for the method
        /// type, method name and the input and return property lists.
        /// </summary>
        public IOperationContext OperationContext { get; set; }

        #region Properties

        /// <summary>
        /// The first constructor argument of each Property is the name used both as the DataTable
        /// column name in the row builders and as the key in the GetPropertyValue lookups, so
        /// renaming one means changing those strings too.
        /// </summary>
        internal Property _termId = new Property("TermId", "System.Guid", SoType.Guid, new MetaData(Resources.TermId, ""));
        internal Property _termSetId = new Property("TermSetId", "System.Guid", SoType.Guid, new MetaData(Resources.TermSetId, ""));
        internal Property _termSetName = new Property("TermSetName", "System.String", SoType.Text, new MetaData(Resources.TermSetName, ""));
        internal Property _termStoreId = new Property("TermStoreId", "System.Guid", SoType.Guid, new MetaData(Resources.TermStoreId, ""));
        internal Property _termStoreName = new Property("TermStoreName", "System.String", SoType.Text, new MetaData(Resources.TermStoreName, ""));
        internal Property _termGroupId = new Property("TermGroupId", "System.Guid", SoType.Guid, new MetaData(Resources.TermGroupId, ""));
        internal Property _termGroupName = new Property("TermGroupName", "System.String", SoType.Text, new MetaData(Resources.TermGroupName, ""));
        internal Property _label = new Property("Label", "System.String", SoType.Text, new MetaData(Resources.Label, ""));
        internal Property _defaultTerm = new Property("DefaultTerm", "System.Boolean", SoType.YesNo, new MetaData(Resources.DefaultTerm, ""));
        internal Property _hasChildTerms = new Property("HasChildTerms", "System.Boolean", SoType.YesNo, new MetaData(Resources.HasChildTerms, ""));
        internal Property _parentTermId = new Property("ParentTermId", "System.String", SoType.Text, new MetaData(Resources.ParentTermId, ""));
        internal Property _parentTermLabel = new Property("ParentTermLabel", "System.String", SoType.Text, new MetaData(Resources.ParentTermLabel, ""));
        internal Property _path = new Property("Path", "System.String", SoType.Text, new MetaData(Resources.Path, ""));
        internal Property _name = new Property("Name", "System.String", SoType.Text, new MetaData(Resources.Name, ""));
        internal Property _description = new Property("Description", "System.String", SoType.Memo, new MetaData(Resources.Description, ""));
        internal Property _submissionPolicy = new Property("SubmissionPolicy", "System.String", SoType.Text, new MetaData(Resources.label_SubmissionPolicy, ""));
        /// <summary>
        /// Published under the name Tagging, which is the column the term-set row builder writes
        /// AvailableForTagging into.
        /// </summary>
        internal Property _availalbleForTagging = new Property("Tagging", "System.String", SoType.YesNo, new MetaData(Resources.label_AvailableForTagging, ""));
        internal Property _contact = new Property("Contact", "System.String", SoType.Text, new MetaData(Resources.label_Contact, ""));
        internal Property _localeId = new Property("LocaleId", "System.Int32", SoType.Number, new MetaData(Resources.LocaleId, ""));

        #endregion

        /// <summary>
        /// Context-only constructor: OperationContext stays null, so ExecuteObject on such an
        /// instance throws, while DefineProperties and DefineMethods still work through _context.
        /// </summary>
        public TaxonomyExecutableObject(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// _context is taken from the operation context's Context here, the same context that
        /// ExecuteObject disposes in its finally block.
        /// </summary>
        public TaxonomyExecutableObject(IOperationContext taxonomyExecutionContextInfo)
        {
            OperationContext = taxonomyExecutionContextInfo;
            _context = taxonomyExecutionContextInfo.Context;
        }

        public DataTable ExecuteObject()
        {
            // A null OperationContext means the Context-only constructor was used and there is no
            // method to dispatch.
            if (OperationContext == null)
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);

            DataTable result = null;

            try
            {
                // Only Read and List are handled; any other method type leaves result null, and
                // that null is returned.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Read:
                        result = CallReadMethod();
                        break;
                    case MethodType.List:
                        result = CallListMethod();
                        break;
                }

                return result;
            }
            catch (Exception ex)
            {
                // The broker method name is attached to the exception's Data, and the bare throw
                // rethrows the same exception with its original stack trace.
                string methodName = OperationContext.Method.Name;
                ex.Data.Add("Broker Method", methodName);
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so every execution ends by disposing the
                // context the TaxonomyFunctions calls used.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// Defines the service object properties.
        /// </summary>
        /// <param name="svcObj">The service object.</param>
        public virtual void DefineProperties(ServiceObject svcObj)
        {
            // Registers all 19 shared properties; each method definition below refers to a subset
            // of these same instances.
            if (svcObj is null) throw new ArgumentNullException(Resources.error_ServiceObjectNotSet);

            svcObj.Properties.Create(_termId);
            svcObj.Properties.Create(_termSetId);
            svcObj.Properties.Create(_termSetName);
            svcObj.Properties.Create(_termStoreId);
            svcObj.Properties.Create(_termStoreName);
            svcObj.Properties.Create(_termGroupId);
            svcObj.Properties.Create(_termGroupName);
            svcObj.Properties.Create(_description);
            svcObj.Properties.Create(_name);
            svcObj.Properties.Create(_submissionPolicy);
            svcObj.Properties.Create(_availalbleForTagging);
            svcObj.Properties.Create(_label);
            svcObj.Properties.Create(_defaultTerm);
            svcObj.Properties.Create(_hasChildTerms);
            svcObj.Properties.Create(_localeId);
            svcObj.Properties.Create(_parentTermId);
            svcObj.Properties.Create(_parentTermLabel);
            svcObj.Properties.Create(_path);
            svcObj.Properties.Create(_contact);
        }

        /// <summary>
        /// Defines the service object methods.
        /// </summary>
        /// <param name="svcObj">The service object.</param>
        public virtual void DefineMethods(ServiceObject svcObj)
        {
            if (svcObj is null) throw new ArgumentNullException(Resources.error_ServiceObjectNotSet);

            // Eight method definitions. The name passed to new Method in each Define method must
            // equal a string that CallReadMethod or CallListMethod switches on, otherwise a call
            // to that method returns null.
            svcObj.Methods.Create(DefineGetTermsInTermSetMethod());
            svcObj.Methods.Create(DefineGetAllTermsInTermSetMethod());
            svcObj.Methods.Create(DefineGetTermMethod());
            svcObj.Methods.Create(DefineGetTermsInTermMethod());
            svcObj.Methods.Create(DefineGetTermSetMethod());
            svcObj.Methods.Create(DefineGetTermStoreIdsMethod());
            svcObj.Methods.Create(DefineGetTermStoreIdMethod());
            svcObj.Methods.Create(DefineGetTermSetsMethod());
        }

        /// <summary>
        /// Routes List methods by name; an unrecognised name returns null rather than throwing.
        /// </summary>
        private DataTable CallListMethod()
        {
            DataTable result = null;
            switch (OperationContext.Method.Name)
            {
                case "GetTermStores":
                    result = ExecuteGetTermStoresMethod();
                    break;
                case "GetTermSets":
                    result = ExecuteGetTermSetsMethod();
                    break;
                case "GetChildTermsInTermSet":
                    result = ExecuteGetChildTermsInTermSetMethod();
                    break;
                // GetAllChildTermsInTermSet is served by ExecuteGetAllChildTermsInTermMethod,
                // which calls TaxonomyFunctions.GetAllChildTermsInTermSet.
                case "GetAllChildTermsInTermSet":
                    result = ExecuteGetAllChildTermsInTermMethod();
                    break;
                case "GetChildTermsInTerm":
                    result = ExecuteGetChildTermsInTermMethod();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Routes Read methods by name, with the same null result for an unrecognised name.
        /// </summary>
        private DataTable CallReadMethod()
        {
            DataTable result = null;

            switch (OperationContext.Method.Name)
            {
                case "GetTermStore":
                    result = ExecuteGetTermStoreMethod();
                    break;
                case "GetTermSet":
                    result = ExecuteGetTermSetMethod();
                    break;
                case "GetTerm":
                    result = ExecuteGetTermMethod();
                    break;
            }
            return result;
        }

        /// <summary>
        /// The parameterless wrappers all take this shape: they fetch the executing method's inputs
        /// and returns, so the overloads work only on the lists they are given.
        /// </summary>
        private DataTable ExecuteGetTermStoreMethod()
        {
            return ExecuteGetTermStoreMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetTermStoreMethod(IList<Property> inputs, IList<Property> returns)
        {
            // string.Empty is the fallback handed to GetPropertyValue; GetTermStore's definition
            // makes TermStoreName required.
            string termStoreName = ServiceObjectHelper.GetPropertyValue("TermStoreName", inputs, string.Empty);
            TaxonomyFunctions func = new TaxonomyFunctions(_context);
            Microsoft.SharePoint.Client.Taxonomy.TermStore ts = func.GetTermStore(termStoreName);

            // A missing store is reported as a NullReferenceException carrying the localized
            // message with the requested name, instead of as an empty table.
            if (ts == null)
                throw new NullReferenceException(string.Format(CultureInfo.InvariantCulture, Resources.error_TermStoreNotFound, termStoreName));

            // Columns come from the return properties; GetTermStore's definition returns exactly
            // TermStoreName and TermStoreId, the two columns written below.
            using (DataTable result = RuntimeHelper.InstantiateResultTable(returns))
            {
                DataRow dr = result.NewRow();
                dr["TermStoreName"] = ts.Name;
                dr["TermStoreId"] = ts.Id;
                result.Rows.Add(dr);

                return result;
            }
        }

        private DataTable ExecuteGetTermStoresMethod()
        {
            return ExecuteGetTermStoresMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetTermStoresMethod(IList<Property> inputs, IList<Property> returns)
        {
            // Passed straight to TaxonomyFunctions.GetTermStores, with string.Empty as the
            // fallback; GetTermStores does not mark the name as required.
            string TermStoreName = ServiceObjectHelper.GetPropertyValue("TermStoreName", inputs, string.Empty);

            TaxonomyFunctions func = new TaxonomyFunctions(_context);

            using (DataTable result = RuntimeHelper.InstantiateResultTable(returns))
            {
                // One row per store returned; if none come back, the table keeps its columns and
                // has zero rows.
                foreach (Microsoft.SharePoint.Client.Taxonomy.TermStore ts in func.GetTermStores(TermStoreName))
                {
                    DataRow dr = result.NewRow();
                    dr["TermStoreName"] = ts.Name;
                    dr["TermStoreId"] = ts.Id;
                    result.Rows.Add(dr);
                }

                return result;
            }
        }

        private DataTable ExecuteGetChildTermsInTermSetMethod()
        {
            return ExecuteGetChildTermsInTermSetMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetChildTermsInTermSetMethod(IList<Property> inputs, IList<Property> returns)
        {
            // new Guid(string) throws on null or on text that is not a GUID, so a bad TermStoreId
            // or TermSetId fails here before any SharePoint call.
            Guid termStoreId = new Guid(ServiceObjectHelper.GetPropertyValue("TermStoreId", inputs));
            Guid termSetId = new Guid(ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));
            // The inputs are also turned into a name/value dictionary by
            // RuntimeHelper.GetSearchProperties and passed to TaxonomyFunctions alongside the ids.
            Dictionary<string, string> properties = RuntimeHelper.GetSearchProperties(inputs);

            TaxonomyFunctions func = new TaxonomyFunctions(_context);
            // Locale and the deprecated-term switch come from SharePointService.Configuration, not
            // from the call's inputs.
            return BuildReturnResultTable(
                func.GetChildTermsInTermSet(termStoreId, SharePointService.Configuration.LocaleId, termSetId, properties, SharePointService.Configuration.ExcludeDeprecatedTerms),
                returns);
        }

        private DataTable ExecuteGetTermMethod()
        {
            return ExecuteGetTermMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetTermMethod(IList<Property> inputs, IList<Property> returns)
        {
            // GetTerm's only input is TermId, required by its definition and parsed strictly.
            Guid termId = new Guid(ServiceObjectHelper.GetPropertyValue("TermId", inputs));
            TaxonomyFunctions func = new TaxonomyFunctions(_context);
            Term term = func.GetTerm(termId, SharePointService.Configuration.LocaleId, SharePointService.Configuration.ExcludeDeprecatedTerms);

            using (DataTable dt = new DataTable())
            {
                dt.Locale = CultureInfo.InvariantCulture;

                // A term whose Id is Guid.Empty counts as not found and gets the empty table,
                // which has no columns. Otherwise the term is wrapped in a one-element array and
                // goes through the same row builder as the list methods.
                return term.Id.Equals(Guid.Empty) ? dt : BuildReturnResultTable(new[] { term }, returns);
            }
        }

        private DataTable ExecuteGetChildTermsInTermMethod()
        {
            return ExecuteGetChildTermsInTermMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetChildTermsInTermMethod(IList<Property> inputs, IList<Property> returns)
        {
            Guid termStoreId = new Guid(ServiceObjectHelper.GetPropertyValue("TermStoreId", inputs));
            Guid termSetId = new Guid(ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));
            // ParentTermId must hold GUID text, since it is parsed the same way as the store and
            // set ids.
            Guid parentTermId = new Guid(ServiceObjectHelper.GetPropertyValue("ParentTermId", inputs));
            Dictionary<string, string> properties = RuntimeHelper.GetSearchProperties(inputs);

            TaxonomyFunctions func = new TaxonomyFunctions(_context);
            // This method's definition adds the parent-term columns, so its rows also carry
            // ParentTermId, ParentTermLabel and Path.
            return BuildReturnResultTable(
                func.GetChildTermsInTerm(termStoreId, SharePointService.Configuration.LocaleId, termSetId, parentTermId, properties, SharePointService.Configuration.ExcludeDeprecatedTerms),
                returns);
        }

        private DataTable ExecuteGetAllChildTermsInTermMethod()
        {
            return ExecuteGetAllChildTermsInTermMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Takes the same inputs as GetChildTermsInTermSet but calls GetAllChildTermsInTermSet; its
        /// definition also includes the parent-term columns.
        /// </summary>
        private DataTable ExecuteGetAllChildTermsInTermMethod(IList<Property> inputs, IList<Property> returns)
        {
            Guid termStoreId = new Guid(ServiceObjectHelper.GetPropertyValue("TermStoreId", inputs));
            Guid termSetId = new Guid(ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));
            Dictionary<string, string> properties = RuntimeHelper.GetSearchProperties(inputs);

            TaxonomyFunctions func = new TaxonomyFunctions(_context);
            return BuildReturnResultTable(
                func.GetAllChildTermsInTermSet(termStoreId, SharePointService.Configuration.LocaleId, termSetId, properties, SharePointService.Configuration.ExcludeDeprecatedTerms),
                returns);
        }

        private DataTable ExecuteGetTermSetMethod()
        {
            return ExecuteGetTermSetMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetTermSetMethod(IList<Property> inputs, IList<Property> returns)
        {
            Guid termStoreId = new Guid(ServiceObjectHelper.GetPropertyValue("TermStoreId", inputs));
            Guid termSetId = new Guid(ServiceObjectHelper.GetPropertyValue("TermSetId", inputs));
            TaxonomyFunctions func = new TaxonomyFunctions(_context);
            // Unlike the term calls, no deprecated-term setting is passed here.
            TermSet termSet = func.GetTermSet(termStoreId, SharePointService.Configuration.LocaleId, termSetId);
            DataTable dt = new DataTable
            {
                Locale = CultureInfo.InvariantCulture
            };

            // Mirrors ExecuteGetTermMethod: a Guid.Empty id means not found and yields the
            // column-less dt; otherwise a one-element array goes to the term-set row builder.
            return !termSet.Id.Equals(Guid.Empty) ? BuildReturnResultTable(new[] { termSet }, returns) : dt;
        }

        /// <summary>
        /// Adds the input properties common to the other methods.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="addParentTerm">if set to <c>true</c> [add parent term].</param>
        private void AddInputProperties(Method method, bool addParentTerm)
        {
            // The eight base term properties, added in this order to every method that calls this
            // helper.
            method.InputProperties.Add(_termStoreId);
            method.InputProperties.Add(_termStoreName);
            method.InputProperties.Add(_termSetName);
            method.InputProperties.Add(_termId);
            method.InputProperties.Add(_termSetId);
            method.InputProperties.Add(_label);
            method.InputProperties.Add(_defaultTerm);
            method.InputProperties.Add(_hasChildTerms);

            // Only GetAllChildTermsInTermSet and GetChildTermsInTerm pass true.
            if (addParentTerm)
            {
                method.InputProperties.Add(_parentTermId);
                method.InputProperties.Add(_parentTermLabel);
                method.InputProperties.Add(_path);
            }
        }

        /// <summary>
        /// Adds the return properties common to the other methods.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="addParentTerm">if set to <c>true</c> [add parent term].</param>
        private void AddReturnProperties(Method method, bool addParentTerm)
        {
            method.ReturnProperties.Add(_termStoreId);
            method.ReturnProperties.Add(_termStoreName);
            method.ReturnProperties.Add(_termSetName);
            method.ReturnProperties.Add(_termId);
            method.ReturnProperties.Add(_termSetId);
            method.ReturnProperties.Add(_label);
            method.ReturnProperties.Add(_defaultTerm);
            method.ReturnProperties.Add(_hasChildTerms);

            // The three parent-term properties are added together or not at all. The term row
            // builder relies on this: it tests only for a ParentTermId column before writing all
            // three.
            if (addParentTerm)
            {
                method.ReturnProperties.Add(_parentTermId);
                method.ReturnProperties.Add(_parentTermLabel);
                method.ReturnProperties.Add(_path);
            }
        }

        /// <summary>
        /// List method GetTermStores: TermStoreName is an input but not a required property.
        /// </summary>
        private Method DefineGetTermStoreIdsMethod()
        {
            Method method = new Method("GetTermStores");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.GetTermStores;

            // Each Define method adds the site URL parameter only when the configuration is
            // Dynamic.
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            method.InputProperties.Add(_termStoreName);

            method.ReturnProperties.Add(_termStoreName);
            method.ReturnProperties.Add(_termStoreId);

            return method;
        }

        private Method DefineGetTermStoreIdMethod()
        {
            Method method = new Method("GetTermStore");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.GetTermStore;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            method.InputProperties.Add(_termStoreName);
            // Required here, where GetTermStores leaves it optional.
            method.Validation.RequiredProperties.Add(_termStoreName);

            method.ReturnProperties.Add(_termStoreName);
            method.ReturnProperties.Add(_termStoreId);

            return method;
        }

        private Method DefineGetTermsInTermSetMethod()
        {
            Method method = new Method("GetChildTermsInTermSet");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.GetTermsInTermSet;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Both required properties are also added as inputs by AddInputProperties below.
            method.Validation.RequiredProperties.Add(_termStoreId);
            method.Validation.RequiredProperties.Add(_termSetId);

            AddInputProperties(method, false);
            AddReturnProperties(method, false);

            return method;
        }

        private Method DefineGetAllTermsInTermSetMethod()
        {
            Method method = new Method("GetAllChildTermsInTermSet");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.GetAllTermsInTermSet;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            method.Validation.RequiredProperties.Add(_termStoreId);
            method.Validation.RequiredProperties.Add(_termSetId);

            // With addParentTerm true, both inputs and returns gain ParentTermId, ParentTermLabel
            // and Path, eleven properties each.
            AddInputProperties(method, true);
            AddReturnProperties(method, true);

            return method;
        }

        private Method DefineGetTermMethod()
        {
            Method method = new Method("GetTerm");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.label_GetTerm;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // GetTerm has TermId as its single input and returns the eight base term columns
            // without the parent-term ones.
            method.Validation.RequiredProperties.Add(_termId);

            method.InputProperties.Add(_termId);

            AddReturnProperties(method, false);

            return method;
        }

        private Method DefineGetTermsInTermMethod()
        {
            Method method = new Method("GetChildTermsInTerm");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.GetTermsInTerm;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            method.Validation.RequiredProperties.Add(_termStoreId);
            method.Validation.RequiredProperties.Add(_termSetId);
            // ParentTermId is required only here, since ExecuteGetChildTermsInTermMethod parses it
            // with new Guid.
            method.Validation.RequiredProperties.Add(_parentTermId);

            AddInputProperties(method, true);
            AddReturnProperties(method, true);

            return method;
        }

        private Method DefineGetTermSetMethod()
        {
            Method method = new Method("GetTermSet");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.label_GetTermSet;
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            method.Validation.RequiredProperties.Add(_termStoreId);
            method.Validation.RequiredProperties.Add(_termSetId);

            method.InputProperties.Add(_termStoreId);
            method.InputProperties.Add(_termSetId);

            // Store columns are offered only when the server's major version is above 14. A
            // version 15 server gets eight return properties, a version 14 server six, and the
            // term-set row builder skips the store columns when they are absent.
            if (_context.ClientContext.ServerVersion.Major > 14)
            {
                method.ReturnProperties.Add(_termStoreId);
                method.ReturnProperties.Add(_termStoreName);
            }
            method.ReturnProperties.Add(_termSetId);
            method.ReturnProperties.Add(_name);
            method.ReturnProperties.Add(_description);
            method.ReturnProperties.Add(_submissionPolicy);
            method.ReturnProperties.Add(_availalbleForTagging);
            method.ReturnProperties.Add(_contact);

            return method;
        }

        private DataTable ExecuteGetTermSetsMethod()
        {
            // TermStoreId is parsed strictly; the group and set filters fall back to Guid.Empty or
            // string.Empty when missing, and all five go to GetTermSets. The input list is fetched
            // again for each value.
            Guid termStoreId = new Guid(ServiceObjectHelper.GetPropertyValue("TermStoreId", OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties()));
            Guid termGroupId = ServiceObjectHelper.GetPropertyValue("TermGroupId", OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(), Guid.Empty);
            string termGroupName = ServiceObjectHelper.GetPropertyValue("TermGroupName", OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(), string.Empty);
            Guid termSetId = ServiceObjectHelper.GetPropertyValue("TermSetId", OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(), Guid.Empty);
            string termSetName = ServiceObjectHelper.GetPropertyValue("TermSetName", OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(), string.Empty);

            TaxonomyFunctions func = new TaxonomyFunctions(_context);
            IEnumerable<TermSet> termSets = func.GetTermSets(termStoreId, termGroupId, termGroupName, termSetId, termSetName);

            return BuildReturnResultTable(termSets, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable BuildReturnResultTable(IEnumerable<Term> termColl, IList<Property> returns)
        {
            // The table is created with the return-property columns, and one row is added per
            // item; an empty sequence gives an empty table that still has its columns.
            DataTable dt = RuntimeHelper.InstantiateResultTable(returns);

            foreach (Term term in termColl)
            {
                CreateTableRowForFields(dt, term);
            }

            return dt;
        }

        private DataTable BuildReturnResultTable(IEnumerable<TermSet> termSetColl, IList<Property> returns)
        {
            // Term-set counterpart, used by GetTermSets and, with a one-element array, by
            // GetTermSet.
            DataTable dt = RuntimeHelper.InstantiateResultTable(returns);

            foreach (TermSet term in termSetColl)
            {
                CreateTableRowForFields(dt, term);
            }

            return dt;
        }

        /// <summary>
        /// Writes the eight base columns unconditionally, so every table passed here needs them;
        /// AddReturnProperties adds them for each term method, GetTerm included.
        /// </summary>
        private void CreateTableRowForFields(DataTable dt, Term term)
        {
            DataRow dr;

            dr = dt.NewRow();
            dr["TermStoreId"] = term.TermStoreId;
            dr["TermStoreName"] = term.TermStoreName;
            dr["TermSetName"] = term.TermSetName;
            dr["TermId"] = term.Id;
            dr["TermSetId"] = term.TermSetId;
            dr["Label"] = term.Label;
            dr["DefaultTerm"] = term.DefaultTerm;
            dr["HasChildTerms"] = term.HasChildTerms;

            // These columns exist only for methods defined with addParentTerm true.
            if (dt.Columns.Contains("ParentTermId"))
            {
                dr["ParentTermId"] = term.ParentTermId;
                dr["ParentTermLabel"] = term.ParentTermLabel;
                dr["Path"] = term.Path;
            }

            dt.Rows.Add(dr);
        }

        /// <summary>
        /// This writes every term set column, and the store columns only when present. It fills
        /// results for both GetTermSets and GetTermSet.
        /// </summary>
        private void CreateTableRowForFields(DataTable dt, TermSet termSet)
        {
            DataRow dr = dt.NewRow();
            // Only TermStoreId is tested. TermStoreName is taken to be present alongside it,
            // because DefineGetTermSetMethod and DefineGetTermSetsMethod add both together.
            if (dt.Columns.Contains("TermStoreId"))
            {
                dr["TermStoreId"] = termSet.TermStoreId;
                dr["TermStoreName"] = termSet.TermStoreName;
            }
            dr["TermSetId"] = termSet.Id;
            dr["Name"] = termSet.Name;
            dr["Description"] = termSet.Description;
            dr["SubmissionPolicy"] = termSet.SubmissionPolicy;
            // AvailableForTagging is written into the column named Tagging.
            dr["Tagging"] = termSet.AvailableForTagging;
            dr["Contact"] = termSet.Contact;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// GetTermSets requires only TermStoreId; group id, group name, set id and set name are
        /// optional inputs passed through to TaxonomyFunctions.GetTermSets.
        /// </summary>
        private Method DefineGetTermSetsMethod()
        {
            Method method = new Method("GetTermSets");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.label_GetTermSets;
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            method.Validation.RequiredProperties.Add(_termStoreId);

            method.InputProperties.Add(_termStoreId);
            method.InputProperties.Add(_termGroupId);
            method.InputProperties.Add(_termGroupName);
            method.InputProperties.Add(_termSetId);
            method.InputProperties.Add(_termSetName);

            // Unlike GetTermSet, the store columns are always returned here, whatever the server
            // version.
            method.ReturnProperties.Add(_termStoreId);
            method.ReturnProperties.Add(_termStoreName);
            method.ReturnProperties.Add(_termSetId);
            method.ReturnProperties.Add(_name);
            method.ReturnProperties.Add(_description);
            method.ReturnProperties.Add(_submissionPolicy);
            method.ReturnProperties.Add(_availalbleForTagging);
            method.ReturnProperties.Add(_contact);

            return method;
        }
    }
}
