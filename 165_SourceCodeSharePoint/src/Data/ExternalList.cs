/*
 * Describes a SharePoint external list through the BDC entity behind it, and answers what that
 * entity allows. It checks which identifier types the entity has and whether it has deleter
 * methods. It also checks whether every creator or updater field appears in the list's specific
 * finder view. The constructor reads the entity name, namespace and specific finder name from the
 * list's data source, looks up the entity through BusinessData and caches its identifiers. Create
 * and update support are read by reflection from a new data source instance built from the same
 * list properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;

namespace SourceCode.SharePoint.Data
{
	public class ExternalList
	{
		private BusinessData _bd;
		private SPList _spList;

		/// <summary>
		/// Filled by GetEntityFromList, and used by methodInViewGroup to fetch the specific finder
		/// view.
		/// </summary>
		private string _specificFinder = string.Empty;

		private IEntity _entity = null;
		public IEntity Entity
		{
			get { return _entity; }
		}

		private IIdentifierCollection _identifiers = null;
		public IIdentifierCollection Identifiers
		{
			get { return _identifiers; }
		}

		private string _identifierName = string.Empty;
		public string IdentifierName
		{
			get { return _identifierName; }
		}

		public ExternalList(SPList list)
		{
			_bd = new BusinessData(list.ParentWeb.Site);
			_spList = list;
			// Must run before the identifier lines, which need the entity. GetEntity returns null
			// when the lookup fails.
			_entity = GetEntityFromList();
			_identifiers = _entity.GetIdentifiers();
			// Takes the first identifier's name, so the entity needs at least one identifier.
			_identifierName = _identifiers[0].Name;
		}

		#region Methods

		private IEntity GetEntityFromList()
		{
			SPListDataSource spDS = _spList.DataSource;
			string name = spDS.GetProperty("Entity");
			string ns = spDS.GetProperty("EntityNamespace");
			_specificFinder = spDS.GetProperty("SpecificFinder");
			return _bd.GetEntity(name, ns);
		}

		/// <summary>
		/// For Deleter, the result is true when the entity has any deleter method instance. For
		/// other types, every field of the default view must also be in the specific finder view.
		/// </summary>
		public bool MethodInViewGroup(MethodInstanceType type)
		{
			if (type == MethodInstanceType.Deleter)
			{
				if (_entity.GetMethodInstances(MethodInstanceType.Deleter).Count > 0)
					return true;
				return false;
			}

			IView viewMethod = _bd.GetView(_entity, type);

			return (methodInViewGroup(viewMethod, type));
		}

		/// <summary>
		/// Finds the default creator method instance and checks whether its view has a field whose
		/// name exactly equals the first identifier's name. With no default creator, the result is
		/// false.
		/// </summary>
		public bool IsIdentifierPartOfCreatorView()
		{
			string creatorViewName = string.Empty;
			string idName = _entity.GetIdentifiers()[0].Name;

			foreach (KeyValuePair<string, IMethodInstance> kvpMI in _entity.GetMethodInstances(MethodInstanceType.Creator))
			{
				if (kvpMI.Value.IsDefault)
				{
					creatorViewName = kvpMI.Value.Name;
					break;
				}
			}

			if (!String.IsNullOrEmpty(creatorViewName))
			{
				foreach (IField field in _entity.GetCreatorView(creatorViewName).Fields)
				{
					if (field.Name.Equals(idName))
						return true;
				}
			}

			return false;
		}

		public bool HasSupportedIdentifier()
		{
			// Returns true as soon as any one identifier's type is in the list, whatever the other
			// identifiers are.
			foreach (IIdentifier identifier in _entity.GetIdentifiers())
			{
				if (identifier.IdentifierType == typeof(System.Int16) ||
						identifier.IdentifierType == typeof(System.Int32) ||
						identifier.IdentifierType == typeof(System.Guid) ||
						identifier.IdentifierType == typeof(System.DateTime) ||
						identifier.IdentifierType == typeof(string) ||
						identifier.IdentifierType == typeof(System.Char) ||
						identifier.IdentifierType == typeof(System.Decimal) ||
						identifier.IdentifierType == typeof(System.Double) ||
						identifier.IdentifierType == typeof(System.TimeSpan))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same scan but limited to 16- and 32-bit integers, so an Int64 identifier gives
		/// false.
		/// </summary>
		public bool HasIntIdentifier()
		{
			foreach (IIdentifier identifier in _entity.GetIdentifiers())
			{
				if (identifier.IdentifierType == typeof(System.Int16) ||
						identifier.IdentifierType == typeof(System.Int32))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares field names exactly. One field of the view missing from the specific finder
		/// view gives false; a view with no fields gives true.
		/// </summary>
		private bool methodInViewGroup(IView viewMethod, MethodInstanceType type)
		{
			IView viewSpecificFinder = _entity.GetSpecificFinderView(_specificFinder);

			foreach (IField viewMethodField in viewMethod.Fields)
			{
				bool fieldFound = false;
				foreach (IField sfField in viewSpecificFinder.Fields)
				{
					if (sfField.Name == viewMethodField.Name)
					{
						fieldFound = true;
						break;
					}
				}

				if (!fieldFound)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the data source XML from the list's four properties. It then calls the first
		/// non-public instance constructor of SPListDataSource with the list and that XML.
		/// </summary>
		private object GetSPListDataSourceInstance()
		{
			string initializationXml = "<DataSource>" + 
				"<Property Name=\"Entity\" Value=\"" + _spList.DataSource.GetProperty("Entity") + "\"/>" +
				"<Property Name=\"EntityNamespace\" Value=\"" + _spList.DataSource.GetProperty("EntityNamespace") + "\"/>" +
				"<Property Name=\"LobSystemInstance\" Value=\"" + _spList.DataSource.GetProperty("LobSystemInstance") + "\"/>" +
				"<Property Name=\"SpecificFinder\" Value=\"" + _spList.DataSource.GetProperty("SpecificFinder") + "\"/>" +
				"</DataSource>";

			Type type = typeof(SPListDataSource);
			
			ConstructorInfo constructor = type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0];
			object obj = constructor.Invoke(new object[] { _spList, initializationXml });
			return obj;
		}

		/// <summary>
		/// Reads the non-public SupportsCreate property of a new data source instance. Any failure
		/// in reflection, invocation or the cast reports false.
		/// </summary>
		public bool SupportsCreate()
		{
			try
			{
				Type type = typeof(SPListDataSource);
				return (bool)type.InvokeMember("SupportsCreate", BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.NonPublic, null, this.GetSPListDataSourceInstance(), null);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Works like SupportsCreate but reads the non-public SupportsUpdate property.
		/// </summary>
		public bool SupportsUpdate()
		{
			try
			{
				Type type = typeof(SPListDataSource);
				return (bool)type.InvokeMember("SupportsUpdate", BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.NonPublic, null, this.GetSPListDataSourceInstance(), null);
			}
			catch
			{
				return false;
			}
		}

		#endregion
	}
}
