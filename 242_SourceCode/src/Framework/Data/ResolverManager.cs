using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Resolves runtime data against a context: each runtime data names the resolver that reads
	/// or writes its value. Resolvers are taken from <see cref="Resolvers"/>, or asked for through
	/// <see cref="RequestResolver"/> and kept there. Writes that resolvers hold back are applied
	/// by <see cref="Commit"/>.
	/// </summary>
	public class ResolverManager : IDisposable
	{
		#region Fields

		private object _context;
		private Dictionary<string, IRuntimeDataResolver> _resolvers = new Dictionary<string, IRuntimeDataResolver>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<object, object> _cache = new Dictionary<object, object>();

		#endregion

		#region Constructors

		public ResolverManager(object context)
		{
			_context = context;
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised for a resolver id that <see cref="Resolvers"/> does not hold.
		/// </summary>
		public event EventHandler<RequestResolverEventArgs> RequestResolver;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the object the resolvers read values from and write them to.
		/// </summary>
		public object Context
		{
			get { return _context; }
		}

		/// <summary>
		/// Gets the resolvers by id; ids match without regard to case.
		/// </summary>
		public Dictionary<string, IRuntimeDataResolver> Resolvers
		{
			get { return _resolvers; }
		}

		/// <summary>
		/// Gets the values the resolvers keep while this manager lives.
		/// </summary>
		public Dictionary<object, object> Cache
		{
			get { return _cache; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Resolves the value the runtime data describes. Its simple properties, locals and inputs
		/// are resolved first and handed to the resolver; its returns are written to their targets
		/// afterwards.
		/// </summary>
		public object GetValue(string runtimeData)
		{
			XElement element = RuntimeDataBuilder.Parse(runtimeData);
			string resolverId = RuntimeDataBuilder.GetResolverId(element);
			RuntimeDataValueInfo valueInfo = RuntimeDataBuilder.GetValueInfo(element);

			if (!valueInfo.CanRead)
				throw new InvalidOperationException(string.Format("The runtime data of resolver '{0}' cannot be read.", resolverId));

			// Nested values are resolved before this resolver's maps are filled, since resolving
			// them can go through the same resolver.
			Dictionary<string, IResolvedValue> properties = ResolveProperties(element, RuntimeDataBuilder.PropertiesElementName);
			Dictionary<string, IResolvedValue> locals = ResolveProperties(element, RuntimeDataBuilder.LocalsElementName);
			Dictionary<string, IResolvedValue> inputs = ResolveProperties(element, RuntimeDataBuilder.InputsElementName);
			Dictionary<string, string> returnTargets = GetReturnTargets(element);

			IRuntimeDataResolver resolver = GetResolver(resolverId);

			IResolvedSimpleProperties simpleResolver = resolver as IResolvedSimpleProperties;
			if (simpleResolver != null)
				Fill(simpleResolver.Properties, properties);

			IResolvedComplexProperties complexResolver = resolver as IResolvedComplexProperties;
			if (complexResolver != null)
			{
				Fill(complexResolver.Locals, locals);
				Fill(complexResolver.Inputs, inputs);

				Dictionary<string, IResolvedValue> returns = new Dictionary<string, IResolvedValue>();
				foreach (KeyValuePair<string, string> target in returnTargets)
				{
					RuntimeDataValueInfo targetInfo = RuntimeDataBuilder.GetValueInfo(RuntimeDataBuilder.Parse(target.Value));
					returns[target.Key] = new ResolvedValue(null, targetInfo.ValueType, targetInfo.IsList, targetInfo.ListType);
				}
				Fill(complexResolver.Returns, returns);
			}

			object value;
			try
			{
				value = resolver.GetValue(RuntimeDataBuilder.GetData(element), valueInfo);
			}
			catch (Exception e) when (!(e is GetValueException))
			{
				throw new GetValueException(string.Format("The resolver '{0}' could not resolve its value.", resolverId), e);
			}

			if (complexResolver != null)
			{
				foreach (KeyValuePair<string, string> target in returnTargets)
				{
					// A return the resolver left without a value is not written.
					IResolvedValue returned;
					if (complexResolver.Returns.TryGetValue(target.Key, out returned) && returned != null && returned.Value != null)
						SetValue(target.Value, returned.Value);
				}
			}

			return value;
		}

		/// <summary>
		/// Writes the value to where the runtime data points. Resolvers may hold the write back
		/// until <see cref="Commit"/>.
		/// </summary>
		public void SetValue(string runtimeData, object value)
		{
			XElement element = RuntimeDataBuilder.Parse(runtimeData);
			string resolverId = RuntimeDataBuilder.GetResolverId(element);
			RuntimeDataValueInfo valueInfo = RuntimeDataBuilder.GetValueInfo(element);

			if (!valueInfo.CanWrite)
				throw new InvalidOperationException(string.Format("The runtime data of resolver '{0}' cannot be written.", resolverId));

			GetResolver(resolverId).SetValue(RuntimeDataBuilder.GetData(element), valueInfo, value);
		}

		/// <summary>
		/// Returns the runtime data bound to this manager, to be read or written when the caller
		/// needs it rather than now.
		/// </summary>
		public RuntimeData GetValueDeferred(string runtimeData)
		{
			return new RuntimeData(this, runtimeData);
		}

		/// <summary>
		/// Applies the writes every resolver has held back.
		/// </summary>
		public void Commit()
		{
			foreach (IRuntimeDataResolver resolver in new List<IRuntimeDataResolver>(_resolvers.Values))
			{
				resolver.ResolverManager = this;
				resolver.Commit();
			}
		}

		private IRuntimeDataResolver GetResolver(string resolverId)
		{
			IRuntimeDataResolver resolver;
			if (!_resolvers.TryGetValue(resolverId, out resolver))
			{
				RequestResolverEventArgs e = new RequestResolverEventArgs(resolverId);
				EventHandler<RequestResolverEventArgs> handler = RequestResolver;
				if (handler != null)
					handler(this, e);

				resolver = e.Resolver;
				if (resolver == null)
					throw new InvalidOperationException(string.Format("No resolver was found for the id '{0}'.", resolverId));

				_resolvers[resolverId] = resolver;
			}

			resolver.ResolverManager = this;
			return resolver;
		}

		private Dictionary<string, IResolvedValue> ResolveProperties(XElement element, string groupName)
		{
			Dictionary<string, IResolvedValue> values = new Dictionary<string, IResolvedValue>();
			foreach (KeyValuePair<string, string> property in RuntimeDataBuilder.GetProperties(element, groupName))
			{
				if (string.IsNullOrEmpty(property.Value))
				{
					values[property.Key] = new ResolvedValue(null, null, false, ListType.None);
					continue;
				}

				RuntimeDataValueInfo valueInfo = RuntimeDataBuilder.GetValueInfo(RuntimeDataBuilder.Parse(property.Value));
				values[property.Key] = new ResolvedValue(GetValue(property.Value), valueInfo.ValueType, valueInfo.IsList, valueInfo.ListType);
			}
			return values;
		}

		/// <summary>
		/// Returns the set runtime data of each return; returns that cannot be written are left out.
		/// </summary>
		private static Dictionary<string, string> GetReturnTargets(XElement element)
		{
			Dictionary<string, string> targets = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> property in RuntimeDataBuilder.GetProperties(element, RuntimeDataBuilder.ReturnsElementName))
			{
				if (!string.IsNullOrEmpty(property.Value))
					targets[property.Key] = property.Value;
			}
			return targets;
		}

		private static void Fill(Dictionary<string, IResolvedValue> target, Dictionary<string, IResolvedValue> values)
		{
			target.Clear();
			foreach (KeyValuePair<string, IResolvedValue> pair in values)
				target[pair.Key] = pair.Value;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Empties the cache and disposes the resolvers; writes not committed are dropped.
		/// </summary>
		public void Dispose()
		{
			_cache.Clear();

			foreach (IRuntimeDataResolver resolver in _resolvers.Values)
			{
				IDisposable disposable = resolver as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
			_resolvers.Clear();
		}

		#endregion
	}
}
