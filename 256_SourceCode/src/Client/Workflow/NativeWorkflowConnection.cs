/*
 * Wraps a workflow client Connection and turns its work list items into cached WorkflowTask
 * objects keyed by serial number. It also starts process instances and manages out-of-office
 * status and sharing. OpenWorklist widens the caller's criteria with DecorateFilterWith and
 * queries the connection. It then passes each item through CreateWorkflowTask, which reuses or
 * registers the task and raises LocalItemsChanged for new ones. StartProcessInstance copies folio,
 * data fields and XML fields onto a new client instance, starts it, and returns a ProcessInstance
 * filled from the started one. Dispose closes the connection once; after that, OpenWorklist
 * throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using SourceCode.Services.WebApi.Models;
using SourceCode.Workflow.Client;

namespace SourceCode.Client.Workflow
{
	/// <summary>
	/// This class should provide a non-dispatching concrete handle to the <see cref="SourceCode.Workflow.Client"/> library.
	/// </summary>
	/// <remarks>
	/// The <c>NativeWorkflowConnection</c> class is intended to be used as it is or as a <em>non-polymorphic</em> base class.
	/// </remarks>
	internal class NativeWorkflowConnection : INativeWorkflowConnection
	{
		/// <summary>
		/// Dispose closes and disposes this connection, so it cannot be used through this object
		/// afterwards.
		/// </summary>
		private readonly Connection _connection;

		public NativeWorkflowConnection(Connection connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// A live view over the registry's values, so it also shows tasks that OpenWorklist adds
		/// later rather than a snapshot.
		/// </summary>
		public IEnumerable<IWorkflowTask> LocalItems => _tasks.Values;

		/// <summary>
		/// Raised only when CreateWorkflowTask registers a serial number it has not seen before;
		/// refreshing an existing task raises nothing.
		/// </summary>
		public event NotifyCollectionChangedEventHandler LocalItemsChanged;

		/// <summary>
		/// A dictionary of work list entries by their serial number.
		/// </summary>
		private readonly Dictionary<string, WorkflowTask> _tasks = new Dictionary<string, WorkflowTask>(StringComparer.Ordinal);

		/// <summary>
		/// Iterator method: the body, including the disposed check and the server query, runs only
		/// once enumeration begins, and runs again on each new enumeration.
		/// </summary>
		public IEnumerable<IWorkflowTask> OpenWorklist(WorklistCriteria criteria)
		{
			if (_isDisposed == 1)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// Changes the caller's criteria in place, adding the owner and status filters before
			// the query is sent.
			DecorateFilterWith(criteria);

			// HACK: The filter decoration trick doesn't work when the single filter field is the serial number (for k2<->k2 connections).
			//       We can opitmize the query in this specific case as we know a serial number identifies a single worklist item.
			if (criteria.Filters.Length == 1 && criteria.Filters[0].Field == WCField.SerialNumber)
			{
				// Only the first item is read because a serial number identifies a single work
				// list item; when no item matches, the sequence is empty.
				WorklistItem firstSource = _connection.OpenWorklist(criteria).Cast<WorklistItem>().FirstOrDefault();
				if (firstSource != null)
				{
					yield return CreateWorkflowTask(firstSource);
				}

				yield break;
			}

			// Each item goes through CreateWorkflowTask, so repeated queries return the same
			// WorkflowTask instance for the same serial number.
			foreach (WorklistItem source in _connection.OpenWorklist(criteria))
			{
				yield return CreateWorkflowTask(source);
			}
		}

		/// <summary>
		/// Reads the caller's object only as input; the result is a new ProcessInstance read back
		/// from the started client instance.
		/// </summary>
		public IProcessInstance StartProcessInstance(IProcessInstance processInstance)
		{
			SourceCode.Workflow.Client.ProcessInstance client = _connection.CreateProcessInstance(processInstance.FullName);

			// A null, empty or whitespace folio is not assigned, so the client instance keeps the
			// folio it was created with.
			if (string.IsNullOrWhiteSpace(processInstance.Folio) == false)
			{
				client.Folio = processInstance.Folio;
			}

			if (processInstance.DataFields != null)
			{
				foreach (IDataField dataField in processInstance.DataFields.Values)
				{
					SourceCode.Workflow.Client.DataField clientField = client.DataFields[dataField.Name];

					// String values are converted to the client field's declared ValueType; any
					// other value is assigned as it is.
					if (dataField.Value is string value)
					{
						clientField.Value = K2Convert.FromString(value, clientField.ValueType);
					}
					else
					{
						clientField.Value = dataField.Value;
					}
				}
			}

			if (processInstance.XmlFields != null)
			{
				foreach (IXmlField xmlField in processInstance.XmlFields.Values)
				{
					// Each field supplies a fresh XmlReader through a call, and the using block
					// disposes it after reading.
					using (System.Xml.XmlReader reader = xmlField.Value())
					{
						// Skips any declaration, comments or whitespace so that ReadOuterXml
						// returns the root element's markup.
						reader.MoveToContent();
						client.XmlFields[xmlField.Name].Value = reader.ReadOuterXml();
					}
				}
			}

			// The start call comes before the output is built, so Refresh reads the client
			// instance's state after it has started.
			_connection.StartProcessInstance(client);
			ProcessInstance output = new ProcessInstance();
			output.Refresh(client);

			// The fallbacks below fill values that the started instance left empty, taking them
			// from the caller's input.
			if (string.IsNullOrEmpty(output.FullName))
			{
				output.FullName = processInstance.FullName;
			}

			if (string.IsNullOrEmpty(output.Name))
			{
				// Takes the segment after the last backslash: for Folder\Approval the index is 6
				// and the name is Approval; with no backslash the index is -1 and Substring(0)
				// returns the whole full name.
				var index = processInstance.FullName.LastIndexOf('\\');
				output.Name = processInstance.FullName.Substring(index + 1);
			}

			// The caller's description is copied only when the caller actually provided one.
			if (string.IsNullOrEmpty(output.Description) && string.IsNullOrEmpty(processInstance.Description) == false)
			{
				output.Description = processInstance.Description;
			}

			return output;
		}

		/// <summary>
		/// Appends two WorklistItemOwner filters and four WorklistItemStatus filters. Within each
		/// group, the later filters are joined with Or, so an item passes a group when it matches
		/// any entry in it.
		/// </summary>
		private static void DecorateFilterWith(WorklistCriteria criteria)
		{
			// HACK: Always filter in the things we want, and do not filter out the things we don't want.
			//       In this way, we're sure we're getting everything that we need; it is possible, however, that we get too much.
			criteria.AddFilterField(WCLogical.And, // Or I am the owner
			                        WCField.WorklistItemOwner,
			                        "Me",
			                        WCCompare.Equal,
			                        WCWorklistItemOwner.ME);

			criteria.AddFilterField(WCLogical.Or,
			                        WCField.WorklistItemOwner,
			                        "Other",
			                        WCCompare.Equal,
			                        WCWorklistItemOwner.ME);

			criteria.AddFilterField(WCLogical.And, // Add any status that falls in the range 0 through 3
			                        WCField.WorklistItemStatus,
			                        WCCompare.Equal,
			                        WorklistStatus.Open);

			criteria.AddFilterField(WCLogical.Or,
			                        WCField.WorklistItemStatus,
			                        WCCompare.Equal,
			                        WorklistStatus.Available);

			criteria.AddFilterField(WCLogical.Or,
			                        WCField.WorklistItemStatus,
			                        WCCompare.Equal,
			                        WorklistStatus.Sleep);

			criteria.AddFilterField(WCLogical.Or,
			                        WCField.WorklistItemStatus,
			                        WCCompare.Equal,
			                        WorklistStatus.Allocated);
		}

		/// <summary>
		/// Looks up the serial number in the registry. A known task is refreshed in place and
		/// returned, so references callers already hold see the new values. An unknown serial
		/// number gets a new task that is refreshed, added and announced.
		/// </summary>
		private WorkflowTask CreateWorkflowTask(WorklistItem wli)
		{
			WorkflowTask output;
			if (_tasks.TryGetValue(wli.SerialNumber, out output))
			{
				// Reset any mutated values
				output.Refresh(wli);
			}
			else
			{
				// Add the work list item to our registry
				output = new WorkflowTask();
				output.Refresh(wli);
				// The task is added before the event fires, so handlers already find it in
				// LocalItems.
				_tasks.Add(wli.SerialNumber, output);
				// The event arguments carry the single new task and no index.
				LocalItemsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, output));
			}

			return output;
		}

		//-- INativeWorkflowConnection --//

		public bool IsOutOfOffice(string managedUserFqn = null)
		{
			// A null name checks the connected user; otherwise the named managed user is checked.
			// Only the OOF status returns true.
			if (managedUserFqn == null)
			{
				return _connection.GetUserStatus() == UserStatuses.OOF;
			}

			return _connection.GetUserStatus(managedUserFqn) == UserStatuses.OOF;
		}

		public void SetBackInOffice(string managedUserFqn = null)
		{
			// A null name targets the connected user, as in IsOutOfOffice; the status is set to
			// Available.
			if (managedUserFqn == null)
			{
				_connection.SetUserStatus(UserStatuses.Available);
			}
			else
			{
				_connection.SetUserStatus(managedUserFqn, UserStatuses.Available);
			}
		}

		public void SetOutOfOffice(string managedUserFqn = null)
		{
			if (managedUserFqn == null)
			{
				_connection.SetUserStatus(UserStatuses.OOF);
			}
			else
			{
				_connection.SetUserStatus(managedUserFqn, UserStatuses.OOF);
			}
		}

		public void AddOOFShare(string shareWithFqn, DestinationType type = DestinationType.User, string managedUserFqn = null)
		{
			// Builds one share of type OOF that holds a single work type with empty criteria and
			// one destination of the given type.
			Destinations shareTo = new Destinations();
			shareTo.Add(new Destination(shareWithFqn, type));
			WorkType workType = new WorkType("MyWork", new WorklistCriteria(), shareTo);
			WorklistShare share = new WorklistShare();
			share.ShareType = ShareType.OOF;
			share.WorkTypes.Add(workType);

			// A null name shares the connected user's own work list; otherwise the share is
			// written for the managed user.
			if (managedUserFqn == null)
			{
				_connection.ShareWorkList(share);
			}
			else
			{
				_connection.ShareWorkList(managedUserFqn, share);
			}
		}

		public IEnumerable<Destination> GetOutOfOfficeDestinations(string managedUserFqn = null)
		{
			var output = new List<Destination>();

			// Reads only OOF shares, for the connected user when managedUserFqn is null.
			WorklistShares shares = managedUserFqn == null
										? _connection.GetCurrentSharingSettings(ShareType.OOF)
										: _connection.GetCurrentSharingSettings(managedUserFqn, ShareType.OOF);

			// Flattens shares, then work types, then destinations into one list in that order. A
			// destination named in several shares appears once per listing, and no shares give an
			// empty list.
			for (int i = 0; i < shares.Count; i++)
			{
				WorklistShare share = shares[i];
				for (int u = 0; u < share.WorkTypes.Count; u++)
				{
					WorkType type = share.WorkTypes[u];
					for (int t = 0; t < type.Destinations.Count; t++)
					{
						Destination user = type.Destinations[t];
						output.Add(user);
					}
				}
			}

			return output;
		}

		public void RemoveOOFShareNotIn(string[] fqn, string managedUserFqn = null)
		{
			// Names are compared case-insensitively by lower-casing both sides. A null list keeps
			// nothing, so every share with at least one destination is removed.
			string[] toKeep = fqn == null ? new string[0] : (from x in fqn select x.ToLowerInvariant()).ToArray();
			var toRemove = new List<WorklistShare>();
			
			WorklistShares shares = managedUserFqn == null
										? _connection.GetCurrentSharingSettings(ShareType.OOF)
										: _connection.GetCurrentSharingSettings(managedUserFqn, ShareType.OOF);

			for (int i = 0; i < shares.Count; i++)
			{
				WorklistShare share = shares[i];
				for (int u = 0; u < share.WorkTypes.Count; u++)
				{
					WorkType type = share.WorkTypes[u];
					for (int t = 0; t < type.Destinations.Count; t++)
					{
						Destination dest = type.Destinations[t];
						string lowercaseDestName = dest.Name.ToLowerInvariant();
						// A share is removed as a whole when any one of its destinations is not
						// kept. For example, with destinations A and B and fqn ["a"], B fails the
						// check and the share is unshared, taking A with it. A share with no
						// destinations is never removed.
						if (toKeep.Any(x => x == lowercaseDestName) == false)
						{
							toRemove.Add(share);
						}
					}
				}
			}

			foreach (var removable in toRemove)
			{
				_connection.UnShare(removable);
			}
		}

		//-- IDisposable --//

		private volatile int _isDisposed;

		public void Dispose()
		{
			// Exchange returns the previous value, so only the first call sees 0 and closes the
			// connection; later or concurrent calls do nothing. OpenWorklist reads the same flag.
			if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
			{
				_connection.Close();
				_connection.Dispose();
			}
		}
	}
}
