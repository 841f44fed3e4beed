/*
 * Escalation action that stores a reference to another activity of the same process as a guid
 * string and passes that activity's name into the build configuration. GotoActivity resolves the
 * guid each time it is read, by finding the process that owns the escalation and scanning its
 * activities. PrepareCodeFiles loads code files from disk when the extender has none, and
 * PrepareConfigurationForBuild writes the activity name under "ActivityName". Validate reports an
 * error whenever the guid does not resolve, and OnSave, OnLoad and Clone carry the guid.
 */
using System;
using System.ComponentModel;
using System.Resources;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Escalations.Resources;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Data;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.Escalations.Action
{
	public class GotoActivityEscalationAction : EscalationAction, IEscalationTypeDescription
	{
		private string _activityGuid;

		public GotoActivityEscalationAction()
		{
			// Each instance creates its own extender, which the build steps fill with code files
			// and configuration.
			base.Extender = new WindowsWorkflowExtender();
		}

		private Escalation Escalation
		{
			get
			{
				// Null unless the action sits in a container and its parent is an Escalation.
				if (base.Container != null && base.Parent != null && base.Parent is Escalation)
				{
					return base.Parent as Escalation;
				}
				return null;
			}
		}

		private string ActivityGuid
		{
			get { return _activityGuid; }
			set { OnNotifyPropertyChanged("ActivityGuid", ref _activityGuid, value); }
		}

		public Authoring.Activity GotoActivity
		{
			get
			{
				Authoring.Activity result = null;
				// An empty guid resolves to null without searching.
				if (!string.IsNullOrEmpty(_activityGuid))
				{
					Process process = null;
					if (Escalation != null && Parent != null)
					{
						// The escalation may sit directly on a process or on an activity, in which
						// case the activity's process is searched.
						if (Escalation.Parent is Process)
						{
							process = (Process) Escalation.Parent;
						}
						if (Escalation.Parent is Activity)
						{
							process = ((Activity) Escalation.Parent).Process;
						}
						if (process != null)
						{
							foreach (Activity a in process.Activities)
							{
								// The guid string is parsed on every iteration; a malformed string
								// throws FormatException here.
								if (new Guid(_activityGuid).Equals(a.Guid))
								{
									result = a;
									break;
								}
							}
						}
					}
				}
				return result;
			}
			set
			{
				// Setting null stores an empty string, so the getter then returns null and OnSave
				// leaves the property out.
				string guid = string.Empty;
				if (value != null)
				{
					guid = value.Guid.ToString();
				}
				ActivityGuid = guid;
			}
		}

		private K2Field ActivityName
		{
			get
			{
				if (GotoActivity != null)
				{
					// With no resolvable target an empty K2Field is returned instead of null.
					return new K2Field(new ValueTypePart(this.GotoActivity.Name.ToString()));
				}
				return new K2Field();
			}
		}

		#region Serialization and Load

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (!string.IsNullOrEmpty(_activityGuid))
			{
				content.SetProperty("ActivityGuid", _activityGuid);
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("ActivityGuid"))
			{
				ActivityGuid = content.GetPropertyAsString("ActivityGuid");
			}
		}

		#endregion

		#region Events

		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles();
			// Code files are read from disk only when the extender has a process and no code files
			// yet, so repeated calls add no duplicates.
			if (base.Extender.Process != null && base.Extender.CodeFiles.Count == 0)
			{
                CodeFileResolver resolver = new CodeFileResolver(base.Extender, @"Escalation.EscalationItem\GotoActivityEscalationAction");

				foreach (CodeFile cf in resolver.GetCodeFilesFromDisk())
				{
					base.Extender.CodeFiles.Add(cf);
				}
			}
		}

		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();
			// Reads GotoActivity again, so a target that no longer resolves yields an empty field.
			base.Extender.Configuration["ActivityName"] = ConfigSettingFactory.CreateField<string>(ActivityName);
		}

		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection result = base.Validate();
			// An unset or unresolvable guid both give this error, worded with the owning
			// escalation's name.
			if (GotoActivity == null)
			{
				result.Add(
                    new ValidationError(
                        string.Format(Resource.validation_NoGotoActivity, Escalation.Name), 
                        this));
			}
			return result;
		}

		#endregion

		#region Clone and Dispose

		public override T Clone<T>()
		{
			GotoActivityEscalationAction clone = base.Clone<GotoActivityEscalationAction>();
			// The guid is copied to the clone explicitly, through the property so the clone raises
			// a change notification.
			clone.ActivityGuid = _activityGuid;
			return clone as T;
		}

		protected override void Dispose(bool disposing)
		{
			_activityGuid = null;
			base.Dispose(disposing);
		}

		#endregion

		#region IEscalationTypeDescription Members

		public string TypeDescription
		{
			get { return Resource.TypeDescription_GotoActivityEscalationAction; }
		}

		#endregion
	}
}
