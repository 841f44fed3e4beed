/*
 * Describes a join query across SmartObjects and turns it into the XML string that Serialize
 * returns. AddJoin clones the two SmartObjects it is given, gives each clone a fresh GUID as its
 * result name and stores them as a Join in Joins. From names the starting SmartObject, JoinFilter
 * adds an optional filter and OrderBy lists sort properties. GetContainedSmartObjects and
 * GetSmartObject work over the distinct result names of From and every join, after
 * CheckResultNames has made sure none is empty. Serialize walks the same state into nested from,
 * join, table and condition elements, then appends the filter and order-by elements.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.SmartObjects.Client
{
	/// <summary>
	/// Join Details
	/// </summary>
	public class JoinDetails : BaseClasses.BaseContainer
	{
		#region Members
		
		private SmartObject _from;
		private JoinCollection _joins;
		private Filter _joinFilter;
		/// <summary>
		/// Keys are SmartProperty instances, so Serialize reads each owning SmartObject's result
		/// name through the key. The Dictionary keeps one direction per property instance.
		/// </summary>
		private Dictionary<SmartProperty, OrderByDirection> _orderBy = new Dictionary<SmartProperty, OrderByDirection>();
		#endregion
		
		#region Constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public JoinDetails()
		{
			_joins = new JoinCollection(this);
			// A new, empty SmartObject stands as From until another is assigned.
			_from = new SmartObject();
		}
		/// <summary>
		/// Constructor, and implicityly adds a Join
		/// </summary>
		public JoinDetails(SmartObject fromSmartObject, SmartProperty fromProperty, SmartObject toSmartObject, SmartProperty toProperty)
			: this(fromSmartObject, fromProperty, toSmartObject, toProperty, JoinType.inner)
		{
		}

		/// <summary>
		/// Constructor, and implicityly adds a Join of the given type
		/// </summary>
		public JoinDetails(SmartObject fromSmartObject, SmartProperty fromProperty, SmartObject toSmartObject, SmartProperty toProperty, JoinType joinType)
			: this()
		{
			// From is set to the clone that AddJoin created, not to fromSmartObject. Its result
			// name therefore equals the first join's From result name, and
			// GetContainedSmartObjects lists it once.
			AddJoin(fromSmartObject, fromProperty, toSmartObject, toProperty, joinType);
			this.From = this.Joins[0].From;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The Start SmartObject
		/// </summary>
		public SmartObject From
		{
			get{ return _from;}
			set{ _from = value;}
		}
		/// <summary>
		/// Join Tables to all other SmartObjects
		/// </summary>
		public JoinCollection Joins
		{
			get{ return _joins;}
		}
		/// <summary>
		/// Join Filter
		/// </summary>
		public Filter JoinFilter
		{
			get{ return _joinFilter;}
			set{ _joinFilter = value;}
		}
		public Dictionary<SmartProperty, OrderByDirection> OrderBy
		{
			get { return _orderBy; }
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Container for this join
		/// </summary>
		protected internal override System.Collections.IEnumerable ContainedList
		{
			get { return null; }
		}
		#endregion

		#region Methods
		public void AddJoin(SmartObject fromSmartObject, SmartProperty fromProperty, SmartObject toSmartObject, SmartProperty toProperty)
		{
			AddJoin(fromSmartObject, fromProperty, toSmartObject, toProperty, JoinType.inner);
		}
		/// <summary>
		/// MethodToExecute is set on the caller's own SmartObjects before delegating, so the change
		/// stays on those objects as well as reaching the clones.
		/// </summary>
		public void AddJoin(SmartObject fromSmartObject, string fromExecuteMethod, SmartProperty fromProperty, SmartObject toSmartObject, string toExecuteMethod, SmartProperty toProperty)
		{
			fromSmartObject.MethodToExecute = fromExecuteMethod;
			toSmartObject.MethodToExecute = toExecuteMethod;
			AddJoin(fromSmartObject, fromProperty, toSmartObject, toProperty, JoinType.inner);
		}
		/// <summary>
		/// Adds a Join
		/// </summary>
		public void AddJoin(SmartObject fromSmartObject, SmartProperty fromProperty, SmartObject toSmartObject, SmartProperty toProperty, JoinType joinType)
		{
			//Validate SmartObjects
			fromSmartObject.Validate(true);
			toSmartObject.Validate(true);
			
			// Each call makes two new GUIDs. Joining the same SmartObject twice therefore yields
			// clones with different result names, and GetContainedSmartObjects lists them as
			// separate entries.
			string from = Guid.NewGuid().ToString();
			string to = Guid.NewGuid().ToString();

			Join j = new Join();
			j.From = fromSmartObject.Clone();
			j.From.ResultName = from;
			// MethodToExecute is set on each clone from its source object.
			j.From.MethodToExecute = fromSmartObject.MethodToExecute;
			j.To = toSmartObject.Clone();
			j.To.ResultName = to;
			j.To.MethodToExecute = toSmartObject.MethodToExecute;
			j.AddCondition(toProperty, fromProperty);
			j.Type = joinType;

			_joins.Add(j);
		}
		/// <summary>
		/// Matches result names case-insensitively under the current culture and returns the first
		/// match, or null when none matches. Like GetContainedSmartObjects, it throws if any result
		/// name is empty.
		/// </summary>
		public SmartObject GetSmartObject(string resultName)
		{
			foreach (SmartObject smo in GetContainedSmartObjects().SmartObjectsList)
			{
				if (string.Compare(smo.ResultName, resultName, true, CultureInfo.CurrentCulture) == 0)
					return smo;
			}

			return null;
		}
		#endregion

		#region Internal
		/// <summary>
		/// Builds the list with From first, then each join's From and To in join order, skipping
		/// any result name already added. For example, From 'a' with joins a→b and b→c gives [a, b,
		/// c].
		/// </summary>
		internal SmartObjectList GetContainedSmartObjects()
		{
			//check for any empty result names.
			CheckResultNames();
			List<string> resultNames = new List<string>();
			SmartObjectList retVal = new SmartObjectList();
			retVal.SmartObjectsList.Add(this.From);
			resultNames.Add(this.From.ResultName);

			foreach (Join j in _joins)
			{
				if(!resultNames.Contains(j.From.ResultName))
				{
					retVal.SmartObjectsList.Add(j.From);
					resultNames.Add(j.From.ResultName);
				}
				if (!resultNames.Contains(j.To.ResultName))
				{
					retVal.SmartObjectsList.Add(j.To);
					resultNames.Add(j.To.ResultName);
				}
			}
			return retVal;
		}
		/// <summary>
		/// The output has one smartobjectjoindetails root holding a from element. The from element
		/// holds a join element per Join, and each join holds a table element for the To side.
		/// After the from element come an optional filterexp and one orderby element per OrderBy
		/// entry.
		/// </summary>
		internal string Serialize()
		{
			XmlDocument xmlDoc = new XmlDocument();

			XmlElement container = xmlDoc.CreateElement("smartobjectjoindetails");
			xmlDoc.AppendChild(container);

			XmlElement from = xmlDoc.CreateElement("from");
			from.SetAttribute("smartobjectresult", _from.ResultName);
			from.SetAttribute("smartobjectguid", _from.Guid.ToString());
			from.SetAttribute("smartobject", _from.Name);

			foreach (Join j in _joins)
			{
				XmlElement join = xmlDoc.CreateElement("join");
				join.SetAttribute("type", j.Type.ToString());
				join.SetAttribute("scope", j.Scope.ToString());
				join.SetAttribute("fromsmartobjectresult", j.From.ResultName);
				join.SetAttribute("fromsmartobjectguid", j.From.Guid.ToString());
				join.SetAttribute("fromsmartobject", j.From.Name);
				
				XmlElement table = xmlDoc.CreateElement("table");
				table.SetAttribute("smartobjectresult", j.To.ResultName);
				table.SetAttribute("smartobjectguid", j.To.Guid.ToString());
				table.SetAttribute("smartobject", j.To.Name);

				// Joins of type none are written with a table element but no condition elements.
				if (j.Type != JoinType.none)
				{
					foreach (Condition c in j.Conditions)
					{
						XmlElement condition = xmlDoc.CreateElement("condition");
						condition.SetAttribute("on", string.Empty);
						condition.SetAttribute("propertyname", c.To.Name);
						condition.SetAttribute("frompropertyname", c.From.Name);
						table.AppendChild(condition);
					}
				}

				join.AppendChild(table);
				from.AppendChild(join);
			}

			container.AppendChild(from);

			if (JoinFilter != null)
			{
				// XmlSerializer writes the filter using its runtime type and without an XML
				// declaration, so the text can become the inner XML of a filterexp element.
				StringBuilder filterBuilder = new StringBuilder();
				XmlWriterSettings ws = new XmlWriterSettings();
				ws.OmitXmlDeclaration = true;
				XmlWriter wr = XmlWriter.Create(filterBuilder, ws);
				XmlSerializer XmlFilter = new XmlSerializer(_joinFilter.GetType());
				XmlFilter.Serialize(wr, _joinFilter);

				string filter = filterBuilder.ToString();
				wr.Close();

				if (filter != string.Empty)
				{
					// The filterexp element is built in a separate document and then imported
					// deeply, because a node cannot be appended to a document other than the one
					// that created it.
					XmlDocument objFilter = new XmlDocument();
					XmlElement objFilterExpression = objFilter.CreateElement("filterexp");
					objFilterExpression.InnerXml = filter;
					objFilter.AppendChild(objFilterExpression);

					XmlNode objNewNode = xmlDoc.ImportNode(objFilter.DocumentElement, true);
					container.AppendChild(objNewNode);
				}
			}

			// Entries are written in the dictionary's enumeration order.
			foreach (KeyValuePair<SmartProperty, OrderByDirection> orderbyPair in OrderBy)
			{
				XmlElement orderby = xmlDoc.CreateElement("orderby");
				orderby.SetAttribute("smartobjectresultname", orderbyPair.Key.SmartObject.ResultName);
				orderby.SetAttribute("smartobjectname", orderbyPair.Key.SmartObject.Name);
				orderby.SetAttribute("propertyname", orderbyPair.Key.Name);
				orderby.SetAttribute("orderdirection", orderbyPair.Value.ToString());
				container.AppendChild(orderby);
			}

			return xmlDoc.DocumentElement.OuterXml;
		}
		/// <summary>
		/// Throws on the first empty result name, checking From first and then each join's From and
		/// To.
		/// </summary>
		private void CheckResultNames()
		{
			if (_from.ResultName == string.Empty)
			{
				throw new Exception(string.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorResultPropertyNotSet, _from.Name));
			}

			foreach (Join j in _joins)
			{
				if (j.From.ResultName == string.Empty)
					throw new Exception(string.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorResultPropertyNotSet, j.From.ResultName));
				if (j.To.ResultName == string.Empty)
					throw new Exception(string.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorResultPropertyNotSet, j.To.ResultName));
			}
		}
		#endregion

		#region IDisposable Interface
		/// <summary>
		/// OrderBy entries are not disposed here.
		/// </summary>
		public override void Dispose()
		{
			if (_from != null)
				_from.Dispose();

			if (_joins != null)
				_joins.Dispose();

			if (_joinFilter != null)
				_joinFilter.Dispose();
		}
		#endregion

		#region IDeepClone Interface
		/// <summary>
		/// MemberwiseClone alone would share the join collection, From and the order-by map with
		/// the original, so each is replaced. Joins are deep-cloned into a collection owned by the
		/// clone, From is deep-cloned, and the map is rebuilt with the same SmartProperty keys.
		/// JoinFilter still refers to the same Filter object as the original.
		/// </summary>
		public override object DeepClone()
		{
			JoinDetails jd = (JoinDetails)this.MemberwiseClone();
			jd._joins = new JoinCollection(jd);
			foreach (Join j in Joins)
			{
				jd.Joins.Add((Join)j.DeepClone());
			}

			if (this.From != null)
				jd.From = (SmartObject)this.From.DeepClone();

			jd._orderBy = new Dictionary<SmartProperty, OrderByDirection>();
			foreach (KeyValuePair<SmartProperty, OrderByDirection> kvp in OrderBy)
			{
				jd.OrderBy.Add(kvp.Key, kvp.Value);
			}
			return jd;
		}
		#endregion
	}
}
