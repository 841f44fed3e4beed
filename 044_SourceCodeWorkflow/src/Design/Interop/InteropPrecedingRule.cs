/*
 * Preceding rule that holds its settings in a property template. The getter creates the template
 * on demand and falls back to the first configured preceding-rule template when the assembly path
 * or type is blank. The template is persisted under PropertyTemplate and copied on Clone.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop {

	[Serializable]
	public class InteropPrecedingRule : PrecedingRule {
		private InteropPropertyTemplate _propertyTemplate;

		public InteropPrecedingRule() {
			// Installs a server-context extender, then clears the modified state raised by that
			// setup.
			Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
			SetModified(false);
		}

		public InteropPropertyTemplate PropertyTemplate {
			get {
				// First read creates the template with the PrecedingRule category. Whenever the
				// path or type is empty, both values are taken from the first configured entry,
				// replacing whatever partial value was there.
				if (_propertyTemplate == null) {
					_propertyTemplate = new InteropPropertyTemplate(this);
					_propertyTemplate.Category = InteropPropertyTemplateCategory.PrecedingRule;
				}
				if (_propertyTemplate != null) {
					if (string.IsNullOrEmpty(_propertyTemplate.AssemblyPath) || string.IsNullOrEmpty(_propertyTemplate.Type)) {
						var pt = ConfigurationManager.PropertyTemplates.PrecRule[0];
						if (pt != null) {
							_propertyTemplate.Type = pt.Type;
							_propertyTemplate.AssemblyPath = pt.AssemblyPath;
						}
					}
				}
				return _propertyTemplate;
			}
			// Direct field write: no change notification, and configuration defaults wait for the
			// next read.
			internal set { _propertyTemplate = value; }
		}

		public new CodeExtender Extender {
			get { return base.Extender as CodeExtender; }
			set { base.Extender = value; }
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content) {
			base.OnLoad(content);
			if (content.HasProperty("PropertyTemplate")) {
				PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
			}
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content) {
			base.OnSave(content);
			if (_propertyTemplate != null) {
				content.SetProperty("PropertyTemplate", _propertyTemplate);
			}
		}

		public override T Clone<T>() {
			var clone = base.Clone<InteropPrecedingRule>();
			if (_propertyTemplate != null) {
				clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
			}
			return clone as T;
		}

		protected override void Dispose(bool disposing) {
			// Skips work when already disposed. The template is disposed only on an explicit
			// dispose, and the field is cleared in either case.
			if (IsDisposed)
				return;
			if (disposing) {
				if (_propertyTemplate != null) {
					_propertyTemplate.Dispose();
				}
			}
			_propertyTemplate = null;
			base.Dispose(disposing);
		}
	}
}
