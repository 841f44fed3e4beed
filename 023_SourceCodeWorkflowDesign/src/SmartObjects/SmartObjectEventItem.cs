/*
 * Design-time model of a workflow event that calls a SmartObject method. It keeps the chosen
 * SmartObject, method, inputs and returns in a SmartFormatProperties object and turns them into
 * build configuration. On load it accepts both the "Properties" form and an older layout of
 * separate keys, converting the older one. Before a build, PrepareCodeFiles pulls template code
 * files from disk when none exist and stamps the template version. PrepareConfigurationForBuild
 * then writes numbered configuration entries, and Validate reports a missing SmartObject setup or
 * an outdated template.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.ControlBuilder;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Select;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Definition;
using SourceCode.Workflow.Design.Filters;

namespace SourceCode.Workflow.Design.SmartObjects
{
	public class SmartObjectEventItem : EventItem, ISmartFormat
	{
		/// <summary>
		/// Created lazily by the Properties getter; OnSave, Clone and PrepareConfigurationForBuild
		/// read this field directly, so an item whose Properties was never touched writes and
		/// copies nothing.
		/// </summary>
		private SmartFormatProperties _properties;
		private bool _runAdvanceMode;
		private MethodFilter _filter;
		/// <summary>
		/// Zero until it is loaded or until PrepareCodeFiles stamps LatestTemplateVersion; Validate
		/// compares the two.
		/// </summary>
		private int _templateVersion;

		public SmartObjectEventItem()
		{
			Extender = new WindowsWorkflowExtender();
		}

		#region properties
		public SmartFormatProperties Properties
		{
			get
			{
				// Reading Properties never returns null; Validate reads it, so validating an item
				// creates an empty SmartFormatProperties that OnSave will then write.
				if(_properties==null)
				{
					Properties = new SmartFormatProperties();
				}
				return _properties;}
			set { OnNotifyPropertyChanged("Properties", ref _properties, value); }
		}
		public bool RunAdvanceMode
		{
			get { return _runAdvanceMode; }
			set { OnNotifyPropertyChanged("RunAdvanceMode", ref _runAdvanceMode, value); }
		}

		/// <summary>
		/// The version PrepareCodeFiles stamps; any other stored value makes Validate add the
		/// update message.
		/// </summary>
		private int LatestTemplateVersion { get { return 4; } }

		private int TemplateVersion
		{
			get { return _templateVersion; }
			set { OnNotifyPropertyChanged("TemplateVersion", ref _templateVersion, value); }
		}
		#endregion

		#region IPersistableObject Members
		public override T Clone<T>()
		{
			SmartObjectEventItem item = base.Clone<SmartObjectEventItem>();
			if (_properties!=null)
				item.Properties = _properties.Clone<SmartFormatProperties>();
			// The flag is copied only when it is true; a new item already holds false.
			if(_runAdvanceMode)
				item.RunAdvanceMode = _runAdvanceMode;

			return item as T;
		}
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			// New-format data is read first; the older-key block below runs afterwards and, when
			// any of those keys exists, replaces Properties entirely.
			if (content.HasProperty("Properties"))
				Properties = (SmartFormatProperties)content.GetPropertyAsPersistableObject("Properties");
			if(content.HasProperty("RunAdvanceMode"))
				RunAdvanceMode = content.GetPropertyAsBoolean("RunAdvanceMode");
			if (content.HasProperty("TemplateVersion"))
				TemplateVersion = content.GetPropertyAsInteger("TemplateVersion");

			// Any one of these older keys is enough to trigger conversion; absent keys default to
			// an empty K2Field, false, or an empty collection parented to this item. OnSave writes
			// none of them, so a converted item is saved in the Properties form.
			if(content.HasProperty("Server")||
			   content.HasProperty("SOGuid")||
			   content.HasProperty("SOName")||
			   content.HasProperty("SODisplayName")||
			   content.HasProperty("MethodName")||
			   content.HasProperty("MethodDisplayName")||
			   content.HasProperty("MethodIsList")||
			   content.HasProperty("InputProperties")||
			   content.HasProperty("ReturnProperties"))
			{
				K2Field server = new K2Field();
				if (content.HasProperty("Server"))
					server = (K2Field)content.GetPropertyAsPersistableObject("Server");
				K2Field soguid = new K2Field();
				if (content.HasProperty("SOGuid"))
					soguid = (K2Field)content.GetPropertyAsPersistableObject("SOGuid");
				K2Field soname = new K2Field();
				if (content.HasProperty("SOName"))
					soname = (K2Field)content.GetPropertyAsPersistableObject("SOName");
				K2Field sodisplayname = new K2Field();
				if (content.HasProperty("SODisplayName"))
					sodisplayname = (K2Field)content.GetPropertyAsPersistableObject("SODisplayName");
				K2Field methodname = new K2Field();
				if (content.HasProperty("MethodName"))
					methodname = (K2Field)content.GetPropertyAsPersistableObject("MethodName");
				K2Field methoddisplayname = new K2Field();
				if (content.HasProperty("MethodDisplayName"))
					methoddisplayname = (K2Field)content.GetPropertyAsPersistableObject("MethodDisplayName");
				bool methodislist = false;
				if (content.HasProperty("MethodIsList"))
					methodislist = content.GetPropertyAsBoolean("MethodIsList");
				InputPropertyCollection inputproperties = new InputPropertyCollection(this);
				if(content.HasProperty("InputProperties"))
				{
					// The freshly built collection is cleared before the list is read into it, so
					// it holds only the stored entries.
					inputproperties.Clear();
					content.GetListProperty("InputProperties", inputproperties);
				}
				ReturnPropertyCollection returnproperties = new ReturnPropertyCollection(this);
				if(content.HasProperty("ReturnProperties"))
				{
					returnproperties.Clear();
					content.GetListProperty("ReturnProperties", returnproperties);
				}
				// soguid comes first here to match the helper's parameter order, not the order in
				// which the keys were read.
				Properties = CreateSmartFormatPropertiesFromPreviousProperties(soguid,server, soname, sodisplayname, methodname, methoddisplayname, methodislist, inputproperties, returnproperties);
			}
		}
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if(_properties!=null)
				content.SetProperty("Properties",_properties);
			// RunAdvanceMode is written only when true, and TemplateVersion only when non-zero.
			// An unstamped item therefore loads back as version 0.
			if (_runAdvanceMode)
				content.SetProperty("RunAdvanceMode", _runAdvanceMode);
			if (_templateVersion!=0)
				content.SetProperty("TemplateVersion",_templateVersion);
		}
		#endregion

		#region Overrides

		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles();
			// Code files are resolved from disk only when an extender with a process exists and
			// has no code files yet; otherwise existing files are kept and TemplateVersion is not
			// restamped.
			if (Extender != null && Extender.Process != null)
				if (Extender.CodeFiles.Count == 0)
				{
					CodeFileResolver resolver = new CodeFileResolver(Extender, "SmartObjects.SmartObjectEventItem\\EventItem");
					foreach (CodeFile file in resolver.GetCodeFilesFromDisk())
						Extender.CodeFiles.Add(file);
					// Marks the item as built from the current template, so Validate stops
					// reporting an update.
					TemplateVersion = LatestTemplateVersion;
				}
		}

		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();
			if (_properties != null)
			{
				int loop = 0;
				// A missing local becomes an empty K2Field, so all four of these keys are set
				// whenever properties exist.
				Extender.Configuration["Server"] = ConfigSettingFactory.CreateField<string>(_properties.Locals.ContainsKey("Server") ? _properties.Locals["Server"].Value : new K2Field());
				Extender.Configuration["SmartObjectGuid"] = ConfigSettingFactory.CreateField<string>(_properties.Locals.ContainsKey("Guid") ? _properties.Locals["Guid"].Value : new K2Field());
				Extender.Configuration["MethodName"] = ConfigSettingFactory.CreateField<string>(_properties.Locals.ContainsKey("MethodName") ? _properties.Locals["MethodName"].Value : new K2Field());
				Extender.Configuration["MethodIsList"] = ConfigSettingFactory.CreateField<bool>(_properties.Locals.ContainsKey("IsList") ? _properties.Locals["IsList"].Value : new K2Field());
				// Inputs are numbered from 1 in the order Inputs.Values yields them. With inputs A
				// and B, this writes InputPropertyCount=2, then InputPropertyName1,
				// InputPropertyType1 and InputPropertyValue1 for A, and the same keys with suffix
				// 2 for B.
				Extender.Configuration["InputPropertyCount"] = ConfigSettingFactory.CreateField<int>(_properties.Inputs.Count);
				loop = 0;
				foreach (Input input in _properties.Inputs.Values)
				{
					loop++;
					Extender.Configuration[string.Format("InputPropertyName{0}", loop)] = ConfigSettingFactory.CreateField<string>(input.Name);
					Extender.Configuration[string.Format("InputPropertyType{0}", loop)] = ConfigSettingFactory.CreateField<string>(input.Type);
					// Only the first value of each input is used, converted according to its
					// SmartObject type by GetInputPropertyValue.
					Extender.Configuration[string.Format("InputPropertyValue{0}", loop)] = GetInputPropertyValue(input.Values[0], input.Type);
				}
				Extender.Configuration["ReturnPropertyCount"] = ConfigSettingFactory.CreateField<int>(_properties.Returns.Count);
				loop = 0;
				foreach (Return returnprop in _properties.Returns.Values)
				{
					// A return mapped to more than one part stops the build with an exception
					// naming the property; entries already written for earlier returns remain in
					// the configuration.
					if (returnprop.Value.Parts.Count > 1)
						throw new System.Exception(string.Format("{0} can not have more than one part.", returnprop.Name));

					loop++;
					Extender.Configuration[string.Format("ReturnPropertyName{0}", loop)] = ConfigSettingFactory.CreateField<string>(returnprop.Name);
					Extender.Configuration[string.Format("ReturnPropertyType{0}", loop)] = ConfigSettingFactory.CreateField<string>(returnprop.Type);
					Extender.Configuration[string.Format("ReturnPropertyValue{0}", loop)] = ConfigSettingFactory.CreateField<string>(returnprop.Value);
					// A value made of exactly one XmlFieldPart also gets its field name, scope and
					// extended XPath written under the same number; any other value gets only the
					// false flag.
					bool isXmlField = returnprop.Value.Parts.Count == 1 && returnprop.Value.Parts[0] is XmlFieldPart;
					Extender.Configuration[string.Format("ReturnPropertyValueIsXmlField{0}", loop)] = ConfigSettingFactory.CreateField<bool>(isXmlField);
					if(isXmlField)
					{
						XmlFieldPart part = (XmlFieldPart)returnprop.Value.Parts[0];
						Extender.Configuration[string.Format("ReturnPropertyValueXmlFieldName{0}", loop)] = ConfigSettingFactory.CreateField<string>(part.XmlFieldName);
						Extender.Configuration[string.Format("ReturnPropertyValueXmlFieldScope{0}", loop)] = ConfigSettingFactory.CreateField<string>(part.Scope);
						Extender.Configuration[string.Format("ReturnPropertyValueXmlFieldPath{0}", loop)] = ConfigSettingFactory.CreateField<string>(part.ExtendedXPath);
					}
				}
			}
		}

		protected override string[] References
		{
			get
			{
				// The paths are built under ConfigurationManager.ConfigurationFolder, and a new
				// array is returned on each read.
				List<string> refs = new List<string>
				{
					Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll"),
					Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Client.dll"),
					Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")
				};

				return refs.ToArray();
			}
		}
		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection errors = base.Validate();
			// Guid, MethodName and IsList are each checked for presence and a non-empty value, and
			// each failure adds the same message; an item with empty Properties therefore gets
			// three identical errors.
			if (!this.Properties.Locals.ContainsKey("Guid"))
			{
				errors.Add(new ValidationError("No SmartObject Configured.", this));
			}
			else
			{
				if (K2Field.IsNullOrEmpty(this.Properties.Locals["Guid"].Value))
				{
					errors.Add(new ValidationError("No SmartObject Configured.", this));
				}
			}
			if (!this.Properties.Locals.ContainsKey("MethodName"))
			{
				errors.Add(new ValidationError("No SmartObject Configured.", this));
			}
			else
			{
				if (K2Field.IsNullOrEmpty(this.Properties.Locals["MethodName"].Value))
				{
					errors.Add(new ValidationError("No SmartObject Configured.", this));
				}
			}
			if (!this.Properties.Locals.ContainsKey("IsList"))
			{
				errors.Add(new ValidationError("No SmartObject Configured.", this));
			}
			else
			{
				if (K2Field.IsNullOrEmpty(this.Properties.Locals["IsList"].Value))
				{
					errors.Add(new ValidationError("No SmartObject Configured.", this));
				}
			}
			// A stored version of 0 (older data, or never prepared) or any value other than 4 adds
			// this message; building it reads Event.Name and Event.Activity.Name, so both must be
			// set.
			if(TemplateVersion != LatestTemplateVersion)
				errors.Add(new ValidationError(string.Format("A new Design Template is available for {0}. Update to the latest Design Template and Deploy to ensure correct functionality by selecting 'Update Design Templates...' from the design canvas right-click menu and update the {0}.",string.Format("'{0}' event configured on '{1}' activity",Event.Name,Event.Activity.Name)),true,this));
			return errors;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Owned objects are disposed only when disposing is true; both references are
				// cleared either way.
				if (_properties != null)
					_properties.Dispose();
				if (_filter != null)
					_filter.Dispose();
			}
			_filter = null;
			_properties = null;
			base.Dispose(disposing);
		}
		#endregion

		#region Helpers

		private K2Field GetInputPropertyValue(K2Field value, string soType)
		{
			K2Field result=null;

			// The type name is parsed case-insensitively, so "datetime" selects the DateTime
			// field; any other PropertyType name produces a string field, and a name that is not a
			// member makes Enum.Parse throw.
			switch((PropertyType)Enum.Parse(typeof(PropertyType),soType,true))
			{
					case PropertyType.DateTime:
					result = ConfigSettingFactory.CreateField<DateTime>(value, false, true);
					break;
				default:
					result = ConfigSettingFactory.CreateField<string>(value, false, true);
					break;
			}

			return result;
		}
		private SmartFormatProperties CreateSmartFormatPropertiesFromPreviousProperties(K2Field soGuid, K2Field server, K2Field name, K2Field displayname, K2Field methodname, K2Field methoddisplayname, bool methodislist, InputPropertyCollection inputproperties, ReturnPropertyCollection returnproperties)
		{
			SmartFormatProperties smartformatproperties = new SmartFormatProperties();
			// Each older value becomes a Local under a fixed key; the list flag is wrapped in a
			// ValueTypePart, so IsList is stored as a K2Field like the others.
			smartformatproperties.Locals["Guid"] = new Local("Guid",soGuid);
			smartformatproperties.Locals["Server"] = new Local("Server",server);
			smartformatproperties.Locals["Name"] = new Local("Name",name);
			smartformatproperties.Locals["DisplayName"] = new Local("DisplayName", displayname);
			smartformatproperties.Locals["MethodName"] = new Local("MethodName",methodname);
			smartformatproperties.Locals["MethodDisplayName"] = new Local("MethodDisplayName", methoddisplayname);
			smartformatproperties.Locals["IsList"] = new Local("IsList",new K2Field( new ValueTypePart(methodislist)));
			// Inputs and returns are keyed by item name and carry clones of their values, so the
			// converted properties share no K2Field objects with the older collections.
			foreach (InputPropertyItem item in inputproperties)
				smartformatproperties.Inputs.Add(item.Name,new Input(item.Name,item.Type,item.Required,item.Value.Clone<K2Field>()));
			foreach (ReturnPropertyItem item in returnproperties)
				smartformatproperties.Returns.Add(item.Name, new Return(item.Name, item.Value.Clone<K2Field>(), item.Type));
			return smartformatproperties;
		}
		#endregion

		/// <summary>
		/// Plain field access with no change notification; this class does not load, save or clone
		/// the filter, but it does dispose it in Dispose.
		/// </summary>
		public MethodFilter Filter
		{
			get { return _filter; }
			set { _filter = value; }
		}
	}
}
