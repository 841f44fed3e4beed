/*
 * Flattens a tree of form, view and style profile definitions into a set of DataTables, one per
 * kind of item. Load builds an instance whose constructor creates every empty table through each
 * type's static CreateTable. It then walks the tree depth-first, and each item's static AsTable
 * appends its row. Two values are passed down to nested items: the guid of the owning form, view
 * or style profile, and, for events and what hangs off them, the guid of the enclosing state. Most
 * child rows also get their 1-based position within the collection that holds them.
 */
namespace SourceCode.Forms.Runtime
{
    using System;
    using System.Data;
    using SourceCode.Forms.Runtime.Eventing;
    using Action = SourceCode.Forms.Runtime.Eventing.Action;

    internal class DeploymentData
    {
        private readonly Definitions _definitions;

        /// <summary>
        /// Private so that instances only come from Load, which fills the tables right after
        /// construction. A null argument throws before any table is created.
        /// </summary>
        private DeploymentData(Definitions definitions)
        {
            if (definitions is null)
                throw new ArgumentNullException(nameof(definitions));

            _definitions = definitions;

            // The tables must exist before any Populate method runs, because those methods only
            // append rows to them.
            InitTables();
        }

        public DataTable FormTable { get; private set; }
        public DataTable ViewTable { get; private set; }
        public DataTable StyleProfileTable { get; private set; }
        public DataTable ControlTable { get; private set; }
        public DataTable PanelTable { get; private set; }
        public DataTable AreaTable { get; private set; }
        public DataTable AreaItemTable { get; private set; }
        public DataTable SourceTable { get; private set; }
        public DataTable FieldTable { get; private set; }
        public DataTable StateTable { get; private set; }
        public DataTable EventTable { get; private set; }
        public DataTable HandlerTable { get; private set; }
        public DataTable ConditionTable { get; private set; }
        public DataTable ActionTable { get; private set; }
        public DataTable ValidationGroupTable { get; private set; }
        public DataTable ValidationGroupControlTable { get; private set; }

        /// <summary>
        /// Returns fully populated tables. Each call builds a new set, so rows never pile up across
        /// calls.
        /// </summary>
        public static DeploymentData Load(Definitions definitions)
        {
            var result = new DeploymentData(definitions);
            result.Load();
            return result;
        }

        /// <summary>
        /// Forms, views and style profiles are written in that order. Child tables such as
        /// ControlTable and ValidationGroupTable are shared, so their rows keep the same grouping.
        /// </summary>
        private void Load()
        {
            PopulateFormTable(_definitions.Forms);
            PopulateViewTable(_definitions.Views);
            PopulateStyleProfileTable(_definitions.StyleProfiles);
        }

        private void InitTables()
        {
            FormTable = Form.CreateTable();
            ViewTable = View.CreateTable();
            StyleProfileTable = StyleProfile.CreateTable();

            ControlTable = Control.CreateTable();
            PanelTable = Panel.CreateTable();
            AreaTable = Area.CreateTable();
            AreaItemTable = AreaItem.CreateTable();
            SourceTable = Source.CreateTable();
            FieldTable = Field.CreateTable();
            StateTable = State.CreateTable();
            EventTable = Event.CreateTable();
            HandlerTable = Handler.CreateTable();
            ConditionTable = Condition.CreateTable();
            ActionTable = Action.CreateTable();

            ValidationGroupTable = ValidationGroup.CreateTable();
            ValidationGroupControlTable = ValidationGroupControl.CreateTable();
        }

        /// <summary>
        /// A null or empty collection adds nothing. Each form's row is written before its controls,
        /// panels, states and validation groups. States and validation groups take the form's guid
        /// as their context.
        /// </summary>
        private void PopulateFormTable(FormCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                foreach (var item in items)
                {
                    Form.AsTable(item, FormTable);
                    PopulateControlTable(item.Controls);
                    PopulatePanelTable(item.Panels);
                    PopulateStateTable(item.States, item.Guid);
                    PopulateValidationGroupTable(item.ValidationGroups, item.Guid);
                }
            }
        }

