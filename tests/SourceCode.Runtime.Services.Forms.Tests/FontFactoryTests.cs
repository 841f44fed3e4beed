/*
 * Builds one font record, asks the factory for its model item with members included, and checks
 * the item's name, namespace, locked flag and FontFamily property value.
 */
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Forms.Management;
using SourceCode.Runtime.Services.Forms.Factories;
using Xunit;

namespace SourceCode.Runtime.Services.Forms.Tests
{
    /// <summary>
    /// The font service's model item, as its factory builds it from a registered font.
    /// </summary>
    public class FontFactoryTests
    {
        [Fact]
        public void AFontBecomesALockedModelItemCarryingItsFamily()
        {
            var font = new Font { Name = "Corporate", FontFamily = "Segoe UI" };
            // The options ask for members because the assertions below read the FontFamily
            // property from the item's members.
            var options = GetItemOptions.CreateInclude(new TypeRef("Corporate", "urn:SourceCode/SmartForms/Font"), GetOptionFlags.IncludeMembers);
            GetItemResult result = null;

            // Generate fills result through its ref parameter, so result starts as null and is
            // read only after the factory is disposed.
            using (var factory = new FontFactory())
                factory.Generate(font, options, ref result);

            var type = Assert.IsType<ComplexType>(result.Result);
            Assert.Equal("Corporate", type.Name);
            Assert.Equal("urn:SourceCode/SmartForms/Font", type.Namespace);
            // Locked is tested as a single bit, so other flags may be set alongside it.
            Assert.True((type.Flags & ComplexTypeFlags.Locked) != 0);
            var family = type.Members.OfType<Property>().Single(p => p.Name == "FontFamily");
            Assert.Equal("Segoe UI", ((ValueRef)family.Value).Value);
        }
    }
}
