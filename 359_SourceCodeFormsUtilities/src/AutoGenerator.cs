/*
 * Generates views and forms from SmartObjects and view definitions, updates them, and deploys them
 * as XML. One connection feeds a SmartObject client and a FormsManager, each created on first use.
 * Before running, every generator and updater receives this instance. Fetched or supplied
 * SmartObjects go into two paired dictionaries: one keyed by Guid, one mapping name to Guid.
 * AddToCache fills them, and GetSmartObject reads them before asking the server. Dispose drops the
 * client and caches and disposes the FormsManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.Properties;
using SourceCode.Forms.Utilities.Translation;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Generates Views, Forms, and all their associated rules
	/// </summary>
	public sealed class AutoGenerator : IDisposable
	{
		/// <summary>
		/// Set only by the public constructor and handed to both lazily created clients.
		/// </summary>
		private readonly SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection _connection;
		private SmartObjectClientServer _smartObjectClient;
		private Dictionary<Guid, SmartObject> _smartObjectsById;
		private Dictionary<string, Guid> _smartObjectsByName;
		private FormsManager _formsManager;
		private HashSet<string> _enabledFeatures;

		/// <summary>
		/// A null feature set becomes an empty one, so the GetFormsHelper call later never receives
		/// null.
		/// </summary>
		private AutoGenerator(HashSet<string> enabledFeatures)
		{
			if (enabledFeatures != null)
			{
				_enabledFeatures = enabledFeatures;
			}
			else
			{
				_enabledFeatures = new HashSet<string>();
			}
		}

		public AutoGenerator(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection, HashSet<string> enabledFeatures = null) : this(enabledFeatures)
		{
			_connection = connection;
		}

		/// <summary>
		/// Dispose sets the backing field to null, so an access after Dispose builds a fresh client
		/// on the same connection.
		/// </summary>
		internal SmartObjectClientServer SmartObjectClient
		{
			get
			{
				if (_smartObjectClient == null)
				{
					_smartObjectClient = new SmartObjectClientServer {Connection = _connection};
				}

				return _smartObjectClient;
			}
		}

		/// <summary>
		/// Recreated empty on access after Dispose nulls the field.
		/// </summary>
		private Dictionary<Guid, SmartObject> SmartObjectsByID => _smartObjectsById ?? (_smartObjectsById = new Dictionary<Guid, SmartObject>());

		private Dictionary<string, Guid> SmartObjectsByName => _smartObjectsByName ?? (_smartObjectsByName = new Dictionary<string, Guid>());

		internal FormsManager FormsManager
		{
			get
			{
				if (_formsManager == null)
				{
					_formsManager = new FormsManager {Connection = _connection};
				}

				return _formsManager;
			}
		}

		public void Deploy(Form form, string categoryPath, bool checkIn)
		{
			// This runs before ToXml, so any keys it sets on the form are in the deployed XML.
			form.GenerateTranslationKeys();
			// A null category path is sent as an empty string.
			FormsManager.DeployForms(form.ToXml(), categoryPath ?? string.Empty, checkIn);
		}

		public void Deploy(View view, string categoryPath, bool checkIn)
		{
			view.GenerateTranslationKeys();
			FormsManager.DeployViews(view.ToXml(), categoryPath ?? string.Empty, checkIn);
		}

		public void Deploy(Definitions definitions, string categoryPath, bool checkIn)
		{
			// Unlike the Form and View overloads, no translation keys are generated here.
			FormsManager.Deploy(definitions.ToXml(), categoryPath ?? string.Empty, checkIn);
		}

		public Form Generate(FormGenerator generator, string[] viewNames, string formName)
		{
			var views = new List<View>();

			// Views load in the given order; the first missing name throws, so no form is
			// generated.
			foreach (var name in viewNames)
			{
				var viewDef = FormsManager.GetViewDefinition(name);
				if (viewDef == null)
				{
					throw new Exception(string.Format(Properties.Resources.ViewNotFound, name));
				}

				var view = new View(viewDef);
				views.Add(view);
			}

			return Generate(generator, views, formName);
		}

		public Form Generate(FormGenerator generator, Guid[] viewGuids, string formName)
		{
			var views = new List<View>();

			foreach (var guid in viewGuids)
			{
				var viewDef = FormsManager.GetViewDefinition(guid);
				if (viewDef == null)
				{
					throw new Exception(string.Format(Properties.Resources.ViewNotFound, guid));
				}

				var view = new View(viewDef);
				views.Add(view);
			}

			return Generate(generator, views, formName);
		}

		public Form Generate(FormGenerator generator, List<View> views, string formName)
		{
			generator.Autogenerator = this;
			return generator.Generate(views, formName);
		}

		public Form Generate(FormGenerator generator, List<View> views, List<SmartObject> smartObjects, string formName)
		{
			if (smartObjects != null)
			{
				// Pre-seeding means GetSmartObject returns these objects from the cache instead of
				// fetching them.
				AddToCache(smartObjects);
			}

			generator.Autogenerator = this;
			return generator.Generate(views, formName);
		}

		public View Generate(ViewGenerator viewGenerator, string smartObjectName, string viewName)
		{
			return this.Generate(viewGenerator, GetSmartObject(smartObjectName), viewName);
		}

		public View Generate(ViewGenerator viewGenerator, Guid objectId, string viewName)
		{
			return this.Generate(viewGenerator, GetSmartObject(objectId), viewName);
		}

		public View Generate(ViewGenerator viewGenerator, SmartObject smartObject, string viewName)
		{
			viewGenerator.Autogenerator = this;
			// Overwrites any cached entry with the same Guid or name before generation starts.
			AddToCache(smartObject);
			return viewGenerator.Generate(smartObject, viewName);
		}

		public void Update(FormUpdater formUpdater, IEnumerable<ViewUpdater> viewUpdaters)
		{
			// With a null or empty updater list nothing runs, not even the form updater.
			if (viewUpdaters == null)
			{
				return;
			}

			// Materialized once, so the sequence is not enumerated twice (for Count and again in
			// the loop).
			var vUpdaters = viewUpdaters.ToList();
			if (vUpdaters.Count > 0)
			{
				var views = new List<View>();

				foreach (var viewUpdater in vUpdaters)
				{
					viewUpdater.Autogenerator = this;
					// The form updater then gets the updated views in the same order as the
					// updaters.
					viewUpdater.Update();
					views.Add(viewUpdater.View);
				}

				if (formUpdater != null)
				{
					formUpdater.Autogenerator = this;
					formUpdater.Update(views);
				}
			}
		}

		public void Update(FormUpdater formUpdater, IEnumerable<ViewUpdater> viewUpdaters, IEnumerable<SmartObject> smartObjects)
		{
			if (smartObjects != null)
			{
				AddToCache(smartObjects);
			}

			this.Update(formUpdater, viewUpdaters);
		}

		internal SmartObject GetSmartObject(Guid objectId)
		{
			if (SmartObjectsByID.ContainsKey(objectId))
			{
				return SmartObjectsByID[objectId];
			}

			SmartObject smartObject = null;
			try
			{
				smartObject = SmartObjectClient.GetSmartObject(objectId);
				AddToCache(smartObject);
			}
			catch (SmartObjectNotFoundException)
			{
				// The Guid is resolved to a name so the new exception's message can name the
				// SmartObject.
				var soName = ConnectionClass.GetFormsHelper(_enabledFeatures).ResolveGuidToName(objectId, ItemType.Object);
				throw new SmartObjectNotFoundException(string.Format(Properties.Resources.SmartObjectNotFound, soName));
			}

			return smartObject;
		}

		internal SmartObject GetSmartObject(string objectName)
		{
			if (SmartObjectsByName.ContainsKey(objectName))
			{
				// Both dictionaries gain entries together in AddToCache and are cleared together,
				// so the Guid looked up here is present.
				return SmartObjectsByID[SmartObjectsByName[objectName]];
			}

			// Unlike the Guid overload, a not-found error from the client propagates unchanged.
			var smartObject = SmartObjectClient.GetSmartObject(objectName);
			AddToCache(smartObject);
			return smartObject;
		}

		public void ClearCache()
		{
			SmartObjectsByID.Clear();
			SmartObjectsByName.Clear();
		}

		public void AddToCache(SmartObject smartObject)
		{
			// If object G is first cached as "A" and later as "B", both names map to G.
			SmartObjectsByID[smartObject.Guid] = smartObject;
			SmartObjectsByName[smartObject.Name] = smartObject.Guid;
		}

		public void AddToCache(IEnumerable<SmartObject> smartObjects)
		{
			foreach (var smartObject in smartObjects)
			{
				AddToCache(smartObject);
			}
		}

		public void Dispose()
		{
			// The client is only dereferenced; the FormsManager below is also disposed.
			_smartObjectClient = null;
			_smartObjectsById = null;
			_smartObjectsByName = null;

			if (_formsManager != null)
			{
				_formsManager.Dispose();
				_formsManager = null;
			}
		}
	}
}
