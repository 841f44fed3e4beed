/*
 * Destination rule whose settings live in a property template that is created on first read, given
 * defaults from configuration, persisted under the key PropertyTemplate and cloned with the rule.
 * GetRoles builds the rule's role map from the destination queues of the process that contains it.
 */
using System;
using System.Collections.Generic;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop {

	[Serializable]
	public class InteropDestinationRule : DestinationRule {
		private InteropPropertyTemplate _propertyTemplate;

		public InteropDestinationRule() {
			// Extender runs in server context, and SetModified(false) clears any modified state
			// left by that assignment.
			Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
			SetModified(false);
		}

		public InteropPropertyTemplate PropertyTemplate {
			get {
				// Created on first read with the DestinationRule category. If either the assembly
				// path or the type is empty, both are overwritten from the first configured
				// destination-rule template; for example, a template with a type but no path gets
				// both values from configuration.
				if (_propertyTemplate == null) {
					_propertyTemplate = new InteropPropertyTemplate(this);
					_propertyTemplate.Category = InteropPropertyTemplateCategory.DestinationRule;
				}
				if (_propertyTemplate != null) {
					if (string.IsNullOrEmpty(_propertyTemplate.AssemblyPath) || string.IsNullOrEmpty(_propertyTemplate.Type)) {
						var pt = ConfigurationManager.PropertyTemplates.DestRule[0];
						if (pt != null) {
							_propertyTemplate.Type = pt.Type;
							_propertyTemplate.AssemblyPath = pt.AssemblyPath;
						}
					}
				}
				return _propertyTemplate;
			}
			// Internal setter that writes the field directly, with no change notification and no
			// defaulting until the next read.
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
			var clone = base.Clone<InteropDestinationRule>();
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

		protected internal override Dictionary<string, string> GetRoles() {
			// Maps each destination queue's name to its Data. For duplicate names the first queue
			// wins, and the map is empty when no containing process is found.
			var roles = new Dictionary<string, string>();
			var process = FindContainerOfType<InteropProcess>();
			if (process != null) {
				var destinationTypes = PropertyTemplate.Data;
				foreach (InteropDestinationQueue destinationQueue in process.DestinationQueues) {
					if (!roles.ContainsKey(destinationQueue.Name)) {
						roles.Add(destinationQueue.Name, destinationQueue.Data);
					}
				}
			}
			return roles;
		}

		protected override void Dispose(bool disposing) {
			// Returns early if already disposed. Otherwise it disposes the template, clears the
			// field and then lets the base finish.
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
