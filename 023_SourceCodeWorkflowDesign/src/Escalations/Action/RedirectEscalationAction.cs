/*
 * Escalation action that holds destination sets, each a rule with destinations, and turns them
 * into build configuration. PrepareConfigurationForBuild writes FirstTrue, the set count, and for
 * each set a rule field plus two list fields: one with user and group destinations and one with
 * queue and role destinations. Validate requires at least one set that has a destination. OnSave,
 * OnLoad, Clone and Dispose cover the sets and FirstTrue; the set collection is created lazily by
 * its getter.
 */
using System.Resources;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Data;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Escalations.Resources;
using SourceCode.Workflow.Design.SimpleRules;

namespace SourceCode.Workflow.Design.Escalations.Action
{
	public class RedirectEscalationAction : EscalationAction, IEscalationTypeDescription
	{
		/// <summary>
		/// Created on first read of DestinationSets; other members test the field for null instead
		/// of using the getter so they do not create an empty collection.
		/// </summary>
		private DestinationSetCollection _destinationSets;
		private bool _firstTrue;

		public RedirectEscalationAction()
		{
			base.Extender = new WindowsWorkflowExtender();
			// Defaults to true, and OnSave writes FirstTrue only when it is false, so a loaded
			// action that never stored it keeps this default.
			_firstTrue = true;
		}

		#region Properties

		public DestinationSetCollection DestinationSets
		{
			get
			{
				// Created through the private setter so the new collection raises a change
				// notification.
				if (_destinationSets == null)
					DestinationSets = new DestinationSetCollection(this);

				return _destinationSets;
			}
			private set { OnNotifyPropertyChanged("DestinationSets", ref _destinationSets, value); }
		}

		public bool FirstTrue
		{
			get { return _firstTrue; }
			set { _firstTrue = value; }
		}

		#endregion

		#region Save & Load

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			// An absent or empty collection is not written, so loading such content leaves
			// DestinationSets empty.
			if (_destinationSets != null && _destinationSets.Count > 0)
			{
				content.SetListProperty("DestinationSets", _destinationSets);
			}
			if (!_firstTrue)
			{
				content.SetProperty("FirstTrue", _firstTrue);
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("DestinationSets"))
			{
				// Loads into the collection returned by the getter, creating it first when needed.
				content.GetListProperty("DestinationSets", DestinationSets);
			}
			if(content.HasProperty("FirstTrue"))
			{
				FirstTrue = content.GetPropertyAsBoolean("FirstTrue");
			}
		}

		#endregion

		#region Validation

		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection errors = base.Validate();

			// One set with any destination satisfies the check even if other sets are empty; a
			// null or empty collection always produces the error.
			bool hasDest = false;
			if (_destinationSets != null)
			{
				foreach (object obj in _destinationSets)
				{
					if (((DestinationSet)obj).Destinations.Count > 0)
					{
						hasDest = true;
						break;
					}
				}
			}

			if (!hasDest)
			{
				errors.Add(new ValidationError(SourceCode.Workflow.Design.Resources.ValidationErrorEscalationRedirectActionNotConfigured, this));
			}

