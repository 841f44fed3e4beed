using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SourceCode.Data;
using System.Linq;
using System.Text;
using SourceCode.Data.Sql;

namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>Contains a collection of methods for working with the database.</summary>
	/// <remarks><note>This type is an internal part of the Runtime.Services.Proc.Autoregistration feature.</note></remarks>
	public class AssemblyDataAccessLayer : IAssemblyDataService
	{
		private const string _assemblyServerDB = "WorkflowServerDB";
		private IDataAccessProvider _provider;

		/// <summary>Creates a new <see cref="T:SourceCode.Runtime.Services.Workflow.AssemblyDataAccessLayer"/> instance.</summary>
		public AssemblyDataAccessLayer()
		{
			this._provider = SqlDataAccessProvider.Default;
		}

		/// <summary>Creates a new <see cref="T:SourceCode.Runtime.Services.Workflow.AssemblyDataAccessLayer"/> instance.</summary>
		/// <param name="provider">The data access provider.</param>
		public AssemblyDataAccessLayer(IDataAccessProvider provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}
			this._provider = provider;
		}

		private Dac CreateDac()
		{
			Dac dac = new Dac(this._provider, _assemblyServerDB);
			return dac;
		}

		/// <summary>Searches for assemblies associated with a process which matches the specified parameters.</summary>
		/// <param name="procName">The process name to include in the search.</param>
		/// <param name="assemblyName">The assembly name to include in the search.</param>
		/// <param name="version">The version to include in the search.</param>
		/// <returns>A list of assemblies which match the specified parameters.</returns>
		public IEnumerable<IAssembly> SearchAssemblies(string procName, string assemblyName, string version)
		{
			// The reader stays open only while the caller enumerates; nothing runs until
			// enumeration starts, and the connection is released when enumeration ends or the
			// enumerator is disposed.
			using (Dac dac = this.CreateDac())
			{
				using (IDataReader rdr = dac.ExecuteReader("[Server].[mSearchAssemblies]",
					"ProcNameLike", procName,
					"AssemblyNameLike", assemblyName,
					"VersionLike", version))
				{
					while (rdr.Read())
					{
						var asm = new Assembly();
						// Columns are read by position: 0 id, 1 name, 2 process name, 3 process
						// version. A NULL in any of them makes the typed getter throw.
						asm.Id = rdr.GetInt32(0);
						asm.Name = rdr.GetString(1);
						asm.ProcessName = rdr.GetString(2);
						asm.ProcessVersion = rdr.GetInt32(3);
						yield return asm;
					}
				}
			}
		}

		/// <summary>Gets the specified assembly.</summary>
		/// <param name="assemblyId">The Id of the assembly from the asm.mAssembly table.</param>
		/// <returns>The assembly contents.</returns>
		public Stream GetAssembly(int assemblyId)
		{
			// The connection is disposed as soon as the method returns, so the returned stream
			// must not depend on the open connection.
			using (Dac dac = this.CreateDac())
				return dac.ExecuteStream("[Server].[mGetAssembly]", "ID", assemblyId);
		}
	} // AssemblyDataAccessLayer
}
