/*
 * Serves workflow assemblies, held by an assembly data service, as typed items in the component
 * model. FindItems turns a wildcard TypeRef query into a name search against the data service. It
 * then filters the hits in memory and yields references whose namespace is built from each
 * assembly's process name and version. GetItemDefinition parses that namespace back to fetch one
 * assembly's content stream. Deploy always reports success, and the platform check adds a warning
 * only on the cloud platform.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Support;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Assemblies;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.Workflow.Properties;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.Workflow
{
    [AssemblySourceExport]
    [HandlesType("Assembly", "urn:SourceCode/Files/Workflow/Assembly", HandlesTypeFlags.SupportsAll)]
    [HandlesType("Assembly", "urn:SourceCode/Files/Workflow")]
    [HandlesType("urn:SourceCode/Files/Workflow/Assembly")]
    public class WorkflowAssemblySource : AssemblySourceBase, ISupportProductPlatform
    {
        /// <summary>
        /// Set by composition through the Import attribute rather than by either constructor. The
        /// error path of GetItemDefinition relies on it.
        /// </summary>
        [Import(typeof(ILogger))]
        private ILogger _logger;
        private IAssemblyDataService _dataAccessLayer;

        /// <summary>
        /// Falls back to the concrete data access layer. The other constructor lets a caller supply
        /// its own implementation.
        /// </summary>
        public WorkflowAssemblySource()
        {
            _dataAccessLayer = new AssemblyDataAccessLayer();
        }

        public WorkflowAssemblySource(IAssemblyDataService dataAccessLayer)
        {
            if (dataAccessLayer == null)
            {
                throw new ArgumentNullException(nameof(dataAccessLayer));
            }

            _dataAccessLayer = dataAccessLayer;
        }

        /// <summary>
        /// As an iterator, this method does no work until the caller enumerates the result. A query
        /// item that is not a TypeRef yields nothing.
        /// </summary>
        public override IEnumerable<TypeRef> FindItems(QueryItemOptions options)
        {
            if (!(options.Item is TypeRef typeRef))
            {
                yield break;
            }

            Wildcard namespaceWildcard = Wildcard.Create(typeRef.Namespace, WildcardOptions.IgnoreCase | WildcardOptions.Compiled);
            Wildcard nameWildcard = Wildcard.Create(typeRef.Name, WildcardOptions.IgnoreCase | WildcardOptions.Compiled);

            // When the query names a base type, it must match "Assembly" in one of the two
            // workflow file namespaces. Otherwise the query is for some other kind of item, and
            // nothing is returned.
            if (typeRef.BaseType != null)
            {
                Wildcard baseNamespaceWildcard = Wildcard.Create(typeRef.BaseType.Namespace, WildcardOptions.IgnoreCase | WildcardOptions.Compiled);
                Wildcard baseNameWildcard = Wildcard.Create(typeRef.BaseType.Name, WildcardOptions.IgnoreCase | WildcardOptions.Compiled);

                if (!baseNamespaceWildcard.IsMatch("urn:SourceCode/Files/Workflow/Assembly")
                    && !baseNamespaceWildcard.IsMatch("urn:SourceCode/Files/Workflow"))
                {
                    yield break;
                }

                if (!baseNameWildcard.IsMatch("Assembly"))
                {
                    yield break;
                }
            }

            // The data service pre-filters on the name, converted to a SQL LIKE pattern. The exact
            // wildcard is checked again per assembly, and namespace matching can only happen here,
            // because the namespace is derived.
            var assemblies = _dataAccessLayer.SearchAssemblies(null, Wildcard.WildcardToSqlLike(typeRef.Name), null);
            foreach (IAssembly assembly in assemblies)
            {
                if (!nameWildcard.IsMatch(assembly.Name))
                {
                    continue;
                }

                // For example, process "Expense" at version 3 gives the Assembly root, object name
                // "Expense" and a Version atom of "3". GetItemDefinition expects exactly this
                // shape.
                string currentNamespace = new FormalNamespace("urn:SourceCode/Files/Workflow/Assembly", assembly.ProcessName, new FormalNamespaceAtom("Version", assembly.ProcessVersion.ToString())).ToString();

                if (!namespaceWildcard.IsMatch(currentNamespace))
                {
                    continue;
                }

                yield return new TypeRef(assembly.Name, currentNamespace, this.CreateBaseType());
            }
        }

        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("Assembly", "urn:SourceCode/Files/Workflow/Assembly", base.CreateBaseType());
        }

        public override Stream GetItemDefinition(TypeRef typeRef)
        {
            try
            {
                string objectName = string.Empty;
                string name = string.Empty;
                string version = string.Empty;

                FormalNamespace ns = FormalNamespace.Parse(typeRef.Namespace);
                // Only namespaces of the form FindItems produces are accepted: the Assembly root
                // with exactly one atom, named Version. Any other namespace returns null without a
                // lookup.
                if (ns.RootNamespace != "urn:SourceCode/Files/Workflow/Assembly" || ns.AtomCount != 1 || ns[0].PropertyName != "Version")
                {
                    return null;
                }

                objectName = ns.ObjectName;
                version = ns[0].ItemName;
                name = typeRef.Name;
                // The lookup uses process name, assembly name and version. If several assemblies
                // match, the first is used, and no match gives null.
                var assemblyFile = _dataAccessLayer.SearchAssemblies(objectName, name, version).FirstOrDefault();
                return assemblyFile == null ? null : _dataAccessLayer.GetAssembly(assemblyFile.Id);
            }
            catch
            {
                // Any failure, including a namespace that cannot be parsed, is logged and turned
                // into a null result instead of an exception.
                _logger.LogErrorMessage("GetItemDefinition(ComponentModel.TypeRef typeRef)", string.Format(Resources.AssemblyGetStreamError, typeRef.Name));
                return null;
            }
        }

        public override void Deploy(IDeploymentContext context)
        {
            // Deploys nothing and always reports success.
            context.Result = new DeploymentResult(DeploymentResultStatus.Success);
        }

        public override bool AssemblyIsDeployable(TypeRef typeRef)
        {
            return true;
        }

        void ISupportProductPlatform.IsSupported(IProductPlatformContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // ProductVersion is disposed after the platform check. On any platform other than the
            // cloud, context.Result is left untouched.
            using (ProductVersion version = new ProductVersion(context.GetHostVersion()))
            {
                if (version.Platform == ProductPlatform.K2Cloud)
                {
                    // Not Supported on Cloud
                    context.Result = new ProductPlatformResult(context.Item.Id, WorkflowValidationCodes.IncompatibleCustomization, Resources.IncompatibleCustomizationMessage, ProductPlatformResultStatus.Warning);
                }
            }
        }

    }
}
