using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Runtime.Extenders
{
	/// <summary>
	/// The keys of a shape's runtime data, resolved through a <see cref="ResolverManager"/> over
	/// the workflow server's context; resolved values are converted to the type asked for.
	/// </summary>
	internal class ResolverContext : IResolverContext, IDisposable
	{
		private readonly Dictionary<string, string> _inputs = new Dictionary<string, string>();
		private readonly ResolverManager _manager;

		internal ResolverContext(object context, XElement data, EventHandler<RequestResolverEventArgs> lookup)
		{
			foreach (XElement input in data.Elements())
			{
				XElement runtimeData = input.Elements().FirstOrDefault();
				_inputs[input.Name.LocalName] = runtimeData == null ? input.Value : runtimeData.ToString(SaveOptions.DisableFormatting);
			}

			_manager = new ResolverManager(context);
			if (lookup != null)
				_manager.RequestResolver += lookup;
		}

		public ICollection<string> Keys
		{
			get { return _inputs.Keys; }
		}

		public T ResolveValue<T>(string key)
		{
			return Resolve<T>(GetInputData(key));
		}

		public T Resolve<T>(string runtimeData)
		{
			return (T)ConvertValue(_manager.GetValue(runtimeData), typeof(T));
		}

		public string GetInputData(string key)
		{
			string runtimeData;
			if (!_inputs.TryGetValue(key, out runtimeData))
				throw new KeyNotFoundException(string.Format("The shape has no value '{0}'.", key));
			return runtimeData;
		}

		internal void Commit()
		{
			_manager.Commit();
		}

		public void Dispose()
		{
			_manager.Dispose();
		}

		/// <summary>
		/// Arrays are converted element by element, and a single value becomes a one-element
		/// array; a list asked for as one value is joined as text first.
		/// </summary>
		private static object ConvertValue(object value, Type type)
		{
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;

			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				Array source = value as Array ?? new[] { value };
				Array result = Array.CreateInstance(elementType, source.Length);
				for (int i = 0; i < source.Length; i++)
					result.SetValue(ConvertValue(source.GetValue(i), elementType), i);
				return result;
			}

			Array list = value as Array;
			if (list != null)
			{
				StringBuilder text = new StringBuilder();
				foreach (object item in list)
					text.Append(ConvertValue(item, typeof(string)));
				value = text.ToString();
				if (type == typeof(string))
					return value;
			}

			if (type.IsEnum)
				return Enum.Parse(type, value.ToString(), true);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
