/*
 * Builds an Employee SmartObject from an inline definition and checks how a SmartObjectFieldPart
 * is configured from one of its methods. The checks cover identity, display names, method type,
 * properties, inputs and their required flags, and the description text. It then confirms these
 * survive a Kprx save and load, that a list method gives a list part, and that a part for the
 * object alone has no inputs.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class SmartObjectFieldPartTests
    {
        /// <summary>
        /// Every display name is the given name plus " Name", which is why the Create method's
        /// display name is "Create Name".
        /// </summary>
        private static string Meta(string name) =>
            "<metadata><display><displayname>" + name + " Name</displayname><description>" + name + "</description></display></metadata>";

        private static string Property(string name, string type) =>
            "<property name=\"" + name + "\" type=\"" + type + "\" unique=\"false\">" + Meta(name) + "</property>";

        private static readonly Guid EmployeeGuid = new Guid("6b7f1a2e-3c4d-4e5f-8a9b-0c1d2e3f4a5b");

        /// <summary>
        /// Create takes Name and Joined, requires only Name, and returns ID; GetList is a list
        /// method returning ID and Name. ID is a Number, Name is Text, and Joined is a DateTime.
        /// </summary>
        private static SmartObject Employee() => new SmartObjectClientServer().GetSmartObjectInstance(
            "<smartobjectroot name=\"Employee\" guid=\"" + EmployeeGuid + "\" version=\"3\">" + Meta("Employee") +
            "<properties>" + Property("ID", "Number") + Property("Name", "Text") + Property("Joined", "DateTime") + "</properties><methods>" +
            "<method name=\"Create\" type=\"create\" transaction=\"false\">" + Meta("Create") +
            "<input><property name=\"Name\" /><property name=\"Joined\" /></input><requiredproperties><property name=\"Name\" /></requiredproperties>" +
            "<returnproperties><property name=\"ID\" /></returnproperties></method>" +
            "<method name=\"GetList\" type=\"list\" transaction=\"false\">" + Meta("GetList") +
            "<returnproperties><property name=\"ID\" /><property name=\"Name\" /></returnproperties></method>" +
            "</methods></smartobjectroot>");

        [Fact]
        public void ASmartObjectFieldPartIsConfiguredFromAMethodOfItsSmartObject()
        {
            var part = new SmartObjectFieldPart(Employee(), "Create", false);
            // Selecting the ID return is what makes the description end with "Return: ID (Number)"
            // and the loaded part's ValueType long.
            part.Properties.Returns["ID"].IsSelected = true;

            Assert.Equal(EmployeeGuid, part.SmartObjectGuid);
            Assert.Equal("Employee", part.Name.DesignTimeValue);
            Assert.Equal("Create Name", part.MethodDisplayName.DesignTimeValue);
            Assert.Equal("create", part.MethodType.DesignTimeValue);
            Assert.False(part.IsSmartObjectOnly);
            // Properties holds all three properties of the object, not only those the Create
            // method uses.
            Assert.Equal(new[] { "ID", "Joined", "Name" }, part.Properties.Properties.Keys.Cast<string>().OrderBy(k => k));
            Assert.True(part.Properties.Inputs["Name"].IsRequired);
            Assert.False(part.Properties.Inputs["Joined"].IsRequired);
            Assert.Equal("DateTime", part.Properties.Inputs["Joined"].Type);
            // Line breaks are normalised to "\n", so the expected text holds whatever
            // Environment.NewLine is on the machine running the test.
            Assert.Equal("SmartObject\nName: Employee\nMethod: Create Name\nReturn: ID (Number)", part.Description.Replace(Environment.NewLine, "\n"));

            var loaded = Kprx.Load<SmartObjectFieldPart>(Kprx.Save(part));
            Assert.Equal(EmployeeGuid, loaded.SmartObjectGuid);
            Assert.Equal("Create", loaded.MethodName.DesignTimeValue);
            Assert.True(loaded.Properties.Returns["ID"].IsSelected);
            // The selected return ID is a Number property, and the loaded part reports its value
            // type as long.
            Assert.Equal(typeof(long), loaded.ValueType);

            // A list method's part is a list, and a part for the object alone has no method.
            Assert.True(new SmartObjectFieldPart(Employee(), "GetList", true).IsList);
            // This constructor takes only the SmartObject; the part has no method, so it has no
            // inputs.
            var objectOnly = new SmartObjectFieldPart(Employee());
            Assert.True(objectOnly.IsSmartObjectOnly);
            Assert.Empty(objectOnly.Properties.Inputs.Keys);
        }
    }
}