        /// <summary>
        /// Views have no state collection, so each one gets a state row of its own. Its events are
        /// attached to that state.
        /// </summary>
        private void PopulateViewTable(ViewCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                foreach (var item in items)
                {
                    View.AsTable(item, ViewTable);
                    PopulateControlTable(item.Controls);
                    PopulateSourceTable(item.Sources);

                    // The guid is new on every load, so the state guid of a view's events differs
                    // between two loads of the same definitions.
                    var stateGuid = Guid.NewGuid();
                    // Rows.Add matches these values to columns by position in the table built by
                    // State.CreateTable. A change to that table's columns means this call must
                    // change too.
                    StateTable.Rows.Add(stateGuid, item.Guid, null, true, true, null, null, null);

                    PopulateEventTable(item.Events, item.Guid, stateGuid);
                    PopulateValidationGroupTable(item.ValidationGroups, item.Guid);
                }
            }
        }

        /// <summary>
        /// Style profiles carry only validation groups, which take the profile's guid as their
        /// context.
        /// </summary>
        private void PopulateStyleProfileTable(StyleProfileCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                foreach (var item in items)
                {
                    StyleProfile.AsTable(item, StyleProfileTable);
                    PopulateValidationGroupTable(item.ValidationGroups, item.Guid);
                }
            }
        }

        /// <summary>
        /// Uses an index loop rather than foreach so each control gets its position. For three
        /// controls the positions are 1, 2 and 3, and the count starts again at 1 for every form or
        /// view.
        /// </summary>
        private void PopulateControlTable(ControlCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Control.AsTable(items[i], i + 1, ControlTable);
                }
            }
        }

        /// <summary>
        /// Each panel's row comes before the rows of its areas, and each area is numbered within
        /// its own panel.
        /// </summary>
        private void PopulatePanelTable(PanelCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    Panel.AsTable(item, i + 1, PanelTable);
                    PopulateAreaTable(item.Areas);
                }
            }
        }

        /// <summary>
        /// Area items are numbered per area. Two areas with two items each give item positions 1,
        /// 2, 1, 2.
        /// </summary>
        private void PopulateAreaTable(AreaCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    Area.AsTable(item, i + 1, AreaTable);
                    PopulateAreaItemTable(item.Items);
                }
            }
        }

        private void PopulateAreaItemTable(AreaItemCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    AreaItem.AsTable(items[i], i + 1, AreaItemTable);
                }
            }
        }

        /// <summary>
        /// Sources get no position, but the fields of each source are numbered from 1.
        /// </summary>
        private void PopulateSourceTable(SourceCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                foreach (var item in items)
                {
                    Source.AsTable(item, SourceTable);
                    PopulateFieldTable(item.Fields);
                }
            }
        }

        private void PopulateFieldTable(FieldCollection items)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Field.AsTable(items[i], i + 1, FieldTable);
                }
            }
        }

        /// <summary>
        /// Recursive and depth-first. A state's row comes first, then all of its nested states,
        /// then its own events. Nested states keep the form's guid as context rather than their
        /// parent's guid, and each state passes its own guid to its events.
        /// </summary>
        private void PopulateStateTable(StateCollection items, Guid contextGuid)
        {
            if (!(items is null) && items.Count > 0)
            {
                foreach (var item in items)
                {
                    State.AsTable(item, contextGuid, StateTable);
                    PopulateStateTable(item.States, contextGuid);
                    PopulateEventTable(item.Events, contextGuid, item.Guid);
                }
            }
        }

        /// <summary>
        /// IsDeployable makes two separate decisions, so the event row and its handlers can each be
        /// written without the other. The position is still i + 1 when an event is skipped. If
        /// event 2 of 3 is not deployable, the rows written are numbered 1 and 3.
        /// </summary>
        private void PopulateEventTable(EventCollection items, Guid contextGuid, Guid stateGuid)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    Helper.IsDeployable(item, out var deployEvent, out var deployHandlers);

                    if (deployEvent)
                        Event.AsTable(item, contextGuid, stateGuid, i + 1, EventTable);

                    if (deployHandlers)
                        PopulateHandlerTable(item.Handlers, contextGuid, stateGuid);
                }
            }
        }

        /// <summary>
        /// Mutually recursive with PopulateActionTable, because actions can hold handlers. The
        /// context and state guids pass down unchanged at every level. For each handler, its
        /// conditions come before its actions.
        /// </summary>
        private void PopulateHandlerTable(HandlerCollection items, Guid contextGuid, Guid stateGuid)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    Handler.AsTable(item, contextGuid, stateGuid, i + 1, HandlerTable);
                    PopulateConditionTable(item.Conditions, contextGuid, stateGuid);
                    PopulateActionTable(item.Actions, contextGuid, stateGuid);
                }
            }
        }

        /// <summary>
        /// Conditions are numbered within their own handler.
        /// </summary>
        private void PopulateConditionTable(ConditionCollection items, Guid contextGuid, Guid stateGuid)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Condition.AsTable(items[i], contextGuid, stateGuid, i + 1, ConditionTable);
                }
            }
        }

        /// <summary>
        /// An action's row comes before the rows of its nested handlers. Those handlers are
        /// numbered from 1 within the action, apart from the handlers of the event above it.
        /// </summary>
        private void PopulateActionTable(ActionCollection items, Guid contextGuid, Guid stateGuid)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    Action.AsTable(item, contextGuid, stateGuid, i + 1, ActionTable);
                    PopulateHandlerTable(item.Handlers, contextGuid, stateGuid);
                }
            }
        }

        /// <summary>
        /// contextGuid is the guid of the form, view or style profile that owns the group. The
        /// group's controls get the same guid, not the group's.
        /// </summary>
        private void PopulateValidationGroupTable(ValidationGroupCollection items, Guid contextGuid)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    ValidationGroup.AsTable(item, contextGuid, i + 1, ValidationGroupTable);
                    PopulateValidationGroupControlTable(item.Controls, contextGuid);
                }
            }
        }

        /// <summary>
        /// Positions run from 1 within each validation group, so one control in two groups gets a
        /// row in each.
        /// </summary>
        private void PopulateValidationGroupControlTable(ValidationGroupControlCollection items, Guid contextGuid)
        {
            if (!(items is null) && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    ValidationGroupControl.AsTable(items[i], contextGuid, i + 1, ValidationGroupControlTable);
                }
            }
        }
    }
}
