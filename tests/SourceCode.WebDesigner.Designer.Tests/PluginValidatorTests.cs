/*
 * Tests two plug-in validators against a bare process: the SmartObject wizard validator, which
 * checks that an exposed return maps to an existing data field, and the process rights validator,
 * which reads saved start rights XML onto the process. The helpers build the wizard XML of one
 * activity and the expression naming a field.
 */
using System.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights;
using SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class PluginValidatorTests
    {
        static Activity SmartObjectActivity(Process process, string returnValue)
        {
            Activity activity = new Activity(process, 0);
            activity.Name = activity.DisplayName = "Lookup";
            // The return value is itself expression XML, so it is escaped with
            // SecurityElement.Escape to sit as text inside Value.
            activity.WizardEventXml =
                "<Wizard name=\"SmartObject\"><EventPageDetails /><EventItemProperties><SmartObject><Returns>" +
                "<Return><Name>Total</Name><Exposed>true</Exposed><Value>" +
                System.Security.SecurityElement.Escape(returnValue) + "</Value></Return>" +
                "</Returns></SmartObject></EventItemProperties></Wizard>";
            return activity;
        }

        /// <summary>
        /// Builds an expression whose only part is an ExpressionField naming a data field by its
        /// text.
        /// </summary>
        static string FieldValue(string name)
        {
            return "<Expression><ExpressionField><Text>" + name + "</Text></ExpressionField></Expression>";
        }

        [Fact]
        public void SmartObjectReturnMappedToMissingDataFieldIsReported()
        {
            Process process = new Process(null, "Default", "proj");
            DataField field = new DataField();
            field.Name = "Amount";
            process.DataFields.Add(field);
            SOValidator validator = new SOValidator();

            // AMOUNT finds the field Amount, so the lookup ignores case, and a valid activity
            // yields the empty string.
            Assert.Equal(string.Empty, validator.Validate(process, SmartObjectActivity(process, FieldValue("AMOUNT"))));
            string message = validator.Validate(process, SmartObjectActivity(process, FieldValue("Gone")));
            Assert.Contains("Total", message);
            // The message names the return, Total, and ends with a carriage return and line feed.
            Assert.EndsWith("\r\n", message);
        }

        [Fact]
        public void StartRightsAreLoadedOntoTheProcessOnlyOnce()
        {
            Process process = new Process(null, "Default", "proj");
            string saved = "<StartRights><StartRight><Destination><Value>U:DOMAIN\\bob</Value></Destination>" +
                "<Start>true</Start><View>false</View><ViewParticipate>false</ViewParticipate><Admin>false</Admin></StartRight></StartRights>";
            ProcessRightsValidator validator = new ProcessRightsValidator();
            string message;

            // The same saved XML is applied twice; the second call must not add another start
            // right.
            Assert.True(validator.IsProcessValid(process, saved, out message));
            Assert.True(validator.IsProcessValid(process, saved, out message));

            // StartRightsSaved is set once the rights have been read onto the process.
            Assert.True(process.StartRightsSaved);
            Assert.Single(process.StartRights);
            // A single right with Start true shows the StartRight element was read once.
            Assert.True(process.StartRights.Single().Start);
        }
    }
}
