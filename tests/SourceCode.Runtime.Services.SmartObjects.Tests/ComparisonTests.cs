/*
 * Builds service object XML from small string helpers, then checks three things. First, the
 * reasons the comparer gives when a package object differs from a server object. Second, that an
 * XML-typed property and parameter keep their schema and document through ToXml and Create. Third,
 * that the SmartObject hash ignores version, service instance and maxsize but changes with a
 * property name. All helpers share one metadata block, Display, which the service XML tests reuse.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using SourceCode.ComponentModel;
using Xunit;

namespace SourceCode.Runtime.Services.SmartObjects.Tests
{
    /// <summary>
    /// A packaged item compared with the one on the target server, as the deployment server
    /// compares service objects and the comparison compares SmartObject definitions by hash.
    /// </summary>
    public class ComparisonTests
    {
        /// <summary>
        /// Internal so the service XML tests can build the same display metadata; the description
        /// element is always empty.
        /// </summary>
        internal static string Display(string name)
        {
            return "<metadata><display><displayname>" + name + "</displayname><description/></display></metadata>";
        }

        private static string Property(string name, string display, string type)
        {
            // Every property built here has sotype text; the XML test writes its own property
            // element instead.
            return "<property name=\"" + name + "\" type=\"" + type + "\" sotype=\"text\">" + Display(display) + "</property>";
        }

        private static string Method(string name, string type)
        {
            return "<method name=\"" + name + "\" type=\"" + type + "\">" + Display(name) + "</method>";
        }

        private static string ServiceObject(string type, string properties, string methods)
        {
            // The object is always named Customer, so a package and a target differ only in type,
            // properties and methods.
            return "<object name=\"Customer\" type=\"" + type + "\">" + Display("Customer") + "<properties>" + properties + "</properties><methods>" + methods + "</methods></object>";
        }

        [Fact]
        public void AServiceObjectOfThePackageIsComparedWithTheTargetsByDisplayName()
        {
            var package = ServiceObject("Customer",
                Property("ID", "ID", "System.Int32") + Property("Name", "Name", "System.String") + Property("Email", "Email", "System.String"),
                Method("Load", "read") + Method("Save", "update") + Method("Remove", "delete"));
            // Compared with the package, the target changes the object type, the ID type, the case
            // of Name's display name, the Load type and the case of Save's name. It lacks Email
            // and Remove, and adds Purge.
            var target = ServiceObject("CustomerEntity",
                Property("ID", "ID", "System.String") + Property("Name", "name", "System.String"),
                Method("Load", "list") + Method("SAVE", "update") + Method("Purge", "delete"));

            var differences = new ServiceObjectComparer().Compare(SmartObjects.ServiceObject.Create(package), SmartObjects.ServiceObject.Create(target));

            // The expected sequence shows what raises no difference: Name and SAVE differing only
            // in case, and Purge, which exists only on the server. It also shows the order of
            // reasons: the object first, then properties, then methods, each following the
            // package's order.
            Assert.Equal(new[]
            {
                "The object 'Customer' is of type CustomerEntity on the server but 'Customer' is of type Customer in the package.",
                "The property 'ID (ID)' is of type System.String on the server but 'ID (ID)' is of type System.Int32 in the package.",
                "The property 'Email (Email)' exists in the package but not on the server.",
                "The method 'Load' is of type list on the server but 'Load' is of type read in the package.",
                "The method 'Remove' exists in the package but not on the server.",
            }, differences.Select(d => d.Reason));
            // The third reason is the missing Email property, and its kind is PropertyMissing.
            Assert.Equal(ServiceObjectDifference.Difference.PropertyMissing, differences[2].TypeOfDifference);

            // A service object read back from its own XML has no differences.
            var read = SmartObjects.ServiceObject.Create(package);
            // Create on ToXml's output gives an object the comparer finds equal to the first, so
            // writing and reading drop nothing it compares.
            Assert.Empty(new ServiceObjectComparer().Compare(read, SmartObjects.ServiceObject.Create(read.ToXml())));
        }

        [Fact]
        public void AnXmlPropertyAndParameterKeepTheirSchemaAndDocumentWhenTheirServiceObjectIsWrittenAndReadBack()
        {
            // One fragment holds a schema declaring an order element and an instance document with
            // id 7; both the property and the parameter use it.
            const string xml = "<schema><xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"order\" /></xs:schema></schema><xmldocument><order id=\"7\" /></xmldocument>";
            var property = "<property name=\"Order\" type=\"System.String\" sotype=\"xml\">" + Display("Order") + xml + "</property>";
            var method = "<method name=\"Load\" type=\"read\">" + Display("Load") + "<parameters><parameter name=\"Filter\" sotype=\"xml\" type=\"System.String\">" + Display("Filter") + xml + "</parameter></parameters></method>";
            var read = SmartObjects.ServiceObject.Create(ServiceObject("Customer", property, method));

            var copy = SmartObjects.ServiceObject.Create(read.ToXml());

            // The casts show that sotype xml makes Create build XML-specific property and
            // parameter objects.
            var copied = (XmlServiceObjectProperty)copy.Properties[0];
            Assert.Equal("order", ((XmlSchemaElement)copied.Schema.Items[0]).Name);
            Assert.Equal("7", copied.XmlDocument.DocumentElement.GetAttribute("id"));
            var parameter = (XmlServiceObjectMethodParameter)copy.Methods[0].Parameters[0];
            Assert.Equal("order", ((XmlSchemaElement)parameter.Schema.Items[0]).Name);
            Assert.Equal("7", parameter.XmlDocument.DocumentElement.GetAttribute("id"));
        }

        private static string Hash(string definition)
        {
            // Hashes the definition's UTF-8 bytes through the stream extension.
            return new MemoryStream(Encoding.UTF8.GetBytes(definition)).ComputeSmartObjectSHA();
        }

        [Fact]
        public void ASmartObjectsHashLeavesOutItsVersionServiceInstanceAndFieldSizes()
        {
            // Placeholders 0 to 3 are the version, the metadata content, a property name and that
            // property's maxsize key.
            const string definition = "<smartobjectroot name=\"Customer\" guid=\"1b1e4a1c-6f3c-4a8e-9d5e-3a1f2b7c9d01\" version=\"{0}\"><metadata>{1}</metadata><properties><property name=\"{2}\"><key name=\"maxsize\">{3}</key></property></properties></smartobjectroot>";
            var instance = "<service><key name=\"serviceinstance\">{0}</key></service>";

            var hash = Hash(string.Format(definition, 1, string.Format(instance, "Sales"), "ID", 255));
            // Version 7 with the Staging instance and maxsize 50 hashes the same as version 1 with
            // Sales and 255.
            Assert.Equal(hash, Hash(string.Format(definition, 7, string.Format(instance, "Staging"), "ID", 50)));
            // Renaming the property from ID to Code changes the hash.
            Assert.NotEqual(hash, Hash(string.Format(definition, 1, string.Format(instance, "Sales"), "Code", 255)));
            // A definition that is not well-formed XML gives null and no exception.
            Assert.Null(Hash("<smartobjectroot name=\"Customer\">"));
        }
    }
}
