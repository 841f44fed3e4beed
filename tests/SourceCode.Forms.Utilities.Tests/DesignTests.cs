/*
 * Tests cover loading definitions across versions, merging identities between two copies of a
 * definition, writing definition maps as JSON, and the sub-form instance upgrade helper. Each test
 * builds forms and views in memory and serializes them with ToXml where a loader or copy needs
 * XML. It then runs one utility and asserts on the objects it changed. Two private providers
 * answer the lookups those utilities make: one finds no linked definitions, and the other returns
 * one sub-form's XML by its guid.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Design.Merging;
using SourceCode.Forms.Design.Merging.Hashing;
using SourceCode.Forms.Design.Upgrading;
using Xunit;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Tests
{
    public class DesignTests
    {
        // Definitions are written at the current version; the tests rewrite the root's Version attribute.
        private static string AtVersion(string xml, int version)
        {
            // The count of 1 rewrites only the first match, so for version 28 the first
            // Version="…" becomes Version="28" and any later Version attributes in nested elements
            // stay as they are.
            return new System.Text.RegularExpressions.Regex("Version=\"\\d+\"").Replace(xml, "Version=\"" + version + "\"", 1);
        }

        [Fact]
        public void LoadForm_OlderDefinition_RunsTheNewerStepsAndReportsTheUpgrade()
        {
            // Dropping the version to 28 makes the loader treat the XML as older, so the version
            // 29 step has to run.
            string xml = AtVersion(new Form("Order", "Order form").ToXml(), 28);

            bool isUpgraded;
            Form form = DefinitionUtility.LoadForm(null, xml, null, out isUpgraded);

            Assert.True(isUpgraded);
            Assert.Equal("Order", form.Name);
            // Version 29 marks a form with no translations as one that allows none.
            Assert.Equal("False", form.Properties.GetString("AllowTranslations"));
        }

        [Fact]
        public void LoadView_CurrentOrNewerDefinition_IsNotUpgradedOrIsRefused()
        {
            string xml = new View("Customer", "Customer view").ToXml();

            bool isUpgraded;
            View view = DefinitionUtility.LoadView(null, xml, null, out isUpgraded);
            Assert.False(isUpgraded);
            // A definition already at the current version runs no steps, so the property the
            // version 29 step would set stays absent.
            Assert.Null(view.Properties.GetString("AllowTranslations"));

            // Version 99 is newer than the loader handles, so it refuses with an ArgumentException
            // whose message names that version.
            var error = Assert.Throws<ArgumentException>(() => DefinitionUtility.LoadView(null, AtVersion(xml, 99), null, out isUpgraded));
            Assert.Contains("99", error.Message);
        }

        [Fact]
        public void Merge_TwoVersionsOfAView_TargetTakesTheSourceIdentities()
        {
            var source = new View("Customer", "Customer view");
            var sourceBox = source.Controls.Add("NameBox", "TextBox");
            // The target is parsed from the source's XML, so it starts with the same names and
            // guids; the next lines give the target and its NameBox fresh guids so the merge has
            // identities to reconcile.
            var target = new View(source.ToXml());
            target.SetGuid(Guid.NewGuid());
            var targetBox = target.Controls["NameBox"];
            targetBox.SetGuid(Guid.NewGuid());
            var added = target.Controls.Add("AgeBox", "TextBox");
            // The pre-merge guids are kept so the context's old-to-source mapping can be checked
            // afterwards.
            Guid oldTarget = target.Guid, oldBox = targetBox.Guid, oldAdded = added.Guid;

            var context = new MergeContext();
            // NoLinkedDefinitions returns null for every referenced view or form, so the merge has
            // no linked definitions to pull in.
            using (var merge = new MergeUtility(new NoLinkedDefinitions()))
            {
                merge.Merge(source, target, context);
            }

            Assert.Equal(source.Guid, target.Guid);
            Assert.Equal(sourceBox.Guid, target.Controls["NameBox"].Guid);
            Assert.Equal(source.Guid, context[oldTarget]);
            Assert.Equal(sourceBox.Guid, context[oldBox]);
            // A control only the target holds gets an identity of its own.
            Assert.NotEqual(oldAdded, target.Controls["AgeBox"].Guid);
            // AgeBox's new guid must differ from both its old guid and the matched source
            // control's guid.
            Assert.NotEqual(sourceBox.Guid, target.Controls["AgeBox"].Guid);
        }

        [Fact]
        public void Merge_StateNestedUnderASourceStateWithLaterSiblings_TakesTheNestedSourceStateIdentity()
        {
            var source = new Form("Order", "Order form");
            // Details sits under Editing, and Closed is added after Editing so the search
            // continues past the match.
            var sourceChild = source.States.Add("Editing").States.Add("Details");
            source.States.Add("Closed");
            var target = new Form(source.ToXml());
            var targetChild = target.States["Editing"].States["Details"];
            // Only the nested state's guid differs, so the merge has to find its source match
            // inside Editing.
            targetChild.SetGuid(Guid.NewGuid());

            using (var merge = new MergeUtility(new NoLinkedDefinitions()))
            {
                merge.Merge(source, target, new MergeContext());
            }

            // The match is found inside "Editing"; searching "Closed" afterwards must not lose it.
            Assert.Equal(sourceChild.Guid, targetChild.Guid);
        }

        [Fact]
        public void MapToJson_PreHashIsLeftOutOnlyForAMapBuiltWithoutIt_WhateverMapWasWrittenFirst()
        {
            var view = new View("Customer", "Customer view");
            view.States.Add("Editing");

            // The map built without the flag leaves preHash out, and the one built with true
            // includes it; they are written one after the other.
            Assert.DoesNotContain("\"preHash\"", new DefinitionMap(view).MapToJson());
            Assert.Contains("\"preHash\"", new DefinitionMap(view, true).MapToJson());
        }

        [Fact]
        public void SubFormInstanceUpgrade_RuleConditionOnASubFormView_PointsAtTheOpenedSubFormInstance()
        {
            var subForm = new Form("Lookup", "Lookup form");
            var viewItem = new AreaItem(new View("Customer", "Customer view"));
            subForm.Panels.Add("Main").Areas.Add().Items.Add(viewItem);

            var form = new Form("Order", "Order form");
            // One handler on a user Click event of the base state holds both the sub-form open
            // action and the condition.
            var handler = form.BaseState.Events.Add(EventType.User, "Click", Guid.NewGuid(), EventSourceType.Control).Handlers.Add();
            Guid subFormGuid = Guid.NewGuid(), openedInstance = Guid.NewGuid();
            var open = handler.Actions.Add(ActionType.SubForm);
            open.SubFormGuid = subFormGuid;
            open.InstanceGuid = openedInstance;
            // FormID ties the action to subForm, whose XML SubFormDefinitions returns for that
            // guid.
            open.Properties.Add("FormID", subForm.Guid);
            // The condition starts with the view item's guid as its InstanceGuid, the shape the
            // upgrade rewrites.
            var condition = new Condition { SubFormGuid = subFormGuid, InstanceGuid = viewItem.Guid };
            handler.Conditions.Add(condition);

            // The version 21 upgrade step runs this helper on each definition.
            using (var upgrade = new SubFormInstanceGuidUpgradeUtil(new SubFormDefinitions(subForm)))
            {
                upgrade.Upgrade(form);
            }

            // After the upgrade, InstanceGuid holds the opened instance and the view item's guid
            // moves to SubFormInstanceGuid.
            Assert.Equal(openedInstance, condition.InstanceGuid);
            Assert.Equal(viewItem.Guid, condition.SubFormInstanceGuid);
        }

        [Fact]
        public void SubFormInstanceUpgrade_MappingOfALiteralValue_KeepsTheValue()
        {
            var form = new Form("Order", "Order form");
            var handler = form.BaseState.Events.Add(EventType.User, "Click", Guid.NewGuid(), EventSourceType.Control).Handlers.Add();
            var action = handler.Actions.Add(ActionType.Execute);
            // The value holds characters that are special in XML, and the assertion checks that
            // the upgrade leaves it exactly as set.
            var mapping = new Mapping { SourceType = MappingSourceType.Value, SourceValue = "R&D <North>", TargetType = MappingTargetType.Control };
            action.Parameters.Add(mapping);

            using (var upgrade = new SubFormInstanceGuidUpgradeUtil(new SubFormDefinitions(new Form("Lookup", "Lookup form"))))
            {
                upgrade.Upgrade(form);
            }

            Assert.Equal("R&D <North>", mapping.SourceValue);
        }

        private sealed class NoLinkedDefinitions : IMergeInfoProvider
        {
            public View GetView(Guid guid) => null;
            public Form GetForm(Guid guid) => null;
            public void MergeView(Guid guid) { }
            public void MergeForm(Guid guid) { }
        }

        private sealed class SubFormDefinitions : IInfoProvider
        {
            private readonly Form _subForm;
            public SubFormDefinitions(Form subForm) { _subForm = subForm; }
            /// <summary>
            /// Only the sub-form's guid resolves to XML; any other guid gives null.
            /// </summary>
            public string GetFormDefinition(Guid guid) => guid == _subForm.Guid ? _subForm.ToXml() : null;
            public string GetViewDefinition(Guid guid) => null;
            public SourceCode.ComponentModel.ComplexType GetSmartObjectComplexType(Guid guid) => null;
            public SourceCode.Forms.Management.ControlTypeInfo GetControlType(string name) => null;
        }
    }
}
