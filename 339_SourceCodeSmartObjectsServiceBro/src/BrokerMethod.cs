/*
 * Holds one method's definition: its name, method and transaction types, filter expression, join
 * details, sort order and parameters. ReadXml fills these from XML, and DeepClone makes an
 * independent copy. ReadXml expects the reader to be on the method element and consumes it through
 * its end tag, passing the parameters element to BrokerPropertyCollection.ReadXml. DeepClone goes
 * through the protected copy constructor, so the copy's sort-order and parameter collections are
 * separate objects from the source's.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.ServiceBroker
{
	internal class BrokerMethod
	{
		#region Fields
		private string _filter;
		private string _joindetails;
		private string _name;
		private Dictionary<string, string> _orderBy;
		private BrokerPropertyCollection _parameters;
		private TransactionType _transaction;
		private MethodType _type;
		#endregion

		#region Constructors
		public BrokerMethod()
		{
			_filter = string.Empty;
			_joindetails = string.Empty;
			_name = string.Empty;
			_orderBy = new Dictionary<string, string>();
			_parameters = new BrokerPropertyCollection();
		}

		/// <summary>
		/// Strings and enums are copied as they are. OrderBy is rebuilt with the source's key
		/// comparer so lookups behave the same, and Parameters is deep-cloned. A null collection on
		/// the source becomes an empty one on the copy.
		/// </summary>
		protected BrokerMethod(BrokerMethod progenitor)
		{
			if (progenitor == null) {
				throw new ArgumentNullException("progenitor");
			}
			_filter = progenitor._filter;
			_joindetails = progenitor._joindetails;
			_name = progenitor._name;
			_transaction = progenitor._transaction;
			_type = progenitor._type;
			if (progenitor._orderBy != null) {
				_orderBy = new Dictionary<string, string>(progenitor._orderBy, progenitor._orderBy.Comparer);
			} else {
				_orderBy = new Dictionary<string, string>();
			}
			if (progenitor._parameters != null) {
				_parameters = progenitor._parameters.DeepClone();
			} else {
				_parameters = new BrokerPropertyCollection();
			}
		}
		#endregion

		#region Properties
		public string Filter {
			get { return _filter; }
			set { _filter = value; }
		}

		public string Joindetails {
			get {
				return _joindetails;
			}
			set {
				_joindetails = value;
			}
		}

		public string Name {
			get {
				return _name;
			}
			internal set {
				_name = value;
			}
		}

		public Dictionary<string, string> OrderBy {
			get {
				return _orderBy;
			}
			set {
				_orderBy = value;
			}
		}

		public BrokerPropertyCollection Parameters {
			get {
				return _parameters;
			}
			set {
				_parameters = value;
			}
		}

		public TransactionType TransactionType {
			get {
				return _transaction;
			}
			set {
				_transaction = value;
			}
		}

		public MethodType Type {
			get {
				return _type;
			}
			set {
				_type = value;
			}
		}
		#endregion

		public override string ToString()
		{
			return Name;
		}

		internal virtual BrokerMethod DeepClone()
		{
			return new BrokerMethod(this);
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) {
				throw new ArgumentNullException("reader");
			}
			// Attributes are matched by exact name. The type and transaction values are parsed
			// ignoring case, so "read" and "Read" both match, while text that names no enum member
			// makes Enum.Parse throw. Other attributes are ignored. MoveToElement returns to the
			// element so its name and emptiness can be read.
			if (reader.HasAttributes) {
				reader.MoveToFirstAttribute();
				do {
					switch (reader.Name) {
						case "name":
							_name = reader.Value;
							break;
						case "type":
							_type = (MethodType) System.Enum.Parse(typeof(MethodType), reader.Value, true);
							break;
						case "transaction":
							_transaction = (TransactionType) System.Enum.Parse(typeof(TransactionType), reader.Value, true);
							break;
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			string name = reader.Name;
			// An empty element has no end tag, so ReadEndElement is only called for a non-empty
			// one.
			bool isempty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (!isempty) {
				while ((reader.NodeType != XmlNodeType.EndElement) && (reader.Name != name)) {
					switch (reader.Name) {
						case "filterexp":
							// ReadOuterXml keeps the whole element, tags included, and moves the
							// reader past it, so the loop advances without an explicit read.
							_filter = reader.ReadOuterXml();
							break;
						case "servicejoindetails":
							_joindetails = reader.ReadOuterXml();
							break;
						case "parameters":
							if (_parameters == null) {
								_parameters = new BrokerPropertyCollection();
							}
							_parameters.ReadXml(reader, "parameter");
							break;
						default:
							reader.Skip();
							break;
					}
				}
				reader.ReadEndElement();
			}
		}
	}
}
