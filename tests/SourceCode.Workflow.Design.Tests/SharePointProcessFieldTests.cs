/*
 * Validates sample XML against the two embedded process field schemas, checking that each schema
 * accepts its own kind of value and rejects the other's.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class SharePointProcessFieldTests
    {
        // Creating the fields themselves needs a Process, which only the licence check hands out.
        private const string DefaultSchema = "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml";
        private const string UsersGroupsSchema = "SourceCode.Workflow.Design.SharePoint.ProcessFields.UsersGroups.xml";

        [Fact]
        public void TheFieldSchemasTellAnItemsFieldFromAUsersAndGroupsField()
        {
            // The value the runtime writes into an items field, and the metadata of a users and groups field.
            const string items = "<Items Type=\"ListItem\"><Item ID=\"1\"><SiteURL>http://localhost/</SiteURL><ListURL /><FolderURL /><Item>4</Item><URL /><Source /></Item></Items>";
            const string usersGroups = "<UsersGroups Type=\"UsersGroups\"></UsersGroups>";

            // Each sample must pass its own schema and fail the other one; that cross-check is
            // what tells the two field kinds apart.
            Assert.Empty(Validate(items, DefaultSchema));
            Assert.NotEmpty(Validate(items, UsersGroupsSchema));
            Assert.Empty(Validate(usersGroups, UsersGroupsSchema));
            Assert.NotEmpty(Validate(usersGroups, DefaultSchema));
        }

        /// <summary>
        /// Because a handler is attached, validation problems are added to the list instead of
        /// being thrown, and reading runs to the end of the document; an empty list means the XML
        /// is valid.
        /// </summary>
        private static List<string> Validate(string xml, string schemaName)
        {
            var errors = new List<string>();
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            // The schema text comes from the named embedded resource and is compiled into the
            // reader settings before any XML is read.
            settings.Schemas.Add(XmlSchema.Read(new StringReader(StaticClass.GetEmbeddedResource(schemaName)), null));
            settings.ValidationEventHandler += (s, e) => errors.Add(e.Message);
            using (var reader = XmlReader.Create(new StringReader(xml), settings))
                while (reader.Read()) { }
            return errors;
        }
    }
}
