using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Data;
using SourceCode.Forms.Authoring.Persistence;
using SourceCode.Forms.Authoring.Script.Convert;
using SourceCode.Forms.Authoring.Translation.Resources;
using SourceCode.Forms.Management;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Serialization;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Design.Upgrading
{
	/// <summary>
	/// A container for various upgrade utilities.
	/// </summary>
	internal partial class UpgradeUtility : IDisposable
	{
		private static Dictionary<string, string> _controlTypeDataTypeInitialValue = null;
		private IInfoProvider _infoProvider;
		private IDictionary<Guid, Tuple<IBaseNamedObject, bool>> _upgraded;
		private readonly int? _maxUpgradeVersion;

		static UpgradeUtility()
		{
			// The static constructor runs once, before the first use of the type, so configuration
			// is in place before any member runs.
			DefinitionUtility.EnsureConfiguration();
		}

		/// <summary>
		/// Returns a list of objects that have been upgraded successfully, as a Tuple of the object itself, and a value to
		/// determine if the object has been modified or not. If the value is false, the object has been upgraded, but nothing
		/// was modified, which means there is no need to persist the changes.
		/// </summary>
		internal IDictionary<Guid, Tuple<IBaseNamedObject, bool>> Upgraded
		{
			get
			{
				// Created on first read so callers never get null.
				if (_upgraded == null)
					_upgraded = new Dictionary<Guid, Tuple<IBaseNamedObject, bool>>();
				return _upgraded;
			}
		}

		/// <summary>
		/// The connection to the host server.
		/// </summary>
		private BaseAPIConnection _connection = null;
		
		/// <summary>
		/// Anchored at both ends, so the whole name must match. For example,
		/// "DisplayA_Lists_BItemForm" captures "A" and "B", and the lazy groups stop at the first
		/// "_Lists_".
		/// </summary>
		private static readonly Regex _sharepointDisplayFormRegEx = new Regex("^Display(.*?)_Lists_(.*?)ItemForm$");
	}
}
