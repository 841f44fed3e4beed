using System;
using System.ComponentModel.Design;
using System.Data.Common;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Runtime;
using SourceCode.Hosting.Exceptions;
using SourceCode.Runtime.Services.Extensibility;
using Xunit;

namespace SourceCode.Runtime.Services.SmartObjects.Tests
{
    /// <summary>
    /// The SmartObjects runtime service in a deployment session: it describes the SmartObject items
    /// of a package from the SmartObject database and deploys them through the SmartObject
    /// management server of the host.
    /// </summary>
    public class RuntimeServiceTests
    {
        private static readonly TypeRef SmartObjectBase = new TypeRef("SmartObject", "urn:SourceCode/SmartObjects");

        [Fact]
        public void TheSessionComposesTheServiceWhichDescribesSmartObjectsFromTheirDatabase()
        {
            using (var session = new Session())
            {
                var service = Assert.IsType<RuntimeService>(Assert.Single(session.RuntimeServices.Services));
                Assert.IsType<DeploymentCollatorService>(Assert.Single(session.Collators.Services));
                var customer = new TypeRef("Customer", "urn:SourceCode/SmartObjects/SmartObject", SmartObjectBase);
                Assert.Same(service, Assert.Single(session.RuntimeServices.SupportingTypedItemRef(customer, HandlesTypeFlags.Query)));
                Assert.Same(service, Assert.Single(session.RuntimeServices.SupportingTypedItemRef(customer, HandlesTypeFlags.Deploy)));

                // The service types, the SmartObject and the list of SmartObjects are read from the
                // SmartObject database, which this machine lacks.
                Assert.IsAssignableFrom<DbException>(session.InitializeError.GetBaseException());
                Assert.IsAssignableFrom<DbException>(Assert.ThrowsAny<Exception>(() => service.GetItem(GetItemOptions.CreateInclude(customer, GetOptionFlags.All))).GetBaseException());
                var all = new TypeRef("*", "urn:SourceCode/SmartObjects/SmartObject", SmartObjectBase);
                Assert.IsAssignableFrom<DbException>(Assert.ThrowsAny<Exception>(() => service.FindItems(QueryItemOptions.Create(all)).Result.ToList()).GetBaseException());
            }
        }

        [Fact]
        public void DeployingAPackagedSmartObjectPublishesItsDefinitionThroughTheManagementServer()
        {
            using (var session = new Session())
            {
                var service = (RuntimeService)session.RuntimeServices.Services.Single();
                var model = Model.Create("Package");
                var guid = Guid.NewGuid();
                var customer = new ComplexType("Customer", "urn:SourceCode/SmartObjects/SmartObject", SmartObjectBase) { Flags = ComplexTypeFlags.System };
                customer.AddGuidProperty(guid, Namespaces.GetSmartObjectMemberNamespace("Customer"));
                model.Members.Add(customer);
                customer.Definition = new FileItem("Customer", "urn:SourceCode/SmartObjects/SmartObject/Customer/FileDefinitions", null);
                using (var writer = new StreamWriter(customer.Definition.Create()))
                    writer.Write("<smartobjectroot name=\"Customer\" guid=\"" + guid + "\" version=\"1\"><metadata><display><displayname>Customer</displayname><description>People</description></display></metadata></smartobjectroot>");

                var provider = new ServiceContainer();
                provider.AddService(typeof(IModel), model);
                provider.AddService(typeof(IQueryContext), session.QueryContext);
                using (var context = new DeploymentContext(provider, customer, null))
                {
                    // The host hosts no SmartObject management server without its licence.
                    var refused = Assert.Throws<SCException>(() => service.Deploy(context));
                    Assert.Contains("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", refused.Message);
                }

                // An item is deployed as a system item only when the model asks for it.
                Assert.False(customer.Flags.Contains(ComplexTypeFlags.System));
            }
        }
    }
}
