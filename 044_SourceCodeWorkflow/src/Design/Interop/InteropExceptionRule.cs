/*
 * Exception rule that keeps its settings in a property template. The template is created on first
 * read, filled from the first configured exception template when its assembly path or type is
 * empty, saved and loaded under the key PropertyTemplate, and cloned along with the rule.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop {

	[Serializable]
	public class InteropExceptionRule : ExceptionRule {

		private InteropPropertyTemplate _propertyTemplate;

		public InteropExceptionRule() {
			// The server-context extender is set first, and SetModified(false) then clears any
			// modified state the assignment raised.
			Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
			SetModified(false);
		}

		public InteropPropertyTemplate PropertyTemplate {
			get {
				// Created on first read with the Exceptions category. An empty path or type causes
				// both to be replaced from configuration on every read.
				if (_propertyTemplate == null) {
					_propertyTemplate = new InteropPropertyTemplate(this);
					_propertyTemplate.Category = InteropPropertyTemplateCategory.Exceptions;
				}
				if (_propertyTemplate != null) {
					if (string.IsNullOrEmpty(_propertyTemplate.AssemblyPath) || string.IsNullOrEmpty(_propertyTemplate.Type)) {
						var pt = ConfigurationManager.PropertyTemplates.Exception[0];
						if (pt != null) {
							_propertyTemplate.Type = pt.Type;
							_propertyTemplate.AssemblyPath = pt.AssemblyPath;
						}
					}
				}
				return _propertyTemplate;
			}
			// Stores the value as given, with no notification; defaults are applied on the next
			// read.
			internal set { _propertyTemplate = value; }
		}

		public new CodeExtender Extender {
			get { return base.Extender as CodeExtender; }
			set { base.Extender = value; }
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content) {
			base.OnSave(content);
			if (_propertyTemplate != null) {
				content.SetProperty("PropertyTemplate", _propertyTemplate);
			}
		}

		public override T Clone<T>() {
			var clone = base.Clone<InteropExceptionRule>();
			if (_propertyTemplate != null) {
				clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
			}
			return clone as T;
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content) {
			base.OnLoad(content);
			if (content.HasProperty("PropertyTemplate")) {
				PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
			}
		}

		protected override void Dispose(bool disposing) {
			// The template is disposed only when disposing is true, but the field is cleared in
			// both cases before base disposal.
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
