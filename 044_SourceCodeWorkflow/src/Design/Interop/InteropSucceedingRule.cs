/*
 * Succeeding rule backed by a property template that is made on demand and defaulted from the
 * first configured succeeding-rule template whenever its assembly path or type is blank. The
 * template is persisted under PropertyTemplate and copied by Clone.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop {

	[Serializable]
	public class InteropSucceedingRule : SucceedingRule {
		private InteropPropertyTemplate _propertyTemplate;

		public InteropSucceedingRule() {
			// Installs a server-context extender, then clears the modified state raised by that
			// setup.
			Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
			SetModified(false);
		}

		public InteropPropertyTemplate PropertyTemplate {
			get {
				// Created with the SucceedingRule category on first read. If either path or type
				// is empty, both are overwritten from configuration.
				if (_propertyTemplate == null) {
					_propertyTemplate = new InteropPropertyTemplate(this);
					_propertyTemplate.Category = InteropPropertyTemplateCategory.SucceedingRule;
				}
				if (_propertyTemplate != null) {
					if (string.IsNullOrEmpty(_propertyTemplate.AssemblyPath) || string.IsNullOrEmpty(_propertyTemplate.Type)) {
						var pt = ConfigurationManager.PropertyTemplates.SucRule[0];
						if (pt != null) {
							_propertyTemplate.Type = pt.Type;
							_propertyTemplate.AssemblyPath = pt.AssemblyPath;
						}
					}
				}
				return _propertyTemplate;
			}
			// Raw field assignment with no notification; the getter supplies defaults later.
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
			var clone = base.Clone<InteropSucceedingRule>();
			if (_propertyTemplate != null) {
				clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
			}
			return clone as T;
		}

		protected override void Dispose(bool disposing) {
			// Returns if already disposed; otherwise it disposes any template, nulls the field and
			// calls the base.
			if (IsDisposed)
				return;
			if (_propertyTemplate != null) {
				_propertyTemplate.Dispose();
			}
			_propertyTemplate = null;
			base.Dispose(disposing);
		}
	}
}
