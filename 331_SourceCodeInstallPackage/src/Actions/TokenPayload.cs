/*
 * Binds target values to the properties of a derived class marked with InputParameter.
 * TargetParameters builds one TargetParameter per marked property by reflection on first use and
 * caches the collection; Load reads each value by that name, converts it to the property type and
 * assigns it, then calls the overridable Load hook; GetPayloadFromCurrentValues turns the current
 * property values back into user variables.
 */
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.Install.Package.Actions
{
	public abstract class TokenPayload
	{
		TargetParameterCollection _targetParameters;
		public TargetParameterCollection TargetParameters
		{
			get
			{
				if (_targetParameters == null)
				{
					_targetParameters = new TargetParameterCollection();

					foreach (var property in this.GetType().GetProperties().Where(f => f.GetCustomAttribute<InputParameter>() != null))
					{
						Required required = property.GetCustomAttribute<Required>();

						// Required comes only from the Required attribute, so a property without
						// it is optional despite the constructor default.
						TargetParameter parameter = new TargetParameter(property.GetCustomAttribute<InputParameter>().Name)
						{
							Required = required != null
						};
						Default defaultValue = (Default)Attribute.GetCustomAttribute(property, typeof(Default));
						if (defaultValue != null)
						{
							parameter.DefaultValue = defaultValue.Value;
						}

						_targetParameters.Add(parameter);
					}
				}

				return _targetParameters;
			}
		}

		protected virtual bool Load()
		{
			return true;
		}
		
		public bool Load(Target target)
		{
			foreach (var property in this.GetType().GetProperties().Where(f => f.GetCustomAttribute<InputParameter>() != null))
			{
				var targetValue = target.GetValue(this.TargetParameters[property.GetCustomAttribute<InputParameter>().Name]);
				var value = SourceCode.Install.Reflection.TypeConverter.ChangeType(property.PropertyType, targetValue);
				property.SetValue(this, value);
			}

			// The overridable hook runs after every property is set, and its result becomes the
			// result of Load(target).
			return this.Load();
		}

		public VariableCollection GetPayloadFromCurrentValues()
		{
			var payload = new VariableCollection();

			foreach (var property in this.GetType().GetProperties().Where(f => f.GetCustomAttribute<InputParameter>() != null))
			{
				var targetValue = property.GetValue(this);
				string value = null;
				if (targetValue != null)
				{
					value = targetValue.ToString();
				}

				// Variables are keyed by the property name, not the InputParameter name, and null
				// values stay null.
				payload.Add(new Variable(property.Name, value, VariableType.User));
			}

			return payload;
		}
	}
}
