/*
 * Builds a bare process instance with two string fields and hands the resolver an activity
 * destination plus a configuration dictionary. The definition's single runtime step "Copy" targets
 * the DataMapping event "CopyEvent", whose mapping set maps control In to control Out. In's title
 * "{SourceField}" is filled from the configuration entry "SourceField" = "Amount" and Out's title
 * is "Target", so resolving copies Amount's "42" into Target.
 */
using System.Collections.Generic;
using SourceCode.KO;
using SourceCode.Workflow.SmartWizards.Runtime.Resolver;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// A web designer smart wizard's server event hands the JSON resolver its activity destination and
    /// its configuration, which holds the wizard definition and the values of its controls.
    /// </summary>
    public class SmartWizardJsonResolverTests
    {
        /// <summary>
        /// Single-quoted JSON in which each part refers to the next by name: step target, then
        /// event, then mapping set, then data fields.
        /// </summary>
        private const string DefinitionJson =
            "{'componentId':60001," +
            "'runtime':{'componentId':60022,'steps':[{'componentId':60023,'name':'Copy','target':'CopyEvent'}]}," +
            "'events':[{'componentId':60031,'name':'CopyEvent','type':'DataMapping','target':'CopySet'}]," +
            "'dataMappingSets':[{'componentId':60017,'name':'CopySet','dataMappings':[{'componentId':60015,'inputControl':'In','returnControl':'Out'}]}]," +
            "'dataFields':[{'componentId':60035,'name':'In','title':'{SourceField}'},{'componentId':60035,'name':'Out','title':'Target'}]}";

        /// <summary>
        /// Makes a string field definition and loads its starting value from text.
        /// </summary>
        private static DataFieldDefinition Field(string name, string value)
        {
            DataFieldDefinition field = new DataFieldDefinition { m_Name = name, m_Type = DataType.TypeString };
            field.LoadValueFromString(value);
            return field;
        }

        [Fact]
        public void DataMappingStepCopiesTheFieldThatAControlValueNames()
        {
            Process process = new Process();
            process.m_DataFieldDefs.Add(Field("Amount", "42"));
            process.m_DataFieldDefs.Add(Field("Target", string.Empty));
            ProcessInstance instance = new ProcessInstance(process);
            // CopyFromDef creates the instance's fields from the definitions, so Target exists,
            // empty, before the resolver writes to it.
            instance.DataFields.CopyFromDef(instance, process.m_DataFieldDefs);
            ActivityInstanceDestination destination = new ActivityInstanceDestination(instance, new ActivityInstance(instance, new Activity(process), null));

            // The two empty arrays mean the wizard has no external references and no item
            // references to resolve.
            Dictionary<string, object> configuration = new Dictionary<string, object>
            {
                { "SmartWizardDefinitionJson", DefinitionJson },
                { "ExternalReferenceDefinitionJson", "[]" },
                { "ItemReferencesConfigurationJson", "[]" },
                { "SourceField", "Amount" }
            };
            new SmartWizardJsonResolver(destination, configuration).ResolveSmartWizardData();

            Assert.Equal("42", instance.DataFields["Target"].Value);
        }
    }
}
