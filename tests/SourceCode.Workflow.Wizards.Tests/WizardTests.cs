/*
 * Tests how the wizard framework picks an initialization path from a definition's saved status,
 * how Finish depends on the current page, and when the Enabled change event fires. TestWizard
 * records which initialization override ran. Page lets a test decide the result of Validate and
 * counts calls to Deactivate. SaveAndLoad round-trips a definition through serialization, so a
 * second wizard sees the status the first one left behind.
 */
using System.Collections.Generic;
using System.IO;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// An empty subclass that supplies a concrete definition type for the serializer.
        /// </summary>
        public class TestWizardDefinition : WizardDefinition
        {
        }

        /// <summary>
        /// Records which initialization the framework picked.
        /// </summary>
        private class TestWizard : Wizard
        {
            /// <summary>
            /// Names are added in call order. Each override also calls its base so the framework
            /// still does its own setup.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public TestWizard(WizardDefinition definition)
            {
                // The definition is set before Initialize, which chooses its path from the
                // definition's status.
                Definition = definition;
            }

            public override void InitializeForNewExecution(WizardInitializeArgs e) { Calls.Add("New"); base.InitializeForNewExecution(e); }
            public override void InitializeForNewDelayedExecution(WizardInitializeArgs e) { Calls.Add("NewDelayed"); base.InitializeForNewDelayedExecution(e); }
            public override void InitializeForDelayedExecution(WizardInitializeArgs e) { Calls.Add("Delayed"); base.InitializeForDelayedExecution(e); }
            public override void InitializeForReExecution(WizardInitializeArgs e) { Calls.Add("ReExecution"); base.InitializeForReExecution(e); }
        }

        /// <summary>
        /// A page whose validation the test decides.
        /// </summary>
        private class Page : IWizardPage
        {
            /// <summary>
            /// Validate returns Valid. Deactivations lets a test see whether Finish left the page.
            /// </summary>
            public bool Valid = true;
            public int Deactivations;
            public bool Visible { get; set; } = true;
            public bool Enabled { get; set; } = true;
            public string PageHelpIndex => null;
            /// <summary>
            /// The accessors drop every handler, so these events never reach anyone.
            /// </summary>
            public event System.EventHandler VisibilityChanged { add { } remove { } }
            public event System.EventHandler EnabledChanged { add { } remove { } }
            public bool Activate() => true;
            public bool Deactivate() { Deactivations++; return true; }
            public bool Validate() => Valid;
            public void AfterPageDisplayed() { }
            public void SetPluginContext() { }
            public void Dispose() { }
        }

        /// <summary>
        /// Writes the object to a string and reads it back with a separate provider, so the result
        /// is a new instance of type T.
        /// </summary>
        private static T SaveAndLoad<T>(T item) where T : PersistableObject
        {
            using (SerializationInfoProvider provider = new SerializationInfoProvider())
            using (StringWriter writer = new StringWriter())
            {
                provider.Save(item, writer);
                using (SerializationInfoProvider loader = new SerializationInfoProvider())
                    return (T)loader.Load(new StringReader(writer.ToString()));
            }
        }

        [Fact]
        public void FinishedWizardIsSavedExecutedAndRunsAgainAsReExecution()
        {
            TestWizard wizard = new TestWizard(new TestWizardDefinition());
            // A fresh definition takes the New path. Finishing marks it Executed, and the reloaded
            // copy then takes the ReExecution path.
            wizard.Initialize(new WizardInitializeArgs(null));
            wizard.Execute(null);
            Assert.True(wizard.Finish(null));

            TestWizard again = new TestWizard(SaveAndLoad(wizard.Definition));
            again.Initialize(new WizardInitializeArgs(null));

            Assert.Equal(new[] { "New" }, wizard.Calls);
            Assert.Equal(WizardStatus.Executed, again.Status);
            Assert.Equal(new[] { "ReExecution" }, again.Calls);
        }

        [Fact]
        public void DelayedWizardIsConfiguredLaterFromItsSavedStatus()
        {
            TestWizard wizard = new TestWizard(new TestWizardDefinition());
            // Passing true asks for delayed configuration, so the NewDelayed path runs. The saved
            // status then sends the reloaded copy down the Delayed path.
            wizard.Initialize(new WizardInitializeArgs(null, true));

            TestWizard later = new TestWizard(SaveAndLoad(wizard.Definition));
            later.Initialize(new WizardInitializeArgs(null));

            Assert.Equal(new[] { "NewDelayed" }, wizard.Calls);
            Assert.Equal(new[] { "Delayed" }, later.Calls);
            Assert.Equal(WizardStatus.Delayed, later.Status);
        }

        [Fact]
        public void FinishNeedsTheCurrentPageToValidateAndCancelCompletesNothing()
        {
            Page page = new Page { Valid = false };
            TestWizard wizard = new TestWizard(new TestWizardDefinition()) { CurrentPage = page };
            wizard.Initialize(new WizardInitializeArgs(null));

            // An invalid page makes Finish return false without deactivating the page. Cancel
            // succeeds but leaves the status at New.
            Assert.False(wizard.Finish(null));
            Assert.Equal(0, page.Deactivations);
            Assert.True(wizard.Cancel(null));
            Assert.Equal(WizardStatus.New, wizard.Status);

            page.Valid = true;
            // Once the page validates, Finish deactivates it exactly once and marks the wizard
            // Executed.
            Assert.True(wizard.Finish(null));
            Assert.Equal(1, page.Deactivations);
            Assert.Equal(WizardStatus.Executed, wizard.Status);
        }

        [Fact]
        public void TheDesignersWizardIconHearsOnlyRealChangesOfEnabled()
        {
            TestWizard wizard = new TestWizard(new TestWizardDefinition());
            int changes = 0;
            ((IPropertyWizard)wizard).EnabledChanged += (sender, e) => changes++;

            // Enabled already starts true, so only the change to false raises the event. Setting
            // false a second time raises nothing, which leaves one change.
            wizard.Enabled = true;
            wizard.Enabled = false;
            wizard.Enabled = false;

            Assert.Equal(1, changes);
            Assert.False(((IPropertyWizard)wizard).Enabled);
        }
    }
}
