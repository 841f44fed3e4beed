using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SOMethod = SourceCode.SmartObjects.Client.SmartMethodBase;

namespace SourceCode.Forms.Utilities
{
	using System.Text;
    using Authoring.Eventing;
    using Forms.Management;
    using Properties;
    using SmartObjects.Client;

	/// <summary>
	/// Represents a class that contains methods that can be used to create the
	/// mappings between a view and a method.
	/// </summary>
	internal class MappingsHelper
	{
		/// <summary>
		/// Backing field for TargetView; when null, TargetView falls back to SourceView.
		/// </summary>
		private SourceCode.Forms.Authoring.View _targetView;

		#region Contructor(s)

		/// <summary>
		/// Both flags start true, so by default existing controls are preferred over fields and
		/// input properties are mapped.
		/// </summary>
		public MappingsHelper()
		{
			this.AddControls = true;
			this.AddInputProperties = true;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the view which will be the source of the mappings created by this
		/// instance.
		/// </summary>
		/// <value>
		/// A <see cref="SourceCode.Forms.Authoring.View"/> which will contain the source(s).
		/// </value>
		public SourceCode.Forms.Authoring.View SourceView { get; set; }

		/// <summary>
		/// Gets or sets the view which will be the target of the mappings. In the case of Input Mappings
		/// the target view can be null. In this case the target of all mappings will the method being invoked.
		/// </summary>
		/// <value>
		/// A <see cref="SourceCode.Forms.Authoring.View"/> which will contain the target(s).
		/// </value>
		public SourceCode.Forms.Authoring.View TargetView
		{
			get
			{
				// With no explicit target, mappings resolve against the source view, so TargetView
				// is null only when SourceView is null too.
				if (_targetView != null)
				{
					return _targetView;
				}
				return SourceView;
			}
			set
			{
				_targetView = value;
			}
		}

		/// <summary>
		/// Gets or sets the action from which to retrieve the mappings.
		/// </summary>
		/// <value>
		/// An <see cref="Action"/> containing the output mappings for a method.
		/// </value>
		public SourceCode.Forms.Authoring.Eventing.Action AuthoringAction { get; set; }

		/// <summary>
		/// Gets or sets the method being invoked
		/// </summary>
		public SOMethod Method { get; set; }

		/// <summary>
		/// Gets or sets the control type explorer.
		/// </summary>
		/// <value>
		/// An <see cref="ControlTypeExplorer"/> instance.
		/// </value>
		public SourceCode.Forms.Management.ControlTypeExplorer ControlTypeExplorer { get; set; }

		/// <summary>
		/// Gets or sets the AddControls property.
		/// </summary>
		public bool AddControls { get; set; }

		/// <summary>
		/// Gets or sets the AddInputProperties property.
		/// </summary>
		public bool AddInputProperties { get; set; }

		/// <summary>
		/// Gets or sets the SourceInstance GUID.
		/// </summary>
		public Guid? SourceInstanceGuid { get; set; }

		/// <summary>
		/// Gets or sets the TargetInstance GUID.
		/// </summary>
		public Guid? TargetInstanceGuid { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Collects every missing required property before throwing, so one exception names all of
		/// them rather than only the first.
		/// </summary>
		private void CheckMappingHelperRequiredProperties()
		{
			var propertyNames = new StringBuilder();

			if (SourceView == null)
			{
				propertyNames.Append(" SourceView ");
			}
			if (TargetView == null)
			{
				propertyNames.Append(" TargetView ");
			}
			if (Method == null)
			{
				propertyNames.Append(" Method ");
			}
			if (AuthoringAction == null)
			{
				propertyNames.Append(" AuthoringAction ");
			}

			// The message lists each missing name padded with spaces, for example " Method
			// AuthoringAction ".
			if (propertyNames.Length > 0)
			{
				throw new InvalidOperationException(String.Format(Properties.Resources.RequiredPropertiesAreNull, propertyNames));
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Adds to the result of the <see cref="AuthoringAction"/> the mappings for the output properties
		/// of the SmartObject method creating the fields and controls in the source <see cref="View"/> as
		/// needed.
		/// </summary>
		public void AddOutputMappingsForMethod()
		{
			// List views take at most 30 mapped return properties; other view types have no limit
			// here.
			const int MAX_FIELDS = 30;
			int fieldCount = 0;

			CheckMappingHelperRequiredProperties();

			foreach (SmartProperty smartProperty in this.Method.ReturnProperties)
			{
				// The limit is checked before each property, so the 31st and later properties of a
				// list view are never mapped.
				if (SourceView.Type == SourceCode.Forms.Authoring.ViewType.List && fieldCount == MAX_FIELDS)
				{
					break;
				}
				// Tracks whether a control mapping was made, so the field fallback below runs only
				// when no bound control was found.
				bool mappingDone = false;
				if (AddControls)
				{
					// Controls are looked up on TargetView, while the fallback field is looked up
					// on SourceView.
					Control control = this.FindControlBoundToField(this.TargetView, smartProperty);
					if (control != null)
					{
						mappingDone = true;
						// The control already exists in the view add the output properties to 
						// the SmartForm mappings.
						var mapping = new Mapping
						{
							SourceType = MappingSourceType.SmartObject,
							SourceID = smartProperty.Name,
							SourceName = smartProperty.Name,
							SourceDisplayName = smartProperty.Metadata.DisplayName,
							TargetType = MappingTargetType.Control,
							TargetID = control.Guid.ToString(),
							TargetName = control.Name,
							TargetDisplayName = control.Name,
							IsRequired = false,
						};
						// Instance GUIDs are copied only when set, leaving the Mapping defaults
						// otherwise.
						if (SourceInstanceGuid != null)
						{
							mapping.SourceInstanceGuid = (Guid)SourceInstanceGuid;
						}
						if (TargetInstanceGuid != null)
						{
							mapping.TargetInstanceGuid = (Guid)TargetInstanceGuid;
						}
						this.AuthoringAction.Results.Add(mapping);
						fieldCount++;
					}
				}
				// Falls back to a field mapping when controls are disabled or no input or output
				// control is bound to this property.
				if (!AddControls || mappingDone == false)
				{
					Field field = this.SourceView.Source.Fields.GetItemByFieldName(smartProperty.Name);

					// Every return property that reaches this point must have a matching field on
					// the source view, otherwise generation stops with an exception.
					if (field == null)
					{
						throw new InvalidOperationException(String.Format(Properties.Resources.FieldDoesNotExistForFieldName, smartProperty.Name));
					}

					var mapping = new Mapping
						{
							SourceType = MappingSourceType.SmartObject,
							SourceID = smartProperty.Name,
							SourceName = smartProperty.Name,
							SourceDisplayName = smartProperty.Metadata.DisplayName,
							TargetType = MappingTargetType.ViewField,
							TargetID = field.Guid.ToString(),
							TargetName = field.FieldName,
							TargetDisplayName = field.FieldDisplayName,
							IsRequired = false,
						};
					if (SourceInstanceGuid != null)
					{
						mapping.SourceInstanceGuid = (Guid)SourceInstanceGuid;
					}
					if (TargetInstanceGuid != null)
					{
						mapping.TargetInstanceGuid = (Guid)TargetInstanceGuid;
					}
					this.AuthoringAction.Results.Add(mapping);
					fieldCount++;
				}
			}
		}

		/// <summary>
		/// Adds to the result of the <see cref="AuthoringAction"/> the mappings for the input properties
		/// of the SmartObject method creating the fields and controls in the source <see cref="View"/> as
		/// needed.
		/// </summary>
		public void AddInputMappingsForMethod()
		{
			// Same as passing null: no action-parameter mappings are made and only the
			// input-property mappings run.
			this.AddInputMappingsForMethod(null);
		}

		/// <summary>
		/// Adds to the result of the <see cref="AuthoringAction"/> the mappings for the input properties
		/// of the SmartObject method creating the fields and controls in the source <see cref="View"/> as
		/// needed.
		/// </summary>
		/// <param name="methodParameterControls">This is the name of the control that represents the method parameter.</param>
		/// <remarks>The dictionary key is the method parameter name. The value is the control.</remarks>
		public void AddInputMappingsForMethod(Dictionary<string, string> methodParameterControls)
		{
			CheckMappingHelperRequiredProperties();

			// Create mappings
			if (methodParameterControls != null)
			{
				// Only parameters named in the dictionary are mapped; any other parameters and
				// extra dictionary keys are ignored.
				foreach (SmartParameter smartParameter in Method.Parameters)
				{
					if (methodParameterControls.ContainsKey(smartParameter.Name) == false)
						continue;

					// The source ID is the dictionary value for this parameter, not a control
					// GUID.
					Mapping mapping = new Mapping
					{
						SourceType = MappingSourceType.ActionParameter,
						SourceID = methodParameterControls[smartParameter.Name],
						SourceName = smartParameter.Name,
						SourceDisplayName = smartParameter.Metadata.DisplayName,
						TargetType = MappingTargetType.MethodParameter,
						TargetID = smartParameter.Name,
						TargetName = smartParameter.Name,
						TargetDisplayName = smartParameter.Metadata.DisplayName,
						IsRequired = Method.RequiredProperties.Contains(smartParameter.Name),
					};
					if (SourceInstanceGuid != null)
					{
						mapping.SourceInstanceGuid = (Guid)SourceInstanceGuid;
					}
					if (TargetInstanceGuid != null)
					{
						mapping.TargetInstanceGuid = (Guid)TargetInstanceGuid;
					}
					this.AuthoringAction.Parameters.Add(mapping);
				}
			}

			if (this.AddInputProperties)
			{
				if (this.AddControls)
				{
					// Walks the controls of the source view and maps each one whose bound field
					// matches a method input property by display name.
					foreach (Control control in this.SourceView.Controls)
					{
						if (control.Field != null)
						{
							SmartProperty smartProperty = this.FindFieldBoundToControl(control, this.Method);

							if (smartProperty != null)
							{
								// Skip the smart property if this is a LIST method and the property
								// is a key or an autonumber kind of thing.
								bool isMethodList = Method.Type == MethodType.list;
								// Autonumber and Guid properties are left out only for list
								// methods; other method types still map them.
								bool skipProperty =
									smartProperty.Type == PropertyType.Autonumber
									|| smartProperty.Type == PropertyType.Guid;

								// Parameters are excluded here because they are mapped by the
								// dictionary step above.
								if (!(smartProperty is SmartParameter) && !(skipProperty & isMethodList))
								{
									var mapping = new Mapping
									{
										SourceType = MappingSourceType.ActionParameter,
										SourceID = control.Guid.ToString(),
										SourceName = control.Name,
										SourceDisplayName = control.Name,
										TargetType = MappingTargetType.ObjectProperty,
										TargetID = smartProperty.Name,
										TargetName = smartProperty.Name,
										TargetDisplayName = smartProperty.Metadata.DisplayName,
										IsRequired = Method.RequiredProperties.Contains(smartProperty)
									};
									if (SourceInstanceGuid != null)
									{
										mapping.SourceInstanceGuid = (Guid)SourceInstanceGuid;
									}
									if (TargetInstanceGuid != null)
									{
										mapping.TargetInstanceGuid = (Guid)TargetInstanceGuid;
									}
									this.AuthoringAction.Parameters.Add(mapping);
								}
							}
						}
					}
				}
				else
				{
					// Counts only on list views, where at most 30 input properties are examined,
					// skipped ones included.
					int fieldCount = 0;
					foreach (SmartProperty smartProperty in this.Method.InputProperties)
					{
						if (SourceView.Type == SourceCode.Forms.Authoring.ViewType.List)
						{
							const int MAX_FIELDS = 30;
							if (fieldCount == MAX_FIELDS)
							{
								break;
							}
							fieldCount++;
						}
						// Skip the smart property if this is a LIST method and the property
						// is a key or an autonumber kind of thing.
						bool isMethodList = Method.Type == MethodType.list;
						bool skipProperty =
							smartProperty.Type == PropertyType.Autonumber
							|| smartProperty.Type == PropertyType.Guid;

						if (!(smartProperty is SmartParameter) && !(skipProperty & isMethodList))
						{
							// The mapping uses the field found by the property's name; a missing
							// field throws.
							Field field = this.SourceView.Source.Fields.GetItemByFieldName(smartProperty.Name);
							if (field == null)
							{
								throw new InvalidOperationException(String.Format(Properties.Resources.FieldDoesNotExistForFieldName, smartProperty.Name));
							}
							var mapping = new Mapping
							{
								SourceType = MappingSourceType.ViewField,
								SourceID = field.Guid.ToString(),
								SourceName = field.FieldName,
								SourceDisplayName = field.FieldDisplayName,
								TargetType = MappingTargetType.ObjectProperty,
								TargetID = smartProperty.Name,
								TargetName = smartProperty.Name,
								TargetDisplayName = smartProperty.Metadata.DisplayName,
								IsRequired = Method.RequiredProperties.Contains(smartProperty)
							};
							if (SourceInstanceGuid != null)
							{
								mapping.SourceInstanceGuid = (Guid)SourceInstanceGuid;
							}
							if (TargetInstanceGuid != null)
							{
								mapping.TargetInstanceGuid = (Guid)TargetInstanceGuid;
							}
							this.AuthoringAction.Parameters.Add(mapping);
						}
					}
				}
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Returns the first input or output control whose field name equals the property's display
		/// name, or null when there is none.
		/// </summary>
		internal SourceCode.Forms.Authoring.Control FindControlBoundToField(SourceCode.Forms.Authoring.View view, SmartProperty smartProperty)
		{
			// Search for the control whose field name matches the smart property's display name.
			foreach (SourceCode.Forms.Authoring.Control control in view.Controls)
			{
				// The control type must be known to ControlTypeExplorer, and ControlTypeExplorer
				// must be set before this is called.
				ControlTypeCategory category = this.ControlTypeExplorer.ControlTypes[control.Type].Category;
				if (control.Field != null
					&& (category == ControlTypeCategory.Input || category == ControlTypeCategory.Display))
				{
					if (control.Field.Name == smartProperty.Metadata.DisplayName)
					{
						return control;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first method input property whose display name equals the control's field
		/// name, or null when the control has no field or nothing matches.
		/// </summary>
		internal SmartProperty FindFieldBoundToControl(SourceCode.Forms.Authoring.Control control, SOMethod method)
		{
			if (control.Field != null)
			{
				// Search for the input property whose display name matches the control's field name.
				foreach (SmartProperty smartProperty in method.InputProperties)
				{
					if (control.Field.Name == smartProperty.Metadata.DisplayName)
					{
						return smartProperty;
					}
				}
			}
			return null;
		}

		internal static Mapping CreateMapping(MappingSourceType sourceType, string sourceID, string sourceName, string sourceDisplayName, MappingTargetType targetType, string targetID, string targetName, string targetDisplayName, bool isRequired)
		{
			return new Mapping
			{
				SourceType = sourceType,
				SourceID = sourceID,
				SourceName = sourceName,
				SourceDisplayName = sourceDisplayName,
				TargetType = targetType,
				TargetID = targetID,
				TargetName = targetName,
				TargetDisplayName = targetDisplayName,
				IsRequired = isRequired
			};
		}

		/// <summary>
		/// Action results are never marked required.
		/// </summary>
		internal static Mapping CreateActionResult(MappingSourceType sourceType, Guid sourceGuid, string sourceName,
			string sourceDisplayName, MappingTargetType targetType,
			Guid targetGuid, string targetName, string targetDisplayName)
		{
			return CreateMapping(sourceType, sourceGuid.ToString(), sourceName, sourceDisplayName, targetType,
				targetGuid.ToString(), targetName, targetDisplayName, false);
		}

		/// <summary>
		/// Maps a control as the action parameter onto a field; the mapping is not required.
		/// </summary>
		internal static Mapping CreateParameter_ControlField(Control control, Field field)
		{
			return CreateMapping(MappingSourceType.ActionParameter, control.Guid.ToString(), control.Name,
				control.DisplayName, MappingTargetType.ViewField, field.Guid.ToString(), field.FieldName,
				field.FieldDisplayName, false);
		}

		#endregion
	}
}