			return errors;
		}

		#endregion

		#region Prepare

		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();
			
			// FirstTrue is always written to the configuration, whatever its value, unlike OnSave.
			base.Extender.Configuration["FirstTrue"] = ConfigSettingFactory.CreateField<bool>(_firstTrue);
			
			// SetCount is 0 when there is no collection. With two sets it is 2 and the loop writes
			// DestinationSetRuleResult1, DestinationSetDestinations1,
			// DestinationSetDestinationQueues1, then the same three keys ending in 2.
			int setCount = 0;
			if (_destinationSets != null)
			{
				setCount = _destinationSets.Count;
			}
			base.Extender.Configuration["SetCount"] = ConfigSettingFactory.CreateField<int>(setCount);

			int i = 0;
			if (_destinationSets != null)
			{
				foreach (DestinationSet set in _destinationSets)
				{
					// Incremented before use, so key numbers run from 1 to SetCount.
					i++;
					base.Extender.Configuration[string.Format("DestinationSetRuleResult{0}", i)] = SimpleRuleFactory.CreateSimpleRuleField(set.Rule);
					base.Extender.Configuration[string.Format("DestinationSetDestinations{0}", i)] = GetDestinationSetDestinationsField(set);
					base.Extender.Configuration[string.Format("DestinationSetDestinationQueues{0}", i)] = GetDestinationSetDestinationQueuesField(set);
				}
			}
		}

		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles();
			if (base.Extender.Process != null && base.Extender.CodeFiles.Count == 0)
			{
				CodeFileResolver resolver = new CodeFileResolver(base.Extender, @"Escalation.EscalationItem\RedirectEscalationAction");

				foreach (CodeFile cf in resolver.GetCodeFilesFromDisk())
				{
					base.Extender.CodeFiles.Add(cf);
				}
			}
		}

		/// <summary>
		/// Builds a string list field of user and group destinations, adding a clone of each
		/// matching destination value.
		/// </summary>
		private K2Field GetDestinationSetDestinationsField(DestinationSet destinationSet)
		{
			K2Field field = new K2Field();
			field.ValueType = typeof(string);
			field.IsList = true;
			field.ListType = ListType.Select;

			if (destinationSet != null)
			{
				foreach (Destination destination in destinationSet.Destinations)
				{
					// A value made of a single UserFieldPart is chosen by that part's own type;
					// any other value is chosen by destination.Type.
					if (destination.Value.Parts.Count == 1)
					{
						if (destination.Value.Parts[0] is UserFieldPart)
						{
							UserFieldPart currentPart = destination.Value.Parts[0] as UserFieldPart;
							if (currentPart.UserPartType == UserFieldPart.UserPartTypes.User || currentPart.UserPartType == UserFieldPart.UserPartTypes.Group)
							{
								field.Parts.Add((K2FieldPart) destination.Value.Clone<K2Field>());
							}
						}
						else
						{
							if (destination.Type == DestinationTypes.User || destination.Type == DestinationTypes.Group)
							{
								field.Parts.Add((K2FieldPart)destination.Value.Clone<K2Field>());
							}
						}
					}
					else
					{
						if (destination.Type == DestinationTypes.User || destination.Type == DestinationTypes.Group)
						{
							field.Parts.Add((K2FieldPart)destination.Value.Clone<K2Field>());
						}
					}
				}
			}
			return field;
		}

		/// <summary>
		/// Builds the queue counterpart. A single UserFieldPart qualifies when its type is Role;
		/// another single-part value qualifies when destination.Type is Queue. Values with more
		/// than one part are not added here.
		/// </summary>
		private K2Field GetDestinationSetDestinationQueuesField(DestinationSet destinationSet)
		{
			K2Field field = new K2Field();
			field.ValueType = typeof (string);
			field.IsList = true;
			field.ListType = ListType.Select;

			if (destinationSet != null)
			{
				foreach (Destination destination in destinationSet.Destinations)
				{
					if (destination.Value.Parts.Count == 1)
					{
						if (destination.Value.Parts[0] is UserFieldPart)
						{
							if (((UserFieldPart)destination.Value.Parts[0]).UserPartType == UserFieldPart.UserPartTypes.Role)
							{
								field.Parts.Add((K2FieldPart)destination.Value.Clone<K2Field>());
							}
						}
						else
						{
							if (destination.Type == DestinationTypes.Queue)
							{
								field.Parts.Add((K2FieldPart)destination.Value.Clone<K2Field>());
							}
						}
					}
				}
			}
			return field;
		}

		#endregion

		#region Clone and Dispose

		public override T Clone<T>()
		{
			RedirectEscalationAction clone = base.Clone<RedirectEscalationAction>();

			if (_destinationSets != null)
			{
				// Each set is cloned and added to the clone's own collection, which its getter
				// creates.
				foreach (DestinationSet destinationSet in _destinationSets)
				{
					clone.DestinationSets.Add(destinationSet.Clone<DestinationSet>());
				}
			}

			clone.FirstTrue = _firstTrue;

			return clone as T;
		}

		protected override void Dispose(bool disposing)
		{
            // Sets are disposed and the collection cleared only when disposing is true; the
            // reference is dropped in both cases.
            if (disposing && _destinationSets != null)
            {
                foreach (DestinationSet set in _destinationSets)
                {
                    set.Dispose();
                }
                _destinationSets.Clear();
            }
            _destinationSets = null;

			base.Dispose(disposing);
		}
		#endregion

		#region IEscalationTypeDescription Members

		public string TypeDescription
		{
			get { return Resource.TypeDescription_RedirectEscalationAction ; }
		}

		#endregion
	}
}
