/*
 * Builds a secondary delete view for one intermediate SmartObject: a single dropdown bound to a
 * cloned source of that object, placed in a three-column grid in the body section. Create
 * registers the view as an intermediate view and then attaches a rule. When an InstanceID
 * parameter is supplied, the rule fills the dropdown through GetList and then runs, for every
 * listed item, either Delete or a Save that marks the row deleted.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ItemView
{
    internal class Delete : ItemViewBase
    {
        /// <summary>
        /// SmartObject whose items the view lists and deletes; Create reads its names, ID column
        /// and Guid throughout.
        /// </summary>
        protected IntermediateSmartObject _iSmartObject;
        internal Delete(AppCreator appCreator, IntermediateSmartObject iSmartObject)
            : base(appCreator)
        {
            _iSmartObject = iSmartObject;
        }

        public override void Create()
        {
            // The application display name is prefixed only when it differs from the object's
            // friendly name, e.g. "Expenses" and "Invoice" give "Expenses Invoice Delete View",
            // but "Invoice" and "Invoice" give "Invoice Delete View".
            string viewDefinitionDisplayName = (hn.DisplayName != _iSmartObject.FriendlyName ? hn.DisplayName + " " : "") + _iSmartObject.FriendlyName + " Delete View";
            // E.g. namespace "NS", system name "App", object "Invoice" give
            // "NS.App.ItemView.InvoiceDelete".
            string viewDefinitionName = hn.NameSpace + "." + hn.SystemName + ".ItemView." + _iSmartObject.ObjectName + "Delete";
            string viewControlName = _iSmartObject.ObjectName + "Delete";

            ViewDefinition = new View(viewDefinitionName, "Secondary Delete Item View");
            ViewDefinition.DisplayName = viewDefinitionDisplayName;

            Control viewControl = ControlCreator.CreateViewControl(viewDefinitionName, viewDefinitionDisplayName);
            // The view control shares the view's Guid, tying it to the view definition.
            viewControl.SetGuid(ViewDefinition.Guid);
            ViewDefinition.Controls.Add(viewControl);

            // One fresh Guid identifies the cloned source and is reused as the dropdown's Guid
            // below, so the dropdown and its field lookup resolve against this source.
            var viewDefinitionSourceGuid = System.Guid.NewGuid();
            Source viewDefinitionSource = ControlCreator.CloneSource(_iSmartObject.SystemName, viewDefinitionSourceGuid);
            ViewDefinition.Sources.Add(viewDefinitionSource);

            Field viewDefinitionSourceField = viewDefinitionSource.Fields.GetItemByFieldName(_iSmartObject.IDColumn);

            Control viewDefinitionListComboBox = ControlCreator.CreateListControl(viewControlName, "DropDown", "AutoGUID", _iSmartObject.Guid, "GetList", _iSmartObject.IDColumn);
            viewDefinitionListComboBox.Properties.Add("DataSourceType", "SmartObject");
            viewDefinitionListComboBox.SetGuid(viewDefinitionSourceGuid);
            // Binds the dropdown to the source's ID column field, found through the shared source
            // Guid.
            viewDefinitionListComboBox.Field = RuleHelper.GetField(_iSmartObject.IDColumn, viewDefinitionSourceGuid, ViewDefinition.Sources);
            ViewDefinition.Controls.Add(viewDefinitionListComboBox);
            
            ViewDefinition.Canvas.Layout = new SectionLayout();
            Section section = (((SectionLayout)ViewDefinition.Canvas.Layout).Sections.Add(SectionType.Standard));
            section.Layout = new FlowLayout();

            Control sectionControl = new Control("Body Section", "Section");
            sectionControl.Properties.Add("Type", "Body");
            sectionControl.Properties.Add("ControlName", sectionControl.Name);
            sectionControl.SetGuid(section.Guid);
            ViewDefinition.Controls.Add(sectionControl);

            // The grid gets 3 columns and 1 row and is registered in the body items of the section
            // layout.
            GridLayout tableLayout = ControlCreator.CreateGridControl(viewControlName, 3, 1, ViewDefinition.Controls, ((SectionLayout)ViewDefinition.Canvas.Layout).Body.Items);
            ControlCreator.AddControlToGrid(1, 0, viewDefinitionListComboBox, tableLayout);
            FlowLayout canvasLayout = (FlowLayout)section.Layout;
            // Widths total 100% with the middle column widest. This indexing needs the first flow
            // item to have at least three columns, or it throws.
            canvasLayout.Items[0].Columns[0].Size = "25%";
            canvasLayout.Items[0].Columns[1].Size = "50%";
            canvasLayout.Items[0].Columns[2].Size = "25%";

            AppComponentType type = AppComponentType.AppDelete;
            IntermediateView iView = CreateIntermediateView(ViewDefinition, type);
            iView.ISmartObject = _iSmartObject;

            // Recorded as a read-only item view with the delete subtype, with an empty list passed
            // as the last argument.
            StoreDetailsNoSmartObject(ViewDefinition, iView, type, ViewType.ItemReadonly, ViewSubType.ItemDelete, viewDefinitionDisplayName, viewDefinitionName, viewControlName, new List<string>());
            
            // The rule name is also the key under which the rule's definition Guid is stored on
            // the intermediate view.
            Event rule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Bulk Delete Items", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(rule);
            iView.EventDefinitionIds.Add("viewrule Bulk Delete Items", rule.DefinitionGuid);

            // Handler order matters: the dropdown must be filled before the for-each handler below
            // iterates its items.
            Handler ruleHandler1 = RuleHelper.NewIfHandler(RuleType.View);
            rule.Handlers.Add(ruleHandler1);
            ruleHandler1.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));

            ActionCollection ruleHandler1Actions = ruleHandler1.Actions;

            // Fills the dropdown via GetList, mapping the InstanceID view parameter onto the
            // application's primary ID property.
            ruleHandler1Actions.Add(RuleHelper.PopulateListControl(RuleType.View, viewDefinitionListComboBox.Guid, "GetList", _iSmartObject.Guid, ViewDefinition.Guid, new List<Mapping> {
                    RuleHelper.CreateBasicMapping(MappingTargetType.Property, hn.GetPrimaryIdName(), MappingSourceType.ViewParameter, "InstanceID")
                }, new List<Mapping> {
                    RuleHelper.CreateBasicMapping(MappingTargetType.Filter, viewDefinitionListComboBox.Guid.ToString(), MappingSourceType.Static, _iSmartObject.Guid.ToString())
                }));

            // Iterates all items currently in the dropdown, applying the chosen delete action to
            // each.
            Handler ruleHandler2 = RuleHelper.NewForEachHandler(RuleType.View, ViewDefinition.Guid, viewDefinitionListComboBox.Guid, "All");
            rule.Handlers.Add(ruleHandler2);

            // A physical delete calls the object's Delete method with only the ID. Otherwise the
            // row is kept and updated through Save.
            if (hn.IsDeletePhysical)
            {
                ruleHandler2.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Delete", _iSmartObject.Guid, new List<Mapping> {
                        RuleHelper.CreateBasicMapping(MappingTargetType.Property, _iSmartObject.IDColumn, MappingSourceType.Value, viewDefinitionSource.Fields.GetItemByFieldName(_iSmartObject.IDColumn).Guid.ToString())
                    }, new List<Mapping> {}));
            }
            else
            {
                List<Mapping> propertyMappings = new List<Mapping>();
                propertyMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, _iSmartObject.IDColumn, MappingSourceType.Value, viewDefinitionSource.Fields.GetItemByFieldName(_iSmartObject.IDColumn).Guid.ToString()));
                // Audit fields record the current user and date at the time of the soft delete.
                propertyMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "ModifiedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString()));
                propertyMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "ModifiedByDisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString()));
                propertyMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "ModifiedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString()));

                // Every DateTime field on the source other than ModifiedOn keeps its loaded value in the Save.
                foreach (Field field in viewDefinitionSource.Fields.Cast<Field>().Where(f => f.DataType == DataType.DateTime && f.FieldName != "ModifiedOn"))
                {
                    propertyMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, field.FieldName, MappingSourceType.Value, field.Guid.ToString()));
                }

                if (!hn.IsDeletePhysical)
                {
                    // The IsDeleted flag set to true is what marks the row as removed when the
                    // Save runs.
                    propertyMappings.Add(RuleHelper.CreateIsDeletedMapping(true));
                }

                ruleHandler2.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Save", _iSmartObject.Guid, propertyMappings, new List<Mapping> {}));
            }

            // Runs last so every control added above is checked for a missing on-change event.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // E.g. category "Finance" gives "Finance\Views".
            iView.Category = hn.Category + "\\Views";
        }
    }
}
