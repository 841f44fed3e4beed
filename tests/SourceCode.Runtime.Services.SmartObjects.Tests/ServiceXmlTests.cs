/*
 * Reads a service instance whose extender element is empty and checks its name and extendible
 * flag. Builds the execute package of an extend object read from XML and checks the name and guid
 * it carries. Writes a service key whose value is an object element with accented letters and
 * checks the written name.
 */
using System;
using System.Xml.Linq;
using Xunit;

namespace SourceCode.Runtime.Services.SmartObjects.Tests
{
    /// <summary>
    /// Service instances, extend objects and service keys as the runtime service reads them from
    /// the server and writes them back.
    /// </summary>
    public class ServiceXmlTests
    {
        [Fact]
        public void AServiceInstanceWithAnEmptyExtenderIsReadAsNotExtendible()
        {
            var instance = new ServiceInstance();

            // The guid is new on each run because only the name and the empty serviceextend
            // element are checked.
            instance.FromXml("<serviceinstance name=\"Sales\" guid=\"" + Guid.NewGuid() + "\" type=\"SmartBox\">" + ComparisonTests.Display("Sales") + "<serviceextend /></serviceinstance>");

            Assert.Equal("Sales", instance.Name);
            Assert.False(instance.IsExtendible);
        }

        [Fact]
        public void AnExtendObjectReadFromItsXmlBuildsTheExtendPackage()
        {
            var guid = Guid.NewGuid();
            var extendObject = ExtendObject.Create("<objectdata name=\"Orders\" type=\"smartbox\" guid=\"" + guid + "\">" + ComparisonTests.Display("Orders") + "</objectdata>");
            extendObject.ExtendRequest = ServiceExtendRequest.Create;

            // The package nests the object's data under serviceinstance, serviceextend and
            // objects, keeping its name and guid.
            var package = XElement.Parse(extendObject.BuildExecutePackage());

            Assert.Equal("serviceinstance", package.Name.LocalName);
            var objectData = package.Element("serviceextend").Element("objects").Element("objectdata");
            Assert.Equal("Orders", (string)objectData.Attribute("name"));
            Assert.Equal(guid.ToString(), (string)objectData.Attribute("guid"));
        }

        [Fact]
        public void AServiceKeyHoldingAnObjectKeepsItsAccentedLettersWhenWritten()
        {
            // The value is markup, and the written key must hold it as a child object element, not
            // as escaped text.
            var key = new ServiceElementDefinition { Name = "config", Value = "<object name=\"Caf\u00e9 M\u00fcller\"></object>" };

            var written = XElement.Parse(key.ToXml());

            Assert.Equal("Caf\u00e9 M\u00fcller", (string)written.Element("object").Attribute("name"));
        }
    }
}
