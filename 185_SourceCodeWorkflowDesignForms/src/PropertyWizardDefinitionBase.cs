/*
 * Base for property wizard definitions that carry form XML, a selected state, a modified date, a
 * version and a created-state flag, persist them, and package them for deployment. Derived classes
 * must override DeploymentTargetName and DeploymentTaskClass, which the deployment code reads.
 * OnPrepareForDeployment puts three of the values into one lazily built deployment task as
 * resources, then adds that task to the package target named DeploymentTargetName, creating the
 * target and its assembly dependencies only when that target is absent. OnSave and OnLoad handle
 * the values under the FieldName_ keys before calling the base.
 */
using System;
using System.IO;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;

namespace SourceCode.Workflow.Design.Forms
{
	public class PropertyWizardDefinitionBase : PropertyWizardDefinition
	{
		/// <summary>
		/// These keys serve both as property change names and as the serialization keys in OnSave
		/// and OnLoad, so renaming one stops saved content from loading that value.
		/// </summary>
		private const string FieldName_formXml = "_formXml";
		private const string FieldName_selectedState = "_selectedState";
		private const string FieldName_modifiedDate = "_modifiedDate";
		private const string FieldName_version = "_version";
		private const string FieldName_randomFlag = "_randomFlag";
		private const string FieldName_isCreatedState = "_isCreatedState";

		private string _formXml;
		private Guid _selectedState;
		private DateTime _modifiedDate;
		private int _version;
		private DeploymentTask _deploymentTask;
		private bool _isCreatedState;

		public PropertyWizardDefinitionBase()
		{
		}

		protected PropertyWizardDefinitionBase(PropertyWizardElement registeredPropertyWizard)
			: base(registeredPropertyWizard)
		{
		}

		public string FormXml
		{
			get { return _formXml; }
			set { base.OnNotifyPropertyChanged(FieldName_formXml, ref _formXml, value); }
		}

		public Guid SelectedState
		{
			get { return _selectedState; }
			set { base.OnNotifyPropertyChanged(FieldName_selectedState, ref _selectedState, value); }
		}

		public bool IsCreatedState
		{
			get { return _isCreatedState; }
			set { base.OnNotifyPropertyChanged(FieldName_isCreatedState, ref _isCreatedState, value); }
		}

		public DateTime ModifiedDate
		{
			get { return _modifiedDate; }
			set { base.OnNotifyPropertyChanged(FieldName_modifiedDate, ref _modifiedDate, value); }
		}

		public int Version
		{
			get { return _version; }
			set { base.OnNotifyPropertyChanged(FieldName_version, ref _version, value); }
		}

		/// <summary>
		/// Throws unless overridden; its value names the deployment target and prefixes the task
		/// text.
		/// </summary>
		protected virtual string DeploymentTargetName
		{
			get { throw new NotImplementedException("This member must be overridden in derived class."); }
		}

		protected virtual string DeploymentTaskClass
		{
			get { throw new NotImplementedException("This member must be overridden in derived class."); }
		}

		protected virtual string DeploymentTaskAssembly
		{
			get { return "SourceCode.Forms.Deployment.dll"; }
		}

		/// <summary>
		/// Created on first use and reused afterwards, so repeated preparation updates the same
		/// task. Its text joins the target name and a fresh GUID, as in "Target-&lt;guid&gt;", and
		/// its assembly path resolves under the configuration folder.
		/// </summary>
		protected virtual DeploymentTask DeploymentTask
		{
			get
			{
				if (_deploymentTask == null)
				{
					_deploymentTask = new DeploymentTask
					{
						Text = string.Format("{0}-{1}", DeploymentTargetName, Guid.NewGuid().ToString()),
						Description = string.Empty,
						AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, DeploymentTaskAssembly),
						Type = DeploymentTaskClass
					};
				}
				return _deploymentTask;
			}
		}

