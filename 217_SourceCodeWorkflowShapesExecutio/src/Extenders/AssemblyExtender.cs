using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Runtime.Extenders
{
	/// <summary>
	/// The extender of shapes built from an uploaded assembly. The workflow server loads it by
	/// type name from its setup and hands it, per shape, the shape's runtime data:
	/// &lt;Data assembly="..." type="..."&gt;&lt;Key&gt;runtime data&lt;/Key&gt;...&lt;/Data&gt;.
	/// The named type is created and run as the <see cref="IExtenderExecution{T}"/> of the
	/// server's context, with the keys resolved against that context. It lives in the app domain
	/// the server makes for the process and is called from the server's own.
	/// </summary>
	public class AssemblyExtender : MarshalByRefObject, IK2Extender
	{
		private EventHandler<RequestResolverEventArgs> _lookup;

		/// <summary>
		/// The extender's data from the setup names the assemblies of the resolvers, separated by
		/// ';'; their resolvers are found by their ids.
		/// </summary>
		public void Init(string Data)
		{
			Dictionary<string, Type> resolverTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
			foreach (string assemblyName in (Data ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				foreach (Type type in Assembly.Load(assemblyName.Trim()).GetExportedTypes())
				{
					if (!type.IsAbstract && typeof(IRuntimeDataResolver).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
						resolverTypes[((IRuntimeDataResolver)Activator.CreateInstance(type)).Id] = type;
				}
			}

			_lookup = ResolverRegistry.DefaultLookup(delegate(object sender, RequestResolverEventArgs e)
			{
				Type resolverType;
				if (resolverTypes.TryGetValue(e.ResolverId, out resolverType))
					e.Resolver = (IRuntimeDataResolver)Activator.CreateInstance(resolverType);
			});
		}

		/// <summary>
		/// The server keeps the extender for reuse, so it does not expire.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Runs the shape the data names; the values it wrote through its resolvers are committed
		/// when it returns.
		/// </summary>
		public void Execute(object Context, string Data)
		{
			XElement data = XElement.Parse(Data);
			Type type = Assembly.Load((string)data.Attribute("assembly")).GetType((string)data.Attribute("type"), true);
			Type execution = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IExtenderExecution<>) && i.GetGenericArguments()[0].IsInstanceOfType(Context));
			if (execution == null)
				throw new InvalidOperationException(string.Format("{0} does not run in the context {1}.", type.FullName, Context == null ? "null" : Context.GetType().FullName));

			using (ResolverContext resolver = new ResolverContext(Context, data, _lookup))
			{
				try
				{
					execution.GetMethod("Run").Invoke(Activator.CreateInstance(type), new object[] { Context, resolver });
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				resolver.Commit();
			}
		}
	}
}
