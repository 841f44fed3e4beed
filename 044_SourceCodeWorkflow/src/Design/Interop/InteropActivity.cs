/*
 * Defines a workflow activity whose display template and its general, data-field, XML-field,
 * working-hours and escalation settings are each held as a separately persisted template object.
 * The getters for Template, PropertyTemplate and WorkingHoursPropertyTemplate reset the held
 * template's category on every read. The data-field, XML-field and working-hours getters also
 * create an empty template on first read. OnSave and Clone read the backing fields directly and
 * skip null ones, while OnLoad and Clone store values through the setters, so change notification
 * fires. The designer verb added in Verbs opens a selection dialog and sends the chosen template
 * to the activity or rule template of the matching category.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Interop {
	[Serializable]
	public sealed class InteropActivity : Activity {

		/// <summary>
		/// Never created on demand: it stays null until OnLoad, Clone or a caller assigns it, and
		/// while null it is left out of saves and clones.
		/// </summary>
		private InteropPropertyTemplate _escalationsPropertyTemplate;
		private InteropPropertyTemplate _propertyTemplate;
		private InteropPropertyTemplate _workingHoursPropertyTemplate;
		/// <summary>
		/// This field and the next are created on the first read of their properties, not in the
		/// constructor.
		/// </summary>
		private InteropPropertyTemplate _xmlFieldsPropertyTemplate;
		private InteropPropertyTemplate _dataFieldsPropertyTemplate;
		/// <summary>
		/// Display template, created in the constructor; its icon settings drive CreateImage.
		/// </summary>
		private InteropTemplate _template;

		/// <summary>
		/// Creates the general and display templates, installs Interop-typed rules so the hiding
		/// rule properties below can downcast, and sets the activity type. SetModified(false) comes
		/// last to clear any modified state the change-notifying assignments above may have raised,
		/// so a new activity starts unmodified.
		/// </summary>
		public InteropActivity() {
			PropertyTemplate = new InteropPropertyTemplate(this);
			PropertyTemplate.Category = InteropPropertyTemplateCategory.ActivityGeneral;
			Template = new InteropTemplate(this);
			Template.Category = InteropTemplateCategory.Activity;
			Exception = new InteropExceptionRule();
			DestinationRule = new InteropDestinationRule();
			PrecedingRule = new InteropPrecedingRule();
			StartRule = new InteropStartRule();
			SucceedingRule = new InteropSucceedingRule();
			Type = ActivityTypes.DestinationInstanceParralel;
			SetModified(false);
		}

		public InteropWizardDefinition WizardDefinition {
			get {
				// When the base slot is empty or holds another wizard type, it is replaced by the
				// default definition plus the default property wizard. The result is stored in the
				// base, so later reads skip this block and return the same instance.
				if (!(base.WizardDefinition is InteropWizardDefinition)) {
					WizardDefinition = InteropHelper.GetDefaultWizardDefinition();
					WizardDefinition.PropertyWizardDefinitions.Add(InteropHelper.GetDefaultPropertyWizardDefinition());

					// The escalations wizard is looked up by its configured name, and a missing
					// entry simply leaves it out of the list.
					var escalationsWizard = ConfigurationManager.PropertyWizards[Resources.InteropEscalationsPropertyWizardDefinitionConfigurationName];
					if (escalationsWizard != null) {
						WizardDefinition.PropertyWizardDefinitions.Add(new InteropPropertyWizardDefinition(escalationsWizard));
					}
				}
				return base.WizardDefinition as InteropWizardDefinition;
			}
			set { base.WizardDefinition = value; }
		}

		public InteropTemplate Template {
			get {
				// Resets the category to Activity on every read, so a template loaded or assigned
				// with another category is corrected before use. A null field is returned as null.
				if (_template != null && _template.Category != InteropTemplateCategory.Activity) {
					_template.Category = InteropTemplateCategory.Activity;
				}
				return _template;
			}
			set { OnNotifyPropertyChanged("Template", ref _template, value); }
		}

		public InteropPropertyTemplate DataFieldsPropertyTemplate {
			get {
				// Created on first read with the DataFields category. The assignment goes through
				// the setter, so creating it raises a change notification.
				if (_dataFieldsPropertyTemplate == null) {
					DataFieldsPropertyTemplate = new InteropPropertyTemplate(this);
					DataFieldsPropertyTemplate.Category = InteropPropertyTemplateCategory.DataFields;
				}
				return _dataFieldsPropertyTemplate;
			}
			set {
				OnNotifyPropertyChanged("DataFieldsPropertyTemplate", ref _dataFieldsPropertyTemplate, value);
			}
		}

		public InteropPropertyTemplate EscalationsPropertyTemplate {
			// Plain accessor with no default, so callers must allow for null.
			get { return _escalationsPropertyTemplate; }
			set { OnNotifyPropertyChanged("EscalationsPropertyTemplate", ref _escalationsPropertyTemplate, value); }
		}

		public InteropPropertyTemplate PropertyTemplate {
			get {
				// Resets the category to ActivityGeneral on each read but, unlike the
				// working-hours getter, never creates a template when the field is null.
				if (_propertyTemplate != null && _propertyTemplate.Category != InteropPropertyTemplateCategory.ActivityGeneral) {
					_propertyTemplate.Category = InteropPropertyTemplateCategory.ActivityGeneral;
				}
				return _propertyTemplate;
			}
			set { OnNotifyPropertyChanged("PropertyTemplate", ref _propertyTemplate, value); }
		}

		public InteropPropertyTemplate WorkingHoursPropertyTemplate {
			get {
				// Resets the category of an existing template, or, when none exists, creates one
				// directly in the field. Assigning the field directly bypasses the setter, so
				// creating it raises no change notification, unlike the data-field and XML-field
				// getters.
				if (_workingHoursPropertyTemplate != null && _workingHoursPropertyTemplate.Category != InteropPropertyTemplateCategory.WorkingHours) {
					_workingHoursPropertyTemplate.Category = InteropPropertyTemplateCategory.WorkingHours;
				} else if (_workingHoursPropertyTemplate == null) {
					_workingHoursPropertyTemplate = new InteropPropertyTemplate(this);
					_workingHoursPropertyTemplate.Category = InteropPropertyTemplateCategory.WorkingHours;
				}
				return _workingHoursPropertyTemplate;
			}
			set { OnNotifyPropertyChanged("WorkingHoursPropertyTemplate", ref _workingHoursPropertyTemplate, value); }
		}
		public InteropPropertyTemplate XmlFieldsPropertyTemplate {
			get {
				// Same lazy pattern as DataFieldsPropertyTemplate, with the XmlFields category.
				if (_xmlFieldsPropertyTemplate == null) {
					XmlFieldsPropertyTemplate = new InteropPropertyTemplate(this);
					XmlFieldsPropertyTemplate.Category = InteropPropertyTemplateCategory.XmlFields;
				}
				return _xmlFieldsPropertyTemplate;
			}

			set {
				OnNotifyPropertyChanged("XmlFieldsPropertyTemplate", ref _xmlFieldsPropertyTemplate, value);
			}
		}

		/// <summary>
		/// This and the four hiding properties below expose the base rules with their Interop
		/// types. The as-cast yields null if the base slot holds a rule of another type.
		/// </summary>
		public new InteropDestinationRule DestinationRule {
			get { return base.DestinationRule as InteropDestinationRule; }
			set { base.DestinationRule = value; }
		}

		public new InteropExceptionRule Exception {
			get { return base.Exception as InteropExceptionRule; }
			set { base.Exception = value; }
		}

		public new InteropPrecedingRule PrecedingRule {
			get { return base.PrecedingRule as InteropPrecedingRule; }
			set { base.PrecedingRule = value; }
		}

		public new InteropStartRule StartRule {
			get { return base.StartRule as InteropStartRule; }
			set { base.StartRule = value; }
		}

		public new InteropSucceedingRule SucceedingRule {
			get { return base.SucceedingRule as InteropSucceedingRule; }
			set { base.SucceedingRule = value; }
		}

		protected override K2Image CreateImage() {
			// Falls back to the base image when there is no template, when it lacks an assembly
			// path or type, or when no icon is found for that pair. Otherwise the image wraps the
			// icon returned for the named type in that assembly.
			if (Template == null) {
				return base.CreateImage();
			}
			if (string.IsNullOrEmpty(Template.AssemblyPath) || string.IsNullOrEmpty(Template.Type)) {
				return base.CreateImage();
			}
			var assemblyPath = Template.AssemblyPath;
			var type = Template.Type;

			var icon = InteropHelper.GetInteropIcon(assemblyPath, type);

			if (icon == null) {
				return base.CreateImage();
			}

			return new K2Image(icon);
		}

		public override WorkflowDesignerVerbCollection Verbs {
			get {
				// Appends the property-templates verb to whatever collection the base returns on
				// this read.
				var vs = base.Verbs;
				vs.Add(new WorkflowDesignerVerb(Resources.PropertyTemplatesDesignerVerb, ShowPropertyTemplates));
				return vs;
			}
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content) {
			base.OnLoad(content);
			// Base state loads first. Each template is restored only when its key is present, and
			// through its setter, so a missing key keeps the constructor or lazy default.
			// Categories are not set here, because the getters correct them when the templates are
			// read.
			if (content.HasProperty("DataFieldsPropertyTemplate")) {
				DataFieldsPropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("DataFieldsPropertyTemplate");
			}
			if (content.HasProperty("EscalationsPropertyTemplate")) {
				EscalationsPropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("EscalationsPropertyTemplate");
			}
			if (content.HasProperty("PropertyTemplate")) {
				PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
			}
			if (content.HasProperty("Template")) {
				Template = (InteropTemplate)content.GetPropertyAsPersistableObject("Template");
			}
			if (content.HasProperty("WorkingHoursPropertyTemplate")) {
				WorkingHoursPropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("WorkingHoursPropertyTemplate");
			}
			if (content.HasProperty("XmlFieldsPropertyTemplate")) {
				XmlFieldsPropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("XmlFieldsPropertyTemplate");
			}
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content) {
			base.OnSave(content);
			// Reads backing fields rather than properties, so lazy templates that were never read
			// are not created just to be saved. Key names must match those in OnLoad.
			if (_dataFieldsPropertyTemplate != null) {
				content.SetProperty("DataFieldsPropertyTemplate", _dataFieldsPropertyTemplate);
			}
			if (_escalationsPropertyTemplate != null) {
				content.SetProperty("EscalationsPropertyTemplate", _escalationsPropertyTemplate);
			}
			if (_propertyTemplate != null) {
				content.SetProperty("PropertyTemplate", _propertyTemplate);
			}
			if (_template != null) {
				content.SetProperty("Template", _template);
			}
			if (_workingHoursPropertyTemplate != null) {
				content.SetProperty("WorkingHoursPropertyTemplate", _workingHoursPropertyTemplate);
			}
			if (_xmlFieldsPropertyTemplate != null) {
				content.SetProperty("XmlFieldsPropertyTemplate", _xmlFieldsPropertyTemplate);
			}
		}

		public override T Clone<T>() {
			// The base clone is made as an InteropActivity, and each non-null template is replaced
			// with its own clone, so the copy holds its own template objects. The final as-cast
			// returns null when T is not compatible with InteropActivity.
			var clone = base.Clone<InteropActivity>();
			if (_dataFieldsPropertyTemplate != null) {
				clone.DataFieldsPropertyTemplate = _dataFieldsPropertyTemplate.Clone<InteropPropertyTemplate>();
			}
			if (_escalationsPropertyTemplate != null) {
				clone.EscalationsPropertyTemplate = _escalationsPropertyTemplate.Clone<InteropPropertyTemplate>();
			}
			if (_propertyTemplate != null) {
				clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
			}
			if (_template != null) {
				clone.Template = _template.Clone<InteropTemplate>();
			}
			if (_workingHoursPropertyTemplate != null) {
				clone.WorkingHoursPropertyTemplate = _workingHoursPropertyTemplate.Clone<InteropPropertyTemplate>();
			}
			if (_xmlFieldsPropertyTemplate != null) {
				clone.XmlFieldsPropertyTemplate = _xmlFieldsPropertyTemplate.Clone<InteropPropertyTemplate>();
			}
			return clone as T;
		}

		private void ShowPropertyTemplates(object sender, EventArgs e) {
			TemplateSelection ts = new TemplateSelection();
			ts.ConfigurableObject = this;
			// Only an OK result has any effect. The selected template is applied to the target
			// with InteropHelper.ChangePropertyTemplate. Targets are read through their getters,
			// which may create them, and rule targets also receive configured defaults. A category
			// with no case does nothing.
			if (ts.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				switch (ts.SelectedPropertyTemplateCategory) {
					case InteropPropertyTemplateCategory.ActivityGeneral:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, PropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.DataFields:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, DataFieldsPropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.DestinationRule:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, DestinationRule.PropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.Exceptions:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, Exception.PropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.PrecedingRule:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, PrecedingRule.PropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.StartRule:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, StartRule.PropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.SucceedingRule:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, SucceedingRule.PropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.WorkingHours:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, WorkingHoursPropertyTemplate);
						break;
					case InteropPropertyTemplateCategory.XmlFields:
						InteropHelper.ChangePropertyTemplate(ts.SelectedPropertyTemplate, XmlFieldsPropertyTemplate);
						break;
				}
			}
		}
	}
}
