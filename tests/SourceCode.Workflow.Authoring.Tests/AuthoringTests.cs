/*
 * Exercises the workflow authoring model: licence gating of processes, validation messages, data
 * field typing and scope, line and outcome links, code file templates, and client event
 * placeholders. Round trips go through Kprx, which writes .kprx XML and reads it back with
 * SerializationInfoProvider. Each test builds its objects in memory. Only the licence test touches
 * the file system, through a temp file that it deletes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using Xunit;

namespace SourceCode.Workflow.Authoring.Tests
{
    public class AuthoringTests
    {
        [Fact]
        public void AProcessIsOnlyBuiltOrLoadedBehindTheLicence()
        {
            // No licence configuration ships, so the licence provider refuses every process.
            var built = Assert.Throws<TypeInitializationException>(() => new DefaultProcess());
            // TypeName names the type whose static initializer failed, which is the licence
            // provider and not DefaultProcess.
            Assert.Equal("SourceCode.Framework.K2LicenseProvider", built.TypeName);

            // A random name under the temp folder, so concurrent runs cannot share a file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".kprx");
            // Names DefaultProcess with its assembly's full name, so Load resolves the same
            // licence-gated type.
            File.WriteAllText(file, "<Process Type=\"SourceCode.Workflow.Design.DefaultProcess\" Assembly=\"" + typeof(DefaultProcess).Assembly.FullName + "\" Version=\"4\"><Name>P1</Name></Process>");
            try
            {
                // Load creates the process by reflection, so the initializer failure arrives
                // wrapped in TargetInvocationException.
                var loaded = Assert.Throws<System.Reflection.TargetInvocationException>(() => Process.Load(file));
                Assert.IsType<TypeInitializationException>(loaded.InnerException);
            }
            finally
            {
                // Runs even when Load does not throw as expected, so the temp file never lingers.
                File.Delete(file);
            }
        }

        [Fact]
        public void AnActivityWithItsEventsAndDataFieldsIsValidatedSavedAndLoadedBack()
        {
            var activity = new DefaultActivity { Name = "Approve" };
            // An int gives an Integer field. The byte array checks that binary values survive the
            // XML round trip.
            activity.DataFields.Add(new DataField("Amount", 5));
            activity.DataFields.Add(new DataField("Scan", new byte[] { 1, 2, 3 }));
            activity.Events.Add(new ClientEvent { Name = "Review" });
            activity.Events.Add(new ServerEvent { Name = "Notify" });

            // Validate is reached through the explicit interface. The activity has no incoming
            // lines, so that error is expected.
            var errors = ((IValidationContainer)activity).Validate();
            Assert.Contains(errors, e => e.Message == "Activity 'Approve' has no lines leading to it.");

            var loaded = Kprx.Load<DefaultActivity>(Kprx.Save(activity));

            Assert.Equal("Approve", loaded.Name);
            DataField amount = loaded.DataFields["Amount"];
            Assert.Equal(DataTypes.Integer, amount.Type);
            Assert.Equal(5, amount.Value);
            // Destination is the scope an activity gives a field when it is added (the scope test
            // below shows the same thing).
            Assert.Equal(FieldScope.Destination, amount.Scope);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])loaded.DataFields["Scan"].Value);
            // The events come back in the order they were added.
            Assert.Equal(new[] { "Review", "Notify" }, loaded.Events.Cast<Event>().Select(e => e.Name));
            var review = Assert.IsType<ClientEvent>(loaded.Events["Review"]);
            Assert.Equal(EventTypes.Client, review.Type);
            Assert.IsType<WindowsWorkflowExtender>(review.EventItem.Extender);
        }

        [Fact]
        public void ADataFieldTakesOnlySupportedValuesAndTheScopeOfItsParent()
        {
            var field = new DataField("Rate", 1);
            // A float is refused. The failed assignment leaves the field's Integer type unchanged.
            var unsupported = Assert.Throws<NotSupportedException>(() => field.Value = 1.5f);
            Assert.Equal("The type of the value is not supported by a data field.", unsupported.Message);
            Assert.Equal(DataTypes.Integer, field.Type);

            var activity = new DefaultActivity { Name = "Approve" };
            activity.DataFields.Add(field);
            // Adding the field to an activity sets its scope to Destination.
            Assert.Equal(FieldScope.Destination, field.Scope);
            field.Scope = FieldScope.Activity;
            // Process scope is refused for a field under an activity, and the earlier Activity
            // scope stays.
            Assert.Throws<InvalidOperationException>(() => field.Scope = FieldScope.Process);
            Assert.Equal(FieldScope.Activity, field.Scope);
        }

        [Fact]
        public void ALineMustJoinTwoActivitiesAndALoopNeedsARule()
        {
            var first = new DefaultActivity { Name = "First" };
            var line = new DefaultLine { Name = "Next" };

            // Single also asserts that there is exactly one message. An unconnected line is an
            // error, not a warning.
            var unconnected = ((IValidationContainer)line).Validate().Single();
            Assert.Equal("Line 'Next' needs to be connected to a start and a finish activity.", unconnected.Message);
            Assert.False(unconnected.IsWarning);

            // Both ends on the same activity form a loop, which is reported only as a warning.
            line.StartActivity = first;
            line.FinishActivity = first;
            var loop = ((IValidationContainer)line).Validate().Single();
            Assert.True(loop.IsWarning);
        }

        [Fact]
        public void ACodeFileKeepsTheTemplateItMergesWhenItsContentIsRead()
        {
            // Loading sets the content first and the template after it, as here.
            var file = new CodeFile { OriginalFileName = "Rule.cs", Content = "return true;" };
            new WindowsWorkflowExtender().CodeFiles.Add(file);
            file.Template = new CodeFileTemplate("class Rule { $content$ }", "return true;");

            // Reading merges the stored body into the template's $content$ marker. The second read
            // must give the same text and not wrap the body again.
            Assert.Equal("class Rule { return true; }", file.Content);
            Assert.Equal("class Rule { return true; }", file.Content);
        }

        [Fact]
        public void DisconnectingTheStartOfALineClearsItsOutcome()
        {
            var activity = new DefaultActivity { Name = "Approve" };
            var approved = new Outcome("Approved", "Approved");
            activity.Outcomes.Add(approved);
            var line = new DefaultLine { Name = "Next", StartActivity = activity, Outcome = approved };

            // The outcome belongs to the old start activity's Outcomes, so clearing the start
            // clears Outcome as well.
            line.StartActivity = null;

            Assert.Null(line.StartActivity);
            Assert.Null(line.Outcome);
        }

        [Fact]
        public void TheDesignerLayoutKeepsTheUsersSettingsWhenSavedLoadedAndCopied()
        {
            var view = new ProcessView { GridSize = new Size(6, 6) };
            // The grid size must survive a save and load, not fall back to a default.
            Assert.Equal(new Size(6, 6), Kprx.Load<ProcessView>(Kprx.Save(view)).GridSize);

            var activity = new ProcessViewActivityLayoutData { IsMinimizedLabelVisible = false };
            Assert.False(Kprx.Load<ProcessViewActivityLayoutData>(Kprx.Save(activity)).IsMinimizedLabelVisible);

            // The designer backs a line's layout up with a copy before a drag it may abort.
            var line = new ProcessViewLineLayoutData
            {
                Name = Guid.NewGuid().ToString("B"),
                StartOffsetMinimized = new Point(3, 4),
                EndOffsetMinimized = new Point(5, 6),
                EndDirectionMinimized = ProcessViewLineDirections.Left,
                LabelDragged = true
            };
            // Clone copies the minimized offsets, the direction and the dragged-label flag, which
            // is the state a cancelled drag restores.
            var copy = line.Clone<ProcessViewLineLayoutData>();
            Assert.Equal(new Point(3, 4), copy.StartOffsetMinimized);
            Assert.Equal(new Point(5, 6), copy.EndOffsetMinimized);
            Assert.Equal(ProcessViewLineDirections.Left, copy.EndDirectionMinimized);
            Assert.True(copy.LabelDragged);
        }

        [Fact]
        public void AnActivityKeepsDaylightSavingTurnedOffInItsOwnWorkingHoursWhenSavedAndLoaded()
        {
            var activity = new DefaultActivity { Name = "Approve" };
            // With UseParentSettings off the activity has its own working hours, and its false
            // daylight-saving flag must come back false.
            activity.WorkingHours.UseParentSettings = false;
            activity.WorkingHours.SupportDayLightSavings = false;

            Assert.False(Kprx.Load<DefaultActivity>(Kprx.Save(activity)).WorkingHours.SupportDayLightSavings);
        }

        [Fact]
        public void AClientEventHandsOutReadOnlyPlaceHoldersAndTakesBackTheChannelsItSends()
        {
            // Sending to the internet with a URL gives the item an "Internet URL" placeholder.
            var item = new ClientEventItem { SendToInternet = true, InternetUrl = new K2Field(new ValueTypePart("http://tasks/")) };
            IPlaceHolderContainer container = item;

            PlaceHolderCollection placeHolders = container.GetPlaceHolders();
            Assert.True(placeHolders.Contains("Internet URL"));
            // GetPlaceHolders hands out a read-only collection. Add throws a plain Exception
            // carrying this message.
            var readOnly = Assert.Throws<Exception>(() => placeHolders.Add(new PlaceHolder("Other", new K2Field(), true)));
            Assert.Equal("The placeholder collection is read-only.", readOnly.Message);

            var replaced = new K2Field(new ValueTypePart("http://other/"));
            // A collection owned by the item can be edited. SetPlaceHolders matches entries by
            // name and takes the new field object itself.
            var edited = new PlaceHolderCollection(item);
            edited.Add(new PlaceHolder("Internet URL", replaced, true));
            edited.Add(new PlaceHolder("Mobile URL", new K2Field(new ValueTypePart("http://mobile/")), true));
            container.SetPlaceHolders(edited);

            Assert.Same(replaced, item.InternetUrl);
            // The item sends only to the internet, and the offered Mobile URL leaves MobileUrl
            // empty.
            Assert.True(K2Field.IsNullOrEmpty(item.MobileUrl));
        }
    }
}
