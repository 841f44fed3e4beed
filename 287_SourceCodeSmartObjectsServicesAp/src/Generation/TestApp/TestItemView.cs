using System;
using System.Net;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;


namespace SourceCode.SmartObjects.Services.AppWizard.Generation.TestApp
{
    /// <summary>The item view for test object.</summary>
    internal class TestItemView : ItemViewBase
    {
        /// <summary>
        /// The object name is reused here as the view name, display name, view control name and
        /// stored object name.
        /// </summary>
        protected string _objectName;

        /// <summary>Parameterized constructor</summary>
        /// <param name="appCreator">The app creator</param>
        /// <param name="objectName">The Object object</param>
        internal TestItemView(AppCreator appCreator, string objectName) : base(appCreator)
        {
            // The value is only stored; the view definition is not built until Create is called.
            _objectName = objectName;
        }

        /// <summary>Creates this instance.</summary>
        public override void Create()
        {
            var objectName = _objectName;
            
            // Create View Definition
            ViewDefinition = new View(objectName, objectName + " Item View");
            // The display name is the bare object name, while the system name passed above has "
            // Item View" added, so "Test" gives the view "Test Item View" shown as "Test".
            ViewDefinition.DisplayName = objectName;
            
            // Add the View Control with same GUID as the view
            Control viewControl = ControlCreator.CreateViewControl(objectName, objectName);
            // The view control must share the view's GUID; the generated rules refer to the view
            // through that one GUID.
            viewControl.SetGuid(ViewDefinition.Guid);
            ViewDefinition.Controls.Add(viewControl);
            
            // Create a new Section Layout or Canvas
            ViewDefinition.Canvas.Layout = new SectionLayout();
            // The body section is added before the grid is built, because the grid is placed into
            // the layout's Body items.
            Section bodySection = ((SectionLayout)ViewDefinition.Canvas.Layout).Sections.Add(SectionType.Body);
            bodySection.Layout = new FlowLayout();
            
            // Create Body Section
            Control body = new Control("Body Section", "Section");
            body.Properties.Add("Type", "Body");
            body.Properties.Add("ControlName", body.Name);
            // The section control takes the section's GUID so that the control and the layout
            // section stay linked.
            body.SetGuid(bodySection.Guid);
            ViewDefinition.Controls.Add(body);
            
            // Create body grid
            GridLayout bodyGrid = ControlCreator.CreateGridControl(objectName, 4, 4, ViewDefinition.Controls, ((SectionLayout)ViewDefinition.Canvas.Layout).Body.Items) ;   
            FlowLayout bodyLayout = (FlowLayout)bodySection.Layout;
            
            // The label is added to the view's controls first and then placed at row 0, column 0
            // of the 4 by 4 grid.
            var dataLabel = ControlCreator.CreateDataLabel("aoeu", true, "aoeu");
            ViewDefinition.Controls.Add(dataLabel);
            ControlCreator.AddControlToGrid(0, 0, dataLabel, bodyGrid);
            
            // This view doesn't get created as part of the standard object, so manually create an unbound event
            Event ondataUnbound = RuleHelper.NewUnboundRule(RuleType.View, "special character test", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(ondataUnbound);
            int ondataIFHandel = ondataUnbound.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // The text is HTML-encoded before it is mapped, so the label receives "this &amp;
            // that" rather than a bare ampersand.
            string testdata = WebUtility.HtmlEncode("this & that");
            ondataUnbound.Handlers[ondataIFHandel].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Property, dataLabel.Guid.ToString(), testdata)));
 
            // Make the NewUnbound event fire upon creation of View
            RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events).Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, ondataUnbound.DefinitionGuid));
            // Create ItemView Config
            AppComponentType objectType = AppComponentType.AppPrimary;
            IntermediateView iView = base.CreateIntermediateView(ViewDefinition, objectType);

            // The view is stored with no SmartObject behind it and with an empty property list, as
            // a read-only item view.
            StoreDetailsNoSmartObject(ViewDefinition, iView, objectType, ViewType.Item, ViewSubType.ItemStandardReadOnly, objectName, objectName, objectName, new System.Collections.Generic.List<string>());

            // This runs last so that system change events are also added for the controls created
            // above.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // The category is set after the details are stored, on the intermediate view those
            // calls produced.
            this._iView.Category = SourceCode.SmartObjects.Services.AppWizard.UIHelper.Category;
        }
    }
}
