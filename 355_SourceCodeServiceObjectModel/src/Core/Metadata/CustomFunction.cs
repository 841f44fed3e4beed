using System;
using System.Collections;
using System.Xml.Serialization;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Is a CustomFunction who can hold more CustomFunctions
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(ReflectedFunction))]
	public class CustomFunction : ReflectedFunction
	{
		private ReflectedFunctions	_reflectedfunctions = new ReflectedFunctions();
		private Mappings	_mappings = new Mappings();

		[XmlArray("InternalReflectedFunctions")]
		[XmlArrayItem("InternalReflectedFunction", typeof(ReflectedFunction))]
		public	ReflectedFunctions	ReflectedFunctions
		{
			get{return _reflectedfunctions; }
			set{_reflectedfunctions = value;}
		}

		[XmlArray("Mappings")]
		[XmlArrayItem("Mapping", typeof(Mapping))]
		public	Mappings	Mappings
		{
			get{return _mappings; }
			set{_mappings = value;}
		}

		/// <summary>
		/// Renames a function in every mapping, on both sides, before changing its FriendlyName,
		/// since the matching uses the old name.
		/// </summary>
		public void ModifyMappingTable(string NewName, ReflectedFunction Function)
		{
			foreach (Mapping _Mapping in Mappings)
			{
				if (_Mapping.FromFunction.FunctionName == Function.FriendlyName)
					_Mapping.FromFunction.FunctionName = NewName;

				if (_Mapping.ToFunction.FunctionName == Function.FriendlyName)
					_Mapping.ToFunction.FunctionName = NewName;
			}

			Function.FriendlyName = NewName;
		}

		#region "Event handling"
		
		/// <summary>
		/// Renames a parameter in every mapping that touches it. Mappings carrying a transformation
		/// are collected so the caller can update them through EventModify.
		/// </summary>
		public void ModifyMappingTable(string NewName, ComponentInformation Component, ReflectedModule Module, CustomFunction CustomFunction, 
			ReflectedFunction Function, ReflectedParameter Parameter, OnModifyTransformations EventModify)
		{
			Mappings _Store = new Mappings();
			//	Modify the name and store the transformations
			foreach (Mapping _Mapping in Mappings)
			{
				// The match uses the old FriendlyName, so Parameter must only be renamed after
				// this loop. A mapping with both ends on the same parameter is renamed on both
				// sides and added to the store twice.
				if (_Mapping.FromFunction.FunctionName == Function.FriendlyName && _Mapping.FromFunction.ParameterName == Parameter.FriendlyName)
				{
					_Mapping.FromFunction.ParameterName = NewName;
					if (_Mapping.Transformation != string.Empty)
						_Store.Add(_Mapping);
				}
                
				if (_Mapping.ToFunction.FunctionName == Function.FriendlyName && _Mapping.ToFunction.ParameterName == Parameter.FriendlyName)
				{
					_Mapping.ToFunction.ParameterName = NewName;
					if (_Mapping.Transformation != string.Empty)
						_Store.Add(_Mapping);
				}
			}

			// Runs last because the mappings above were found through the old name.
			Parameter.FriendlyName = NewName;

			//	Call the event if there is at least one transformation
			if (_Store.Count > 0 && EventModify != null)
				EventModify(Component, Module, CustomFunction, _Store);
		}

		/// <summary>
		/// Renames a structure field in mappings on every parameter typed by Structure, on this
		/// function and on all of its inner functions.
		/// </summary>
		public void ModifyMappingTable(string NewName, ComponentInformation Component, ReflectedModule Module, CustomFunction CustomFunction, 
			ReflectedStructure Structure, ReflectedParameter Field, OnModifyTransformations EventModify)
		{
			//	Store all modified transformations
			Mappings _Store = new Mappings();

			//	Check all direct table parameters
			foreach (ReflectedParameter _Parameter in Parameters)
			{
				if (_Parameter.StructureIdentifier == Structure.Name)
					ModifyMappingTable(NewName, this, _Parameter, Field, _Store);
			}

			//	Check all other functions
			foreach (ReflectedFunction _Function in ReflectedFunctions)
			{	//	Check all parameters of the parding function
				foreach (ReflectedParameter _Parameter in _Function.Parameters)
				{
					if (_Parameter.StructureIdentifier == Structure.Name)
						ModifyMappingTable(NewName, _Function, _Parameter, Field, _Store);
				}
			}

			// Runs after every helper call, since they match on Field's old FriendlyName.
			Field.FriendlyName = NewName;

			//	Call the event if there is at least one transformation
			if (_Store.Count > 0 && EventModify != null)
				EventModify(Component, Module, CustomFunction, _Store);
		}

		//	Called from CustomFunction if a field is Modified
		private void ModifyMappingTable(string NewName, ReflectedFunction Function, ReflectedParameter Parameter, ReflectedParameter Field, Mappings _Transformations)
		{
            // Matches function, parameter and field names together, so the same field name under
            // another parameter is left alone.
            foreach(Mapping _Mapping in Mappings)
			{
				if (_Mapping.FromFunction.FunctionName == Function.FriendlyName && _Mapping.FromFunction.ParameterName == Parameter.FriendlyName
					&& _Mapping.FromFunction.FieldName == Field.FriendlyName)
				{
					_Mapping.FromFunction.FieldName = NewName;
					if (_Mapping.Transformation != string.Empty)
						_Transformations.Add(_Mapping);
				}
			
				if (_Mapping.ToFunction.FunctionName == Function.FriendlyName && _Mapping.ToFunction.ParameterName == Parameter.FriendlyName
					&& _Mapping.ToFunction.FieldName == Field.FriendlyName)
				{
					_Mapping.ToFunction.FieldName = NewName;
					if (_Mapping.Transformation != string.Empty)
						_Transformations.Add(_Mapping);
				}
			}
		}

		/// <summary>
		/// Removes mappings whose function, parameter or field can no longer be found. Parent
		/// supplies the structure definitions used to check fields.
		/// </summary>
		public void ClearUnusedMappings(ReflectedModule Parent)
		{
			//	Store mappings that must be deleted
			ArrayList _DeleteMapping = new ArrayList();

			foreach (Mapping _Mapping in Mappings)
			{
				bool _Delete = true;
				//	From and To can be either custom functions or module functions, so check for both			

				ReflectedFunction _ConnectedFrom = (_Mapping.FromFunction.FunctionName == this.FriendlyName ? this : this.ReflectedFunctions.GetByFriendlyName(_Mapping.FromFunction.FunctionName));
				ReflectedFunction _ConnectedTo = (_Mapping.ToFunction.FunctionName == this.FriendlyName ? this : this.ReflectedFunctions.GetByFriendlyName(_Mapping.ToFunction.FunctionName));
				
				if (_ConnectedFrom != null && _ConnectedTo != null)
				{
					ReflectedParameter _FromParameter = _ConnectedFrom.Parameters.GetByFriendlyName(_Mapping.FromFunction.ParameterName);
					ReflectedParameter _ToParameter = _ConnectedTo.Parameters.GetByFriendlyName(_Mapping.ToFunction.ParameterName);
					
					if (_FromParameter != null && _ToParameter != null)
					{
						_Delete = false;

						// if a field is present check on the field
						if (_Mapping.FromFunction.FieldName != null)
						{
							// Deleted unless the field is found. Because the parameter is Flat, a
							// field mapping on it is always removed.
							_Delete = true;

							//	custom functions do not have structures
							if (_FromParameter.TypeDeclarer != Types.Flat)
								_Delete = Parent.Structures[_FromParameter.StructureIdentifier].Fields.GetByFriendlyName(_Mapping.FromFunction.FieldName) == null;
						}

						if (!_Delete && _Mapping.ToFunction.FieldName != null)
						{
							// Only checked when the From side passed, so a missing From field still
							// removes the mapping. The mapping survives only if the To-field check
							// passes whenever a To field is set.
							_Delete = true;

							//	custom functions do not have structures
							if (_ToParameter.TypeDeclarer != Types.Flat)
								_Delete = Parent.Structures[_ToParameter.StructureIdentifier].Fields.GetByFriendlyName(_Mapping.ToFunction.FieldName) == null;
						}
					}
				}
				
				//	If the mapping needs to be deleted, add it to the list of mappings to delete
				if (_Delete)
					_DeleteMapping.Add(_Mapping);
			}
			
			//	Delete all the mappings that no long exist
			foreach (Mapping _Mapping in _DeleteMapping)
			{
				//	Loop through all remaining connections
				for (int i = 0; i < this.Mappings.Count; i++)
				{
					Mapping _Connection = this.Mappings[i] as Mapping;

					if (_Connection == _Mapping)
					{
						this.Mappings.Remove(_Connection);
						break;
					}
				}
			}
		}
		#endregion

		#region "Startup"
		public CustomFunction()
		{
		}
		#endregion
	}
}
