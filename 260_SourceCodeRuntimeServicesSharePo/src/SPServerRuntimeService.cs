/*
 * Exposes SharePoint servers as typed items and converts between server objects and their item
 * forms. FindTypeReferences lists one reference per server for a target name, GetComplexType
 * builds a single server's complex type, and ToObject turns such a complex type back into a server
 * object. Both lookups first split the incoming TypeRef with Helper.ExtractObjects into a base
 * type and values keyed "RootNamespace" and "TargetName", then query the shared SPDataService.
 * ToTypeRef and ToComplexType name each item by the server URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.SharePoint
{
    [RuntimeServiceExport]
    [HandlesType("Server", "urn:SourceCode/SharePoint")]
    [HandlesType("urn:SourceCode/SharePoint/Items")]
    public class SPServerRuntimeService : SharePointRuntimeService
    {
        /// <summary>
        /// These options apply to every wildcard created inside the context that FindTypeReferences
        /// opens; GetComplexType matches its wildcards outside any such context.
        /// </summary>
        private const WildcardOptions WildcardContextOptions = (WildcardOptions)1561;

        #region Constructors

        /// <summary>
        /// SPDataService stays unset here until composition fills it through its Import attribute.
        /// </summary>
        public SPServerRuntimeService()
        {
        }

        /// <summary>
        /// The arguments are checked only after the base constructor has received them; each null
        /// argument raises ArgumentException carrying its name.
        /// </summary>
        public SPServerRuntimeService(ISPDataService spDataService, IQueryContext queryContext, ILogger logger, string sessionName)
            : base(spDataService, queryContext, logger, sessionName)
        {
            if (spDataService == null)
                throw new ArgumentException("spDataService");
            if (queryContext == null)
                throw new ArgumentException("queryContext");
            if (logger == null)
                throw new ArgumentException("logger");

            // Setting the field directly lets lookups work without composition.
            SPDataService = spDataService;
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// The SharePoint data service object which serves as a provider to access information on the related SharePoint farm.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        #endregion

        #region ITypeProvider

        /// <summary>
        /// Returns null unless the base type is Server in urn:SourceCode/SharePoint and the root
        /// namespace is the items namespace. Otherwise it returns a list that is empty when
        /// GetSPServers finds nothing.
        /// </summary>
        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            var typeRef = (TypeRef)options.Item;
            var list = new List<TypeRef>();

            // Get Objects from typeRef. The first param being the targetItem
            TypeRef @base;
            var objects = Helper.ExtractObjects(typeRef, out @base);
            var rootNamespace = objects["RootNamespace"];

            // The using block disposes the context on every return inside it.
            using (Wildcard.OpenContext(WildcardContextOptions))
            {
                // The incoming base name is the pattern and "Server" is the text, so a base name
                // such as "Serv*" also passes.
                if (!Wildcard.Create(@base.Name).IsMatch("Server"))
                    return null;

                if (!Wildcard.Create(rootNamespace).IsMatch("urn:SourceCode/SharePoint/Items"))
                    return null;

                if (Wildcard.Create(@base.Namespace).IsMatch("urn:SourceCode/SharePoint") &&
                    Wildcard.Create(rootNamespace).IsMatch("urn:SourceCode/SharePoint/Items") &&
                    Wildcard.Create(@base.Name).IsMatch("Server"))
                {
                    var targetName = objects["TargetName"];
                    // Each server from the data service becomes a TypeRef named by its URL.
                    SPDataService.GetSPServers(targetName).ToList().ForEach(filteredServer =>
                    {
                        list.Add(ToTypeRef(filteredServer));
                    });

                    return list;
                }
            }

            return null;
        }

        public TypeRef ToTypeRef(ISPServer server)
        {
            // The URL is the item name, so two servers with the same URL yield equal-looking
            // references.
            return new TypeRef(server.URL, "urn:SourceCode/SharePoint/Items", Helper.BaseTypes.ServerItemTypeBase);
        }

        #endregion

        #region IComplexTypeProvider

        /// <summary>
        /// Returns null when the base name does not match Server, and an empty result when the
        /// namespace or base type does not fit or no server is found.
        /// </summary>
        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            var typeRef = (TypeRef)options.Item;

            // Get Objects from typeRef. The first param being the targetItem
            TypeRef @base;
            var objects = Helper.ExtractObjects(typeRef, out @base);
            var rootNamespace = objects["RootNamespace"];

            if (!Wildcard.Create(@base.Name).IsMatch("Server"))
                return null;

            var targetBaseType = typeRef.BaseType == null;
            var targetInterrited = typeRef.BaseType.IsInheritedFrom("Server", "urn:SourceCode/SharePoint");
            // The namespace comparison ignores case. A TypeRef with no base type is accepted, as
            // is one whose base type inherits from Server.
            if (rootNamespace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase)
                && (targetBaseType || targetInterrited))
            {
                // Get Server id from Object
                var targetName = objects["TargetName"];

                // A null server falls through to the empty result rather than an error.
                var server = SPDataService.GetSPServer(targetName);
                if (server != null)
                    return new GetItemResult(ToComplexType(server, options));
            }

            return new GetItemResult();
        }

        /// <summary>
        /// Id (Guid) and URL (text) are added only when the options ask for properties. Their
        /// namespace comes from the options, which must match what ToObject later reads.
        /// </summary>
        public ComplexType ToComplexType(ISPServer server, GetItemOptions options)
        {
            var output = new ComplexType(server.URL, "urn:SourceCode/SharePoint/Items", Helper.BaseTypes.ServerItemTypeBase);

            if (options.Contains(GetOptionFlags.Properties))
            {
                var propertyNamespace = Helper.GetPropertyNamespace(options);

                var property = new Property("Id", propertyNamespace.ToString(), new TypeRef(DataType.Guid), AssignableModifiers.ReadWrite, new ValueRef(server.Id), true);
                output.Members.Add(property);

                var property2 = new Property("URL", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadWrite, new ValueRef(server.URL), true);
                output.Members.Add(property2);
            }

            // Remove OverridesProperty flag
            output.Flags &= ~(ComplexTypeFlags.OverridesProperties);

            output.DisplayName = server.URL;

            return output;
        }

        /// <summary>
        /// With a non-null deploymentResult, a null complex type or null member list sets its
        /// Message and returns null; without one, the exception is thrown.
        /// </summary>
        public static ISPServer ToObject(ComplexType serverComplexType, IQueryContext context, DeploymentResult deploymentResult)
        {
            ISPServer server = null;
            // Check the parameter objects
            if (serverComplexType == null)
            {
                var ex = new ArgumentNullException(string.Format(Resources.exception_argument_null, "ComplexType", "siteComplexType"));
                if (deploymentResult != null)
                {
                    deploymentResult.Message = ex.Message;
                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed);
                    return null;
                }
                throw ex;
            }

            if (serverComplexType.Members == null)
            {
                var ex = new ArgumentNullException(string.Format(Resources.exception_argument_property_null, "ComplexType", "siteComplexType", "Members"));
                if (deploymentResult != null)
                {
                    deploymentResult.Message = ex.Message;
                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed);
                    return null;
                }
                throw ex;
            }

            // An empty member list returns null rather than a server.
            if (serverComplexType.Members.Any())
            {
                server = new SPServer();
                // Id and URL are looked up in the first member's namespace, so both must share it.
                var memberNamespace = serverComplexType.Members[0].Namespace;

                // The Id value goes through the Guid constructor, so a malformed value makes it
                // throw.
                server.Id = new Guid(serverComplexType.GetMember<Property>("Id", memberNamespace).GetValue());
                server.URL = serverComplexType.GetMember<Property>("URL", memberNamespace).GetValue();
            }
            return server;
        }

        #endregion
    }
}
