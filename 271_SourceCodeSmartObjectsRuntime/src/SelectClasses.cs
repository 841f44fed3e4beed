using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.Runtime.SmartObjects;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using DirectSmartObject = SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject;

namespace SourceCode.SmartObjects.Runtime
{
	/// <summary>
	/// This class represents a TableValueFunction in a direct query
	/// </summary>
	internal class ExtractSmartObject : TextIndexedObject
	{
		#region Private members

		private string _alias;
		private ExtractProperties _extractProperties;
		private ExtractSmartObjectList _extractSmartObjectList;
		private string _methodName;
		private string _resultName;
		private DirectSmartObject _smartObject;
		private string _smartObjectName;
		private GraphSmartObject _graphSmartObject;

		#endregion Private members

		#region Constructors

		/// <summary>
		/// This is a tableValueFunction in a Where clause of a Select statement that will be replaced with the actual query
		/// string returned by the GetRelatedDynamicSqlQueryString method.
		/// </summary>
		/// <param name="selectParser">The select parser where the table value function is stored</param>
		/// <param name="name">The name of the SmartObject to extract the properties from</param>
		/// <param name="method">The method of the SmartObject to extract the properties from</param>
		/// <param name="extractSmartObjectList">The list of ExtractSmartObject's containg this ExtractSmartObject</param>
		/// <param name="alias">The alias for the SmartObject</param>
		public ExtractSmartObject(SelectParserSQL selectParser, string name, string method, ExtractSmartObjectList extractSmartObjectList, string alias)
		{
			_smartObjectName = name;
			_methodName = method;
			_alias = alias;

			// The result name is resolved before any SmartObject is set; SetSmartObject may later
			// overwrite it with the alias or the SmartObject's casing.
			_resultName = selectParser.GetSmartObjectResultName(name, method);
		  // The property collection is created with a back reference to this object, so properties
		  // added through it know their owner.
		  _extractProperties = new ExtractProperties(this);
			_extractSmartObjectList = extractSmartObjectList;
			// The constructor registers this object in the owning list, so creating an instance
			// always adds it; constructing one twice for the same function adds two entries.
			_extractSmartObjectList.Add(this);
		}

		#endregion Constructors

		#region Public properties

		public string Alias
		{
			get
			{
				return _alias;
			}
		}

		public ExtractProperties ExtractProperties
		{
			get
			{
				return _extractProperties;
			}
		}

		public ExtractSmartObjectList ExtractSmartObjectList
		{
			get
			{
				return _extractSmartObjectList;
			}
		}

		public string MethodName
		{
			get
			{
				return _methodName;
			}
		}

		public string ResultName
		{
			get
			{
				return _resultName;
			}
		}

		/// <summary>
		/// Returns a new list on each call, holding only the select list properties; other string
		/// types such as values are excluded. Changing the returned list does not change
		/// ExtractProperties.
		/// </summary>
		public List<ExtractProperty> SelectProperties
		{
			get
			{
				List<ExtractProperty> selectProperties = new List<ExtractProperty>();

				foreach (ExtractProperty extractProperty in ExtractProperties)
				{
					if ((extractProperty.SQLStringType == SQLStringType.SelectListMain) ||
								 (extractProperty.SQLStringType == SQLStringType.SelectList))
					{
						selectProperties.Add(extractProperty);
					}
				}

				return selectProperties;
			}
		}

		public  DirectSmartObject SmartObject
		{
			get
			{
				return _smartObject;
			}
		}

		public string SmartObjectName
		{
			get
			{
				return _smartObjectName;
			}
		}

		public bool IsInsertSmartObject { get; set; }

		#endregion Public properties

		#region Public methods

		public void SetSmartObject(DirectSmartObject smartObject, bool autoAlias)
		{
			_smartObject = smartObject;

			if ((autoAlias) && (String.IsNullOrEmpty(Alias)))
			{
				// With auto-aliasing and no explicit alias, a result name that matches the
				// SmartObject name ignoring case takes the SmartObject's own casing; any other
				// result name is kept. An explicit alias always wins over auto-aliasing, so a
				// later lookup by alias finds this object.
				if (_resultName.Equals(_smartObject.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					_resultName = _smartObject.Name;
				}
			}
			else if (!String.IsNullOrEmpty(Alias))
			{
				_resultName = Alias;
			}
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}:{2}", Index, SmartObjectName, MethodName);
		}


		/// <summary>
		/// The graph SmartObject is fetched once and cached; later calls return the cached object
		/// even if a different factory is passed. If the factory returns null, it is fetched again
		/// on the next call.
		/// </summary>
		public GraphSmartObject GetGraphSmartObject(SmartObjectFactory factory)
		{
			if (_graphSmartObject == null)
				_graphSmartObject = factory.GetGraphSmartObject(SmartObjectName);
			return _graphSmartObject;
		}

		/// <summary>
		/// Do a case insenitive verify on the string
		/// </summary>
		/// <param name="name">check name</param>
		/// <returns>If this is a match or not</returns>
		public bool Compare(string name)
		{
			// Matching order: alias first, then result name or SmartObject name only when no alias
			// is set, then result name regardless. Because SetSmartObject copies a non-empty alias
			// into the result name, the last branch still matches the alias after that call. All
			// comparisons are ordinal and ignore case.
			if (String.Compare(Alias, name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return true;
			}
			else if ((String.IsNullOrEmpty(Alias)) && (String.Compare(ResultName, name, StringComparison.OrdinalIgnoreCase) == 0))
			{
				return true;
			}
			else if ((String.IsNullOrEmpty(Alias)) && (String.Compare(SmartObjectName, name, StringComparison.OrdinalIgnoreCase) == 0))
			{
				return true;
			}
			else if ((String.Compare(ResultName, name, StringComparison.OrdinalIgnoreCase) == 0))
			{
				return true;
			}

			return false;
		}
		#endregion Public methods
	}

