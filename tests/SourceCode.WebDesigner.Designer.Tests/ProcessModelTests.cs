/*
 * Tests process-wide checks and renames on graphs built by helpers: NewProcess adds only a level-0
 * activity, used as StartActivity, and Add appends an activity with the line leading into it.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class ProcessModelTests
    {
        static Activity Add(Process process, Activity from, long level, string name)
        {
            Activity activity = new Activity(process, level);
            activity.Name = activity.DisplayName = name;
            process.Activities.Add(activity);
            process.Lines.Add(new Line(from, activity));
            return activity;
        }

        static Process NewProcess()
        {
            Process process = new Process(null, "Default", "proj");
            process.Activities.Add(new Activity(process, 0));
            return process;
        }

        [Fact]
        public void A_client_step_after_a_server_event_is_reported_whatever_event_is_checked_first()
        {
            Process process = NewProcess();
            Activity mail = Add(process, process.StartActivity, 1, "Mail");
            // Only Mail carries a server event, SendMail; Approve after it has no wizard event.
            mail.WizardEventXml = "<Wizard name=\"SendMail\"><EventPageDetails /></Wizard>";
            Add(process, mail, 2, "Approve");

            // SendMail comes after CreateSite, which no activity uses, so the check must go on
            // past a name it finds nowhere.
            string result = process.ValidateClientActivitiesAgainstInvalidServerActivities(new List<string> { "CreateSite", "SendMail" });

            Assert.Contains("\"Approve\" may not appear after \"Mail\"", result);
        }

        [Fact]
        public void Renaming_a_data_field_renames_a_rule_value_that_has_no_field_template()
        {
            Process process = NewProcess();
            Activity approve = Add(process, process.StartActivity, 1, "Approve");
            // An outcome line with no target activity serves only to carry the rule.
            Line outcome = new Line(approve, null);
            process.Lines.Add(outcome);
            ContextRule rule = new ContextRule(0);
            // The template's Field XML names the data field Amount and holds no field template
            // element, the case the rename must still reach.
            rule.ValueTemplate = new ContextRuleTemplate("DataFieldContext", "DataField16.png",
                "<Field><Name>Amount</Name><Title>Amount</Title><Type>System.Int32</Type><ExtraData /></Field>");
            outcome.Rules.Add(rule);

            process.ChangeDataFieldNameReference("Amount", "Total");

            // The rename reaches the rule through the outcome line in process.Lines and rewrites
            // the template's Name.
            Assert.Equal("Total", rule.ValueTemplate.Name);
        }
    }
}
