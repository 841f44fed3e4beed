/*
 * Groups small rule checks on the workflow object model. They cover how ComponentController
 * resolves reference paths and rejects input it cannot load, and how the type converters map
 * between .NET types, the designer's ConfiguredSmartFieldTypes and SmartObject property types.
 * They also cover how SmartWizardControlConverter turns JSON into wizard controls.
 */
using System;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using Xunit;

namespace SourceCode.WebDesigner.Framework.Tests
{
    public class RulesTests
    {
        [Fact]
        public void ControllerResolvesOnlySingleMatchesAndLoadsOnlyObjects()
        {
            using (var controller = new ComponentController())
            {
                controller.LoadFromJson<K2Process>(ObjectModelTests.ProcessJson);
                // Both nodes have no custom title: a clause that picks several members resolves to nothing.
                Assert.Null(controller.ResolveReference<Activity>("nodes[{\"customTitle\":false}]"));
                // A leading "root." is accepted, and the path still reaches the end node by its
                // internalId.
                Assert.Equal("End", controller.ResolveReference<Activity>("root.nodes[{\"internalId\":2}]").systemName);
                // A clause that matches no member also resolves to null rather than throwing.
                Assert.Null(controller.ResolveReference<Activity>("nodes[{\"internalId\":9}]"));
                // No importer is found for a plain HTTP URI, and the answer is null.
                Assert.Null(controller.GetImporter<object>(new Uri("http://localhost/")));
                // A JSON array is not an object, so the load fails with InvalidCastException.
                Assert.Throws<InvalidCastException>(() => controller.LoadFromJson<K2Process>("[]"));
            }
        }

        [Fact]
        public void TypesMapBetweenDotNetSmartObjectsAndTheDesigner()
        {
            Assert.Equal(ConfiguredSmartFieldTypes.number, ConfiguredSmartFieldTypesConverter.FromDotNetType(typeof(int)));
            // A nullable int is not treated as a number; it falls back to the object type.
            Assert.Equal(ConfiguredSmartFieldTypes.@object, ConfiguredSmartFieldTypesConverter.FromDotNetType(typeof(int?)));
            Assert.Equal(typeof(decimal), ConfiguredSmartFieldTypesConverter.ToDotNetType(ConfiguredSmartFieldTypes.@decimal));
            // userEmail has no .NET type of its own and maps to object.
            Assert.Equal(typeof(object), ConfiguredSmartFieldTypesConverter.ToDotNetType(ConfiguredSmartFieldTypes.userEmail));
            Assert.Equal(SmartObjectItemTypes.autoNumber, SmartObjectItemTypesConverter.FromSmartObjectPropertyType(PropertyType.Autonumber));
            Assert.Equal(SmartObjectItemTypes.xml, SmartObjectItemTypesConverter.FromSmartObjectPropertyType(PropertyType.Xml));
        }

        [Fact]
        public void WizardControlsAreReadAsTheirTypeAndShownByDefault()
        {
            var converter = new SmartWizardControlConverter();
            // The "type" value picks the control class. Setting "enabled" to "no" turns
            // enabledValue off, while visibleValue, which is not given, defaults to true.
            var textBox = converter.ConvertSmartWizardControl(JObject.Parse("{ 'type': 'TextBox', 'enabled': 'no' }"));
            Assert.IsType<SmartWizardTextBox>(textBox);
            Assert.True(textBox.visibleValue);
            Assert.False(textBox.enabledValue);
            // A type with no class of its own, such as Label, yields exactly the base
            // SmartWizardControl, not a subclass.
            Assert.Equal(typeof(SmartWizardControl), converter.ConvertSmartWizardControl(JObject.Parse("{ 'type': 'Label' }")).GetType());
        }
    }
}
