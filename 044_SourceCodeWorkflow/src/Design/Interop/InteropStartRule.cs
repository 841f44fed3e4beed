/*
 * Start rule that stores its settings in a property template created when first read. When the
 * template's assembly path or type is missing, both are taken from the first configured start-rule
 * template. The template round-trips under the key PropertyTemplate and is cloned with the rule.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop {

	[Serializable]
	public class InteropStartRule : StartRule {

		private InteropPropertyTemplate _propertyTemplate;

		public InteropStartRule() {
			// Installs a server-context extender, then SetModified(false) resets the modified
			// state from that setup.
			Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
			SetModified(false);
		}

		public InteropPropertyTemplate PropertyTemplate {
			get {
				// Creates the template with the StartRule category if absent. An empty path or
				// type makes both be replaced from configuration, so a half-filled template never
				// survives a read.
				if (_propertyTemplate == null) {
					_propertyTemplate = new InteropPropertyTemplate(this);
					_propertyTemplate.Category = InteropPropertyTemplateCategory.StartRule;
				}
				if (_propertyTemplate != null) {
					if (string.IsNullOrEmpty(_propertyTemplate.AssemblyPath) || string.IsNullOrEmpty(_propertyTemplate.Type)) {
						var pt = ConfigurationManager.PropertyTemplates.StartRule[0];
						if (pt != null) {
							_propertyTemplate.Type = pt.Type;
							_propertyTemplate.AssemblyPath = pt.AssemblyPath;
						}
					}
				}
				return _propertyTemplate;
			}
			// Assigns the field without notification; defaults are applied lazily by the getter.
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
			var clone = base.Clone<InteropStartRule>();
			if (_propertyTemplate != null) {
				clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
			}
			return clone as T;
		}

		protected override void Dispose(bool disposing) {
			// Leaves at once when already disposed. The template is disposed only when disposing
			// is true, and the field is nulled regardless.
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
