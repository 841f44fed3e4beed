/*
 * Tests the smart wizard resolver on one PopulateReference step that moves the items of one item
 * reference into another, one item per call. Destination builds a process instance with Index and
 * More data fields and an ItemReferences XML field that holds two Orders items. Resolve runs the
 * resolver and then reads the Current reference back from that XML field. Calls in a test share
 * one destination, so Index and the XML field carry state from one step to the next.
 */
using System.Collections.Generic;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.SmartWizards.Runtime;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// A smart wizard's server event hands the resolver its activity destination and its
    /// configuration, whose WizardXML holds the wizard's runtime steps.
    /// </summary>
    public class SmartWizardRuntimeTests
    {
        /// <summary>
        /// Holds the WizardXML that each resolver in these tests gets as its configuration.
        /// </summary>
        public class Configuration
        {
            public string WizardXML { get; set; }
        }

        /// <summary>
        /// Adds a Folio setting that the tests never set, so they can check how an unset setting
        /// resolves.
        /// </summary>
        public class FolioConfiguration : Configuration
        {
            public string Folio { get; set; }
        }

        /// <summary>
        /// The chain runs from the runtime step through event Next to mapping NextOrder. Its method
        /// loads from Orders, saves into Current, keeps its position in the Index data field and
        /// writes its result into More.
        /// </summary>
        private const string WizardXml =
            "<SmartWizard><Runtime><RuntimeSteps><Step Event='Next' /></RuntimeSteps></Runtime>" +
            "<Events><Event Name='Next' Type='SmartObjectMapping' Target='NextOrder' /></Events>" +
            "<SmartObjectMappings><SmartObjectMapping Name='NextOrder'>" +
            "<Method Type='PopulateReference' LoadReference='Orders' SaveReference='Current' IndexField='Index' ResultField='More' />" +
            "</SmartObjectMapping></SmartObjectMappings>" +
            "<References><Reference Name='Orders' SystemName='Orders' /><Reference Name='Current' SystemName='Current' /></References>" +
            "</SmartWizard>";

        private static ActivityInstanceDestination Destination()
        {
            // Starts from an empty references root. Both references the mapping names must exist,
            // and Orders gets settings and two items whose IDs are 7 and 9.
            SOItemReferenceManager references = new SOItemReferenceManager("<itemReferences></itemReferences>");
            references.CreateItemReference("Orders", "Orders");
            references.CreateItemReference("Current", "Current");
            references.UpdateSettings("Orders", new SOSettings());
            references.AddItem("Orders", new SOItem(new Dictionary<string, string> { { "ID", "7" } }));
            references.AddItem("Orders", new SOItem(new Dictionary<string, string> { { "ID", "9" } }));

            Process process = new Process();
            // Index starts at 0, so the first step takes the first Orders item. More starts empty.
            DataFieldDefinition index = new DataFieldDefinition { m_Name = "Index", m_Type = DataType.TypeInt };
            index.LoadValueFromString("0");
            DataFieldDefinition more = new DataFieldDefinition { m_Name = "More", m_Type = DataType.TypeString };
            more.LoadValueFromString(string.Empty);
            process.m_DataFieldDefs.Add(index);
            process.m_DataFieldDefs.Add(more);
            // The references go into the ItemReferences XML field, which is where Resolve looks
            // for them after a step.
            process.m_XmlFieldDefs.Add(new XmlFieldDefinition { m_Name = "ItemReferences", m_Value = references.ItemReferencesXml });

            ProcessInstance instance = new ProcessInstance(process);
            instance.DataFields.CopyFromDef(instance, process.m_DataFieldDefs);
            instance.XmlFields.CopyFromDef(instance, process.m_XmlFieldDefs);
            return new ActivityInstanceDestination(instance, new ActivityInstance(instance, new Activity(process), null));
        }

        private static string Resolve(ActivityInstanceDestination destination)
        {
            new SmartWizardResolver(destination, new Configuration { WizardXML = WizardXml }).ResolveSmartWizardData();
            // Parses the XML field again after the step, because the test expects the resolver to
            // write the updated references there. The result is null unless Current holds exactly
            // one item.
            SOItemReferenceManager references = new SOItemReferenceManager(destination.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value);
            List<SOItem> current = references.GetItems("Current");
            return current.Count == 1 ? current[0].Properties[0].Value : null;
        }

        [Fact]
        public void ForEachStepPutsTheNextItemInTheCurrentReference()
        {
            ActivityInstanceDestination destination = Destination();
            var fields = destination.ActivityInstance.ProcessInstance.DataFields;

            // First step: Index 0 gives item 7, Index moves to 1 and More becomes "true".
            Assert.Equal("7", Resolve(destination));
            Assert.Equal(1, fields["Index"].Value);
            Assert.Equal("true", fields["More"].Value);

            Assert.Equal("9", Resolve(destination));

            // A third step runs past the two items: More turns "false" and Index goes back to 0,
            // so a later step would start over.
            Resolve(destination);
            Assert.Equal("false", fields["More"].Value);
            Assert.Equal(0, fields["Index"].Value);
        }

        [Fact]
        public void AnUnsetSettingResolvesToAnEmptyValue()
        {
            SmartWizardResolver resolver = new SmartWizardResolver(Destination(), new FolioConfiguration { WizardXML = WizardXml });

            // With a default of string.Empty, asking for the unset Folio gives back an empty
            // value.
            Assert.Equal(string.Empty, resolver.getControlValue("Folio", string.Empty));
        }
    }
}
