/*
 * Builds a bare view with no SmartObject source, holding only a view control and one grid body
 * section with a flow layout. The object names passed to the constructor set the view's friendly
 * name and tag.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
	/// <summary>
	/// An empty view shell that only contains a body section.
	/// </summary>
	internal class GenericUnbound : ItemViewBase
	{
		/// <summary>
		/// These fields are protected, so subclasses can read them. _objectName becomes the tag
		/// suffix and _friendlyObjectName goes into the display name.
		/// </summary>
		protected string _objectName;
		protected string _friendlyObjectName;

		internal GenericUnbound(AppCreator appCreator, string objectName, string friendlyObjectName)
			: base(appCreator)
		{
			_objectName = objectName;
			_friendlyObjectName = friendlyObjectName;
		}

		public override void Create()
		{
			// With DisplayName "Projects" and friendly name "Task" this gives "Projects Task
			// View". If DisplayName is "Task" it gives "Task View".
			string viewFriendlyName = (_appCreator.DisplayName != _friendlyObjectName ? _appCreator.DisplayName + " " : "") + _friendlyObjectName + " View";
			string viewTag = _appCreator.NameSpace + "." + _appCreator.SystemName + ".ItemView." + _objectName;

			ViewDefinition = new View(viewTag, viewFriendlyName);
			ViewDefinition.DisplayName = viewFriendlyName;

			Control viewControl = ControlCreator.CreateViewControl(viewTag, viewFriendlyName);
			// The view control and the body section control each take the Guid of the element they
			// stand for.
			viewControl.SetGuid(ViewDefinition.Guid);

			ViewDefinition.Controls.Add(viewControl);

			ViewDefinition.Canvas.Layout = new SectionLayout();

			// The cast holds because the layout was set to a SectionLayout on the line above.
			var section = ((SectionLayout)ViewDefinition.Canvas.Layout).Sections.Add(SectionType.Grid);
			section.Layout = new FlowLayout();

			Control formSectionControl = new Control("Body Section", "Section");

			formSectionControl.Properties.Add("Type", "Body");
			formSectionControl.Properties.Add("ControlName", formSectionControl.Name);

			formSectionControl.SetGuid(section.Guid);

			ViewDefinition.Controls.Add(formSectionControl);
		}
	}
}
