/*
 * Persistable record that names an interop type: a name, a type name, free-form data, a
 * description, an assembly path and a category. Fields start as empty strings and category None.
 * OnSave writes only non-empty strings and a non-None category, and OnLoad assigns only keys that
 * are present, so anything left out of the saved content comes back with these starting values.
 * Setters raise change notifications, while Clone copies fields directly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using SourceCode.Framework;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;

namespace SourceCode.Workflow.Design.Interop {

	[Serializable]
	public sealed class InteropTemplate : PersistableObject {

		private string _name;
		private string _type;
		private string _data;
		private string _description;
		private string _assemblyPath;
		private InteropTemplateCategory _category;

		public InteropTemplate() {
			InitializeProperties();
		}

		/// <summary>
		/// Runs the parameterless constructor first, so defaults are in place before the container
		/// is set.
		/// </summary>
		public InteropTemplate(PersistableContainerObject parent)
			: this() {
			Container = parent;
		}

		/// <summary>
		/// Empty strings rather than null keep the getters from returning null until a caller
		/// assigns one. These values are also the ones OnSave treats as nothing to write.
		/// </summary>
		private void InitializeProperties() {
			_category = InteropTemplateCategory.None;
			_name = string.Empty;
			_type = string.Empty;
			_data = string.Empty;
			_description = string.Empty;
			_assemblyPath = string.Empty;
		}

		/// <summary>
		/// The XML attribute names equal the persistence keys used by OnSave and OnLoad.
		/// </summary>
		[XmlAttribute(AttributeName = "Name")]
		[Description("The name of the property template item")]
		public string Name {
			get { return _name; }
			set { OnNotifyPropertyChanged("Name", ref _name, value); }
		}

		[XmlAttribute(AttributeName = "Type")]
		[Description("The type of the property template.")]
		public string Type {
			get { return _type; }
			set { OnNotifyPropertyChanged("Type", ref _type, value); }
		}

		[XmlAttribute(AttributeName = "Data")]
		[Description("The data of the property template.")]
		public string Data {
			get { return _data; }
			set { OnNotifyPropertyChanged("Data", ref _data, value); }
		}

		[XmlAttribute(AttributeName = "AssemblyPath")]
		[TypeConverter(typeof(AssemblyPathUITypeConverter))]
		[Description("The path of the assembly where the current selected type is contained.")]
		public string AssemblyPath {
			get { return _assemblyPath; }
			set { OnNotifyPropertyChanged("AssemblyPath", ref _assemblyPath, value); }
		}

		[XmlAttribute(AttributeName = "Description")]
		[TypeConverter(typeof(MultilineStringTypeConverter))]
		[Description("The description the property template item.")]
		public string Description {
			get { return _description; }
			set { OnNotifyPropertyChanged("Description", ref _description, value); }
		}

		public InteropTemplateCategory Category {
			get { return _category; }
			set { OnNotifyPropertyChanged("Category", ref _category, value); }
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content) {
			base.OnSave(content);
			// Each value is written only when set. For example, a template with only Type "X"
			// saves the single key Type, and loading it sets Type while the other fields stay
			// empty and the category stays None.
			if (!string.IsNullOrEmpty(_name)) {
				content.SetProperty("Name", _name);
			}
			if (!string.IsNullOrEmpty(_data)) {
				content.SetProperty("Data", _data);
			}
			if (!string.IsNullOrEmpty(_type)) {
				content.SetProperty("Type", _type);
			}
			if (!string.IsNullOrEmpty(_description)) {
				content.SetProperty("Description", _description);
			}
			if (!string.IsNullOrEmpty(_assemblyPath)) {
				content.SetProperty("AssemblyPath", _assemblyPath);
			}
			if (_category != InteropTemplateCategory.None) {
				content.SetProperty("Category", _category);
			}
		}

		public override T Clone<T>() {
			// Fields are copied directly, bypassing the setters, so the copy raises no change
			// notifications.
			var tmp = base.Clone<InteropTemplate>();
			tmp._name = _name;
			tmp._data = _data;
			tmp._type = _type;
			tmp._description = _description;
			tmp._assemblyPath = _assemblyPath;
			tmp._category = _category;
			return tmp as T;
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content) {
			base.OnLoad(content);
			if (content.HasProperty("Name")) {
				Name = content.GetPropertyAsString("Name");
			}
			if (content.HasProperty("Data")) {
				Data = content.GetPropertyAsString("Data");
			}
			if (content.HasProperty("Type")) {
				Type = content.GetPropertyAsString("Type");
			}
			if (content.HasProperty("Description")) {
				Description = content.GetPropertyAsString("Description");
			}
			if (content.HasProperty("AssemblyPath")) {
				AssemblyPath = content.GetPropertyAsString("AssemblyPath");
			}
			if (content.HasProperty("Category")) {
				// The category is read back as an enum value of InteropTemplateCategory.
				Category = (InteropTemplateCategory)content.GetPropertyAsEnum("Category", typeof(InteropTemplateCategory));
			}
		}

		/// <summary>
		/// Returns null, so the template reports no contained child objects.
		/// </summary>
		protected override IEnumerable ContainedList {
			get { return null; }
		}
	}
}
