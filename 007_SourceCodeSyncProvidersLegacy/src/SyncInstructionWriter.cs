/*
 * Converts identities into controller instructions and writes them through the sync context's
 * controller, using the cancellation token given at construction. Each user or group becomes an
 * IdentityInstruction followed by a PropertyInstruction keyed by the same SyncKey. Each group's
 * member list becomes a single LinkInstruction. The public write methods are async void, so
 * callers cannot await them or observe when writes finish. The counters rise only after the
 * controller writes return.
 */
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.Legacy.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.Legacy {
	/// <summary>
	/// Turns identities into controller instructions; write failures are logged and counted as not
	/// written, and only cancellation escapes the Task-returning write.
	/// </summary>
	internal sealed class SyncInstructionWriter : ISyncInstructionWriter {
		#region Members
		private const string NAMESPACE = "SourceCode.Sync.Providers.Legacy.SyncInstructionWriter";
		private readonly ISyncContext _syncContext;
		private CancellationToken _cancellationToken;
		private readonly ISyncProviderLogger _logger;
		private int _identityCount = 0;
		private int _linkCount = 0;
		private int _propertyCount = 0;
		/// <summary>
		/// Set only by the constructor; it decides whether the identity's display name is taken
		/// from its FQName-parsed ID.
		/// </summary>
		private bool _useLegacyPropertyBehavior = false;
		private const string LegacyPropertyBehaviorConfigValue = "UseLegacyPropertyBehavior";

		#endregion

		#region Interface Properties
		public int IdentityCount => _identityCount;

		public int LinkCount => _linkCount;

		public int PropertyCount => _propertyCount;

		#endregion

		#region Constructors
		public SyncInstructionWriter(ISyncContext syncContext, CancellationToken cancellationToken, ISyncProviderLogger logger) {
			if (syncContext == null)
				throw new ArgumentNullException(nameof(syncContext));
			if (logger == null)
				throw new ArgumentNullException(nameof(logger));

			this._syncContext = syncContext;
			this._cancellationToken = cancellationToken;
			this._logger = logger;

			// Counts configuration entries whose key equals the setting name ignoring case and
			// whose value is the string "True" ignoring case. A non-string value, such as a boxed
			// bool, becomes null through `as` and is not counted.
			int recordCount = _syncContext.Configuration.Where(x => x.Key.Equals(LegacyPropertyBehaviorConfigValue, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Value as string, "True", StringComparison.OrdinalIgnoreCase)).Count();
			// Only exactly one matching entry enables legacy behavior. Zero matches leave it off,
			// and so do two, for example keys differing only in case.
			_useLegacyPropertyBehavior = (recordCount == 1) ? true : false;
		}

		#endregion

		#region Interface Methods
		/// <summary>
		/// Only cancellation of this writer's own token is swallowed here. Other failures are
		/// already logged inside WriteIdentityInstruction.
		/// </summary>
		public async void WriteUserSyncInstruction(ISyncIdentity user) {
			try {
				await this.WriteIdentityInstruction(user, IdentityType.User);
			} catch (OperationCanceledException) when (this._cancellationToken.IsCancellationRequested) {
			}
		}

		public async void WriteGroupSyncInstruction(ISyncIdentity group) {
			try {
				await this.WriteIdentityInstruction(group, IdentityType.Group);
			} catch (OperationCanceledException) when (this._cancellationToken.IsCancellationRequested) {
			}
		}

		internal async Task WriteIdentityInstruction(ISyncIdentity identity, IdentityType identityType) {
			try {
				// Thrown inside the try, so a null identity is logged with an empty ID rather than
				// escaping.
				if (identity == null)
					throw new ArgumentNullException(nameof(identity));

				var syncKey = SyncKey.Create(identity.ID);
				string name = identity.Name;
				// Defaults to Name. In legacy mode it is replaced by the Name part of an FQName
				// parsed from the ID.
				string displayName = identity.Name;
				if (this._useLegacyPropertyBehavior) {
					var tmpFQName = new SourceCode.Hosting.Server.Interfaces.FQName(identity.ID);
					displayName = tmpFQName.Name;
				}

				var syncIdentityInstruction = new IdentityInstruction(
					syncKey,
					displayName,
					name,
					identity.DisplayName,
					identity.Description,
					identity.Email,
					identity.ManagerKey,
					identityType,
					IdentityStatus.Enabled);

				var properties = new List<IdentityProperty>();
				// A null Properties still produces a PropertyInstruction, just with an empty list.
				if (identity.Properties != null) {
					foreach (var property in identity.Properties) {
						properties.Add(new IdentityProperty(property.CoreProperty, property.Name, property.Value));
					}
				}

				var propertyInstruction = new PropertyInstruction(
					syncKey,
					SyncOperation.Create,
					properties);

				// The identity is written before its properties. If the second write fails, the
				// first has already gone out, but neither counter is incremented.
				await this._syncContext.Controller.WriteAsync(syncIdentityInstruction, this._cancellationToken);
				await this._syncContext.Controller.WriteAsync(propertyInstruction, this._cancellationToken);

				// PropertyCount grows by the number of properties sent. For example, an identity
				// with 3 properties adds 1 and 3.
				this._identityCount++;
				this._propertyCount += properties.Count;
			} catch (OperationCanceledException) when (this._cancellationToken.IsCancellationRequested) {
				throw;
			} catch (Exception ex) {
				this.LogErrorMessage("WriteIdentityInstruction", string.Format(Resource.logFailSyncInstruction, identityType, identity?.ID ?? string.Empty, ex.ToString()));
			}
		}

		public async void WriteGroupMemberSyncInstruction(ISyncIdentity group, IEnumerable<string> members) {
			try {
				if (group == null)
					throw new ArgumentNullException(nameof(group));

				var syncKey = SyncKey.Create(group.ID);

				ISyncInstruction linkInstruction = null;
				// Members may be enumerated twice: once by Count() and again by the foreach. A
				// null or empty list still writes a link with no member keys.
				if (members == null || members.Count() == 0) {
					linkInstruction = new LinkInstruction(
						syncKey,
						Sync.Enums.LinkType.Member,
						SyncOperation.Create,
						Array.Empty<SyncKey>());
				} else {
					var tmpMembers = new List<SyncKey>();
					foreach (var member in members) {
						// Each member string becomes a key as given; duplicates are kept.
						var userKey = SyncKey.Create(member);
						tmpMembers.Add(userKey);
					}

					linkInstruction = new LinkInstruction(
						syncKey,
						Sync.Enums.LinkType.Member,
						SyncOperation.Create,
						tmpMembers);
				}

				await this._syncContext.Controller.WriteAsync(linkInstruction, this._cancellationToken);
				// Counts one link per group, regardless of how many members it has.
				this._linkCount++;
			} catch (OperationCanceledException) when (this._cancellationToken.IsCancellationRequested) {
				return;
			} catch (Exception ex) {
				this.LogErrorMessage("WriteGroupMemberSyncInstruction", string.Format(Resource.logFailSyncInstruction, "Group", group?.ID ?? string.Empty, ex.ToString()));
			}
		}
		#endregion
		#region private methods
		private void LogErrorMessage(string methodName, string message) {
			// Prefixes the method with the class path, for example
			// "SourceCode.Sync.Providers.Legacy.SyncInstructionWriter.WriteIdentityInstruction".
			this._logger.LogErrorMessage(string.Format("{0}.{1}", NAMESPACE, methodName), message);
		}
		#endregion
	}
}
