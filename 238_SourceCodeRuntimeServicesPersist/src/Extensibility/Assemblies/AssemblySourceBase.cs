using System.Collections.Generic;
using System.IO;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.Assemblies
{
	/// <summary>
	/// A source of the assemblies that processes reference, served as files: it finds them, opens
	/// their content and deploys them.
	/// </summary>
	public abstract class AssemblySourceBase
	{
		public abstract IEnumerable<TypeRef> FindItems(QueryItemOptions options);

		public abstract Stream GetItemDefinition(TypeRef typeRef);

		public abstract void Deploy(IDeploymentContext context);

		public abstract bool AssemblyIsDeployable(TypeRef typeRef);

		/// <summary>
		/// The type the source's assemblies derive from: an assembly file.
		/// </summary>
		protected virtual TypeRef CreateBaseType()
		{
			return new TypeRef("Assembly", "urn:SourceCode/Files", new TypeRef("File", "urn:SourceCode/Files"));
		}
	}
}
