/*
 * Holds the managed users of a workflow client user, one BrokerProcessInstanceUser per managed
 * user name, and supports cloning and JSON output.
 */
#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Execution
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	using SourceCode.Json;

	class BrokerProcessInstanceManagedUserCollection : Collection<BrokerProcessInstanceUser>
	{
		internal BrokerProcessInstanceManagedUserCollection()
		{
		}

		internal BrokerProcessInstanceManagedUserCollection(IList<BrokerProcessInstanceUser> list)
			: base(list)
		{
		}

		internal BrokerProcessInstanceManagedUserCollection Clone()
		{
			var list = new List<BrokerProcessInstanceUser>(Count);

			foreach( BrokerProcessInstanceUser item in this )
			{
				list.Add(item.Clone() as BrokerProcessInstanceUser);
			}

			var clone = new BrokerProcessInstanceManagedUserCollection(list);
			return clone;
		}

		/// <summary>
		/// Appends one item per managed user string; nothing is added when the user has none.
		/// </summary>
		internal void LoadFromWorkflowClient(SourceCode.Workflow.Client.User user)
		{
			if ( user.ManagedUsers.Count > 0 )
			{
				foreach ( string managedUser in user.ManagedUsers )
				{
					var item = new BrokerProcessInstanceUser();
					item.LoadFromWorkflowClient(managedUser);
					Add(item);
				}
			}
		}

		internal void WriteJson(JsonWriter writer)
		{
			if(writer == null)
				throw new ArgumentNullException("writer");

			// Each item becomes its own object of the form {"ManagedUsers": item}, with no
			// enclosing array, so the caller must supply the surrounding container. An empty
			// collection writes nothing.
			foreach(BrokerProcessInstanceUser item in this)
			{
				writer.WriteStartObject();

				writer.WriteName("ManagedUsers");
				item.WriteJson(writer);

				writer.WriteEndObject();
			}
		}
	}
}

#pragma warning restore 1591