		protected override void OnPrepareForDeployment(DeploymentPackage package)
		{
			// Each resource is overwritten when the task already holds it and added otherwise, so
			// running this again does not duplicate resource names.
			if (DeploymentTask.Resources.Contains("FormXML"))
			{
				DeploymentTask.Resources["FormXML"].Value = FormXml;
			}
			else
			{
				DeploymentTask.Resources.Add(new DeploymentTaskResource("FormXML", ResourceValueTypes.Content, FormXml));
			}
			if (DeploymentTask.Resources.Contains("SelectedState"))
			{
				DeploymentTask.Resources["SelectedState"].Value = SelectedState;
			}
			else
			{
				DeploymentTask.Resources.Add(new DeploymentTaskResource("SelectedState", ResourceValueTypes.Content, SelectedState));
			}
			if (DeploymentTask.Resources.Contains("ModifiedDate"))
			{
				DeploymentTask.Resources["ModifiedDate"].Value = ModifiedDate;
			}
			else
			{
				DeploymentTask.Resources.Add(new DeploymentTaskResource("ModifiedDate", ResourceValueTypes.Content, ModifiedDate));
			}

			// Searches the package for a target with the same text; when one is found, the target
			// built here is discarded and the task goes into the existing one.
			bool alreadyAdded = false;
			DeploymentTarget target = new DeploymentTarget(this);
			foreach (DeploymentTarget t in package.Targets)
			{
				if (t.Text == DeploymentTargetName)
				{
					alreadyAdded = true;
					target = t;
					break;
				}
			}
			target.Tasks.Add(DeploymentTask);
			// Dependencies and the target are added only when no target of this name was found;
			// otherwise only the task is appended.
			if (!alreadyAdded)
			{
				package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
				package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Management.dll")));
				package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, DeploymentTaskAssembly)));
				package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Deployment.Publish.dll")));
				// With a current host server context, the security assembly path is taken from the
				// folder of the context's assembly; without one, from the configuration folder.
				Hosting.Server.Interfaces.IServerContext context = Hosting.Server.Interfaces.HostServerContext.Current;
				if (context != null)
				{
					string binPath = Path.GetDirectoryName(context.GetType().Assembly.Location);
					package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(binPath, "SourceCode.Security.Web.dll")));
				}
				else
				{
					package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Security.Web.dll")));
				}
				target.Text = DeploymentTargetName;
				target.Description = string.Empty;
				target.ExecutionOrder = 2;
				package.Targets.Add(target);
			}

			base.OnPrepareForDeployment(package);
		}

		/// <summary>
		/// Assigns fields directly rather than through the properties, so loading raises no change
		/// notifications; missing keys leave the defaults.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			if (content.HasProperty(FieldName_formXml))
				_formXml = content.GetPropertyAsString(FieldName_formXml);
			if (content.HasProperty(FieldName_selectedState))
				_selectedState = content.GetPropertyAsGuid(FieldName_selectedState);
			if (content.HasProperty(FieldName_modifiedDate))
				_modifiedDate = content.GetPropertyAsDateTime(FieldName_modifiedDate);
			if (content.HasProperty(FieldName_version))
				_version = content.GetPropertyAsInteger(FieldName_version);
			if (content.HasProperty(FieldName_isCreatedState))
				_isCreatedState = content.GetPropertyAsBoolean(FieldName_isCreatedState);
			base.OnLoad(content);
		}

		protected override void OnSave(ISerializationInfo content)
		{
			if (!string.IsNullOrEmpty(_formXml))
				content.SetProperty(FieldName_formXml, _formXml);
			if (_selectedState != Guid.Empty)
				content.SetProperty(FieldName_selectedState, _selectedState);
			// The modified date is written even at its default value, while the other values are
			// skipped when empty, zero or false.
			content.SetProperty(FieldName_modifiedDate, _modifiedDate);
			if (_version != 0)
				content.SetProperty(FieldName_version, _version);
			if (_isCreatedState)
				content.SetProperty(FieldName_isCreatedState, _isCreatedState);
			base.OnSave(content);
		}

		public override T Clone<T>()
		{
			PropertyWizardDefinitionBase baseClone = base.Clone<PropertyWizardDefinitionBase>();
			// Fields are copied directly, so the clone raises no notifications; the deployment
			// task is not copied, so a clone builds its own on first use.
			baseClone._formXml = _formXml;
			baseClone._selectedState = _selectedState;
			baseClone._modifiedDate = _modifiedDate;
			baseClone._version = _version;
			baseClone._isCreatedState = _isCreatedState;
			return baseClone as T;
		}
	}
}
