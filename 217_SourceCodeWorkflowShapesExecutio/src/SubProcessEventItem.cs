/*
 * Sets up an IPC event that starts another process. Run records the target process name and the
 * synchronous flag, then derives the server, port and connection string, applies each resolved
 * mapping, and binds item references last. BindFields must run before BindItemReferences, because
 * ItemReferenceMapping entries fill the shared case-insensitive dictionary that the last step
 * reads. The context and resolver fields are set on each Run call.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.KO;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
	/// <summary>
	/// Client event extender which enables a sub process to be initiated upon the event occurring
	/// </summary>
	public class SubProcessEventItem : IExtenderExecution<IPCEventContext>
	{
		public void Run(IPCEventContext context, IResolverContext resolver)
		{
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

			this._context = context;
			this._resolver = resolver;

			_context.Process = resolver.ResolveValue<string>("Process");
			_context.Synchronous = resolver.ResolveValue<bool>("Synchronous");

			SetConnection();
			BindFields();
			BindItemReferences();
		}

		private IPCEventContext _context;
		private IResolverContext _resolver;
		private Dictionary<string, string> _itemReferenceMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private void SetConnection()
		{
			SCConnectionStringBuilder connection = new SCConnectionStringBuilder(_resolver.ResolveValue<string>("ConnectionString"));

			// When the Originator flag is set, AuthData is replaced with "Originator" before the
			// connection string is read back.
			if (HasOriginator())
			{
				connection.AuthData = "Originator";
			}

			_context.Server = connection.Host;
			_context.Port = Convert.ToInt32(connection.Port);
			_context.ConnectionString = connection.ConnectionString;
		}

		private void BindItemReferences()
		{
			// Skipped when no ItemReferenceMapping entries were resolved.
			if (_itemReferenceMappings != null && _itemReferenceMappings.Count > 0) {
				string thisItemReferences = _context.ProcessInstance.XmlFields["ItemReferences"].Value;
				string mappedItemReferences = _context.GetProcess(_context.Process, 0).XmlFieldDefinitions["ItemReferences"].Value;

				// Merges this instance's item reference XML into the target process's
				// ItemReferences definition using the name mappings, and binds the result as the
				// ItemReferences value.
				string boundItemReferences = Utilities.MapItemReferences(thisItemReferences, mappedItemReferences, _itemReferenceMappings);

				_context.BindValue(IPCBindType.Folio, "ItemReferences", boundItemReferences, DataType.Text);
			}
		}

		#region Originator
		private bool HasOriginator()
		{
			string originatorValue = _resolver.ResolveValue<string>("Originator");
			// An empty or missing value means false; any other text must be "true" or "false"
			// (case-insensitive), or Boolean.Parse throws.
			return !String.IsNullOrEmpty(originatorValue) && Boolean.Parse(originatorValue);
		}
		#endregion

		#region Bind Fields
		private void BindFields()
		{
			string[][] mappings = _resolver.ResolveValue<string[][]>("Mappings");

			foreach (string[] mapping in mappings)
			{
				BindMapping(mapping);
			}
		}

		private void BindMapping(string[] mappingParams)
		{
			// Element 0 names the mapping kind and the rest are its arguments, for example
			// ["ValueMapping", bindType, name, value, dataType] with numeric enum codes. Unknown
			// kinds are ignored.
			switch (mappingParams[0])
			{
				case "FolioMapping":
					BindFolioMapping(mappingParams[1]);
					break;

				case "FolioFieldMapping":
					BindFolioFieldMapping(mappingParams);
					break;

				case "ValueMapping":
					BindValueMapping(mappingParams);
					break;

				case "FieldMapping":
					BindFieldMapping(mappingParams);
					break;

				case "ItemReferenceMapping":
					AddItemReferenceMapping(mappingParams);
					break;
			}
		}

		private void BindFolioMapping(string mappingParams)
		{
			_context.BindFolio(mappingParams);
		}

		private void BindFolioFieldMapping(string[] mappingParams)
		{
			_context.BindFolio((IPCBindType)Int32.Parse(mappingParams[1]), mappingParams[2]);
		}

		private void BindValueMapping(string[] mappingParams)
		{
			_context.BindValue((IPCBindType)Int32.Parse(mappingParams[1]), mappingParams[2], mappingParams[3], (DataType)Int32.Parse(mappingParams[4]));
		}

		private void BindFieldMapping(string[] mappingParams)
		{
			_context.BindField((IPCBindType)Int32.Parse(mappingParams[1]), mappingParams[2], mappingParams[3], (IPCBindDirection)Int32.Parse(mappingParams[4]));
		}

		private void AddItemReferenceMapping(string[] mappingParams)
		{
			// Keys compare case-insensitively, so a source name repeated in any casing makes Add
			// throw.
			_itemReferenceMappings.Add(mappingParams[1], mappingParams[2]);
		}

		#endregion
	}
}