	/// <summary>
	/// This class represents some text that need to be removed inside a query, the IndexedObject.Index property can be used to determine where to start replacement
	/// </summary>
	internal class RemoveText : TextIndexedObject
	{
		#region Constructors

		public RemoveText(int index, string removeText)
		{
			Index = index;
			Text = removeText;
		}

		#endregion Constructors

		#region Public methods

		public override string ToString()
		{
			return string.Format("{0}:{1}", Index, Text);
		}

		#endregion Public methods
	}

	/// <summary>
	/// Records an order-by clause and where it starts in the query text, in the same way as
	/// RemoveText.
	/// </summary>
	internal class OrderBy : TextIndexedObject
	{
		#region Constructors

		public OrderBy(int index, string orderBy)
		{
			Index = index;
			Text = orderBy;
		}

		#endregion Constructors

		#region Public methods

		public override string ToString()
		{
			return string.Format("{0}:{1}", Index, Text);
		}

		#endregion Public methods
	}

	/// <summary>
	/// This is a collection like jins between multiple select SmartObjects
	/// </summary>
	internal class AutoJoin : IndexedObject
	{
		#region Private members

		private string _joinString;

		#endregion Private members

		#region Constructors

		public AutoJoin(int index, string joinString)
		{
			Index = index;
			_joinString = joinString;
		}

		#endregion Constructors

		#region Public properties

		public string JoinString
		{
			get
			{
				return _joinString;
			}
		}

		#endregion Public properties

		#region Public methods

		public override string ToString()
		{
			return string.Format("{0}:{1}", Index, _joinString);
		}

		#endregion Public methods
	}

	/// <summary>
	/// This class contains information about a TempSQL table or temporaly select with alias, starting with @ or #, the IndexedObject.Index property can be used to determine
	/// where to start replacement
	/// </summary>
	internal class Alias : TextIndexedObject
	{
		#region Private members

		private string _aliasName;
		private bool _isSingleQuote;

		#endregion Private members

		#region Constructors

		/// <summary>
		/// Same as the three-argument constructor but records whether the name was written in
		/// single quotes.
		/// </summary>
		public Alias(string orginalName, string aliasName, int index, bool isSingleQuote)
			: this(orginalName, aliasName, index)
		{
			_isSingleQuote = isSingleQuote;
		}

		/// <summary>
		/// Text holds the name as it appears in the query, AliasName the name that replaces it.
		/// </summary>
		public Alias(string orginalName, string aliasName, int index)
		{
			_aliasName = aliasName;
			Text = orginalName;
			_isSingleQuote = false;
			Index = index;
		}

		#endregion Constructors

		#region Public properties

		public string AliasName
		{
			get
			{
				return _aliasName;
			}
		}

		public bool IsSingleQuote
		{
			get
			{
				return _isSingleQuote;
			}
		}

		#endregion Public properties

		#region Public methods

		public override string ToString()
		{
			return string.Format("{0}:{1}:{2}", Index, Text, _aliasName);
    }

		#endregion Public methods
	}

	/// <summary>
	/// This is the base class for IndexedObject
	/// </summary>
	internal abstract class IndexedObject
	{
		#region Public properties

		/// <summary>
		/// The start index of the text
		/// </summary>
		public int Index
		{
			get;
			set;
		}
		/// <summary>
		/// Set to True if the object has been removed from the original text
		/// </summary>
		public bool IsRemoved
		{
			get;
			set;
		}
		#endregion Public properties
	}

	/// <summary>
	/// This is the base class for a text index object
	/// </summary>
	internal abstract class TextIndexedObject : IndexedObject
	{
		#region Public properties

		/// <summary>
		/// Text
		/// </summary>
		public string Text
		{
			get;
			set;
		}

		#endregion Public properties
	}

	/// <summary>
	/// This class represents a single property to be extracted from a SmartObject, declared with or without table alias
	/// </summary>
	internal class ExtractProperty : TextIndexedObject
	{
		#region Private members

		private ExtractProperties _extractProperties;

		#endregion Private members

		#region Constructors

		/// <summary>
		/// When a collection is given the property adds itself to it; a null collection leaves the
		/// property unattached.
		/// </summary>
		public ExtractProperty(ExtractProperties extractProperties)
		{
			_extractProperties = extractProperties;
			if (_extractProperties != null)
			{
				_extractProperties.Add(this);
			}
		}

		#endregion Constructors

		#region Public properties

		public string Alias { get; set; }

		public bool Asterix { get; set; }

		public ExtractProperties ExtractProperties
		{
			get
			{
				return _extractProperties;
			}
		}

		/// <summary>
		/// isAggregate is wether the property is part of an Aggregate function or not
		/// </summary>
		public bool IsAggregate { get; set; }

		public  string PropertyName { get; set; }

		public string PropertyValue { get; set; }

		public string SmartObjectMethod { get; set; }

		public SQLStringType SQLStringType { get; set; }

		#endregion Public properties
	}
}
