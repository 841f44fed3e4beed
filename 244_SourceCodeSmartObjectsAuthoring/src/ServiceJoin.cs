using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// A join between the result of one execution block and another. The ends are stored as
	/// execution block names and resolved through the owning ServiceJoinDetails.
	/// </summary>
	public class ServiceJoin : PersistableContainerObjectXmlTextSerializable
	{
		private string _fromResultName;
		private string _toResultName;
		private string _toExecutionBlockNo;
		private string _fromExecutionBlockNo;
		private ServiceJoinType _joinType;
		private ServiceJoinScope _joinScope;
		private ServiceJoinConditionCollection _conditions;

		public ServiceJoin()
		{
			// Defaults are an inner join with no scope and no blocks, so From and To stay null
			// until block names are set.
			this._fromResultName = String.Empty;
			this._toResultName = String.Empty;
			this._toExecutionBlockNo = String.Empty;
			this._fromExecutionBlockNo = String.Empty;

			this._joinScope = ServiceJoinScope.none;
			this._joinType = ServiceJoinType.inner;
		}


		/// <summary>
		/// Calling Dispose again is a no-op. The conditions are disposed only on the disposing
		/// path, but the references are cleared on both paths.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.IsDisposed)
				return;

			if (disposing)
			{
				if (this._conditions != null)
					this._conditions.Dispose();				
			}
			this._conditions = null;

			this._fromResultName = null;
			this._toResultName = null;
			this._toExecutionBlockNo = null;
			this._fromExecutionBlockNo = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// This is resolved on every call and never cached. It returns the first service object of
		/// the named block, or null if there is no owner, no parent method, no block name or no
		/// matching block.
		/// </summary>
		public ServiceObject From
		{
			get
			{
				// Get it from the owner
				if (this.ServiceJoinDetails == null)
					return null;

				if (this.ServiceJoinDetails.ParentMethodDefinition != null && !String.IsNullOrEmpty(this.FromExecutionBlockNo))
				{
					if (this.ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks.ContainsName(this.FromExecutionBlockNo))
						return ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks[this.FromExecutionBlockNo].ServiceInstance.ServiceObjects[0];
					else
						return null;	
				}

				return null;
			}
			// Only the block name of the value is stored. A value without a service instance or
			// execution block is ignored without error, and the getter later returns that block's
			// first service object, which need not be the object assigned.
			set
			{
				if (value != null && value.ServiceInstance != null && value.ServiceInstance.ExecutionBlock != null)
					this.FromExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
	
			}
		}

		/// <summary>
		/// This resolves the same way as From, but uses ToExecutionBlockNo.
		/// </summary>
		public ServiceObject To
		{
			get
			{
				// Get it from the owner
				if (this.ServiceJoinDetails == null)
					return null;

				if (this.ServiceJoinDetails.ParentMethodDefinition != null && !String.IsNullOrEmpty(this.ToExecutionBlockNo))
				{
					if (this.ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks.ContainsName(this.ToExecutionBlockNo))
						return ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks[this.ToExecutionBlockNo].ServiceInstance.ServiceObjects[0];
					else
						return null;	
				}

				return null;
			}
			// As with From, only the block name is kept, and values that cannot be placed in a
			// block are ignored.
			set
			{
				if (value != null && value.ServiceInstance != null && value.ServiceInstance.ExecutionBlock != null)
					this.ToExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
	
			}
		}

		/// <summary>
		/// Provides the Alias or reference for the from Property. This allow for tracking of custom names from different references.
		/// </summary>
		public string FromResultName
		{
			get { return this._fromResultName; }
			set { base.OnNotifyPropertyChanged("FromResultName", ref this._fromResultName, value); }
		}

		/// <summary>
		/// Provides the Alias or reference for the to Property. This allow for tracking of custom names from different references.
		/// </summary>
		public string ToResultName
		{
			get { return this._toResultName; }
			set { base.OnNotifyPropertyChanged("ToResultName", ref this._toResultName, value); }
		}

		/// <summary>
		/// Get or Set the Join Method.  
		/// </summary>
		public ServiceJoinType JoinType
		{
			get { return this._joinType; }
			set { base.OnNotifyPropertyChanged("JoinType", ref this._joinType, value); }
		}

		/// <summary>
		/// Set or Get teh Join Scope for the Join. This determines the branch in which the join is resolved.
		/// </summary>
		public ServiceJoinScope JoinScope
		{
			get { return this._joinScope; }
			set { base.OnNotifyPropertyChanged("JoinScope", ref this._joinScope, value); }
		}

		/// <summary>
		/// Set or Get the collection of Join Conditions (instances of <see cref="ServiceJoinCondition"/>)
		/// </summary>
		public ServiceJoinConditionCollection Conditions
		{
			// The collection is created on first access with this join as its owner, so this never
			// returns null.
			get
			{
				if (this._conditions == null)
					this._conditions = new ServiceJoinConditionCollection(this);

				return this._conditions;
			}
		}

		/// <summary>
		/// Returns the reference to the <see cref="ServiceJoinDetails"/> that contains this object.
		/// </summary>
		public ServiceJoinDetails ServiceJoinDetails
		{
			// This is null whenever the container is not a ServiceJoinDetails, and then From and
			// To are null as well.
			get { return this.Container as ServiceJoinDetails; }
		}

		/// <summary>
		/// Gets the from Execution name for internal serialization and deseriliazation.
		/// </summary>
		internal string ToExecutionBlockNo
		{
			get { return this._toExecutionBlockNo; }
			set { base.OnNotifyPropertyChanged("ToExecutionBlockNo", ref this._toExecutionBlockNo, value); }
		}

		/// <summary>
		/// Sets the To Execution Name for internal serialization and deseriliazation.
		/// </summary>
		internal string FromExecutionBlockNo
		{
			get { return this._fromExecutionBlockNo; }
			set { base.OnNotifyPropertyChanged("FromExecutionBlockNo", ref this._fromExecutionBlockNo, value); }
		}

		/// <summary>
		/// Gets the collections of its owner
		/// </summary>
		protected override IEnumerable ContainedList
		{
			// The sibling list is the owner's ServiceJoins. It is null while the join has no
			// owner.
			get
			{ 
				// Get it from the owner
				if (this.ServiceJoinDetails != null)
					return this.ServiceJoinDetails.ServiceJoins;

				return null;
			}
		}

		/// <summary>
		/// Adds a condition to the Service Join
		/// </summary>
		/// <param name="name"></param>
		/// <param name="toProperty"></param>
		/// <param name="fromProperty"></param>
		public void AddCondition(string name, ServiceObjectProperty toProperty, ServiceObjectProperty fromProperty)
		{
			// Note the argument order: the to property comes before the from property.
			ServiceJoinCondition joinCondition = new ServiceJoinCondition();
			joinCondition.Name = name;
			joinCondition.To = toProperty;
			joinCondition.From = fromProperty;
			this.Conditions.Add(joinCondition);
		}
		#region PersistableObject Members

		/// <summary>
		/// Adds properties for a Service join to PersistableObject.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);

			// JoinType and JoinScope are always saved, even at their defaults. The other values
			// are saved only when they are set.
			content.SetProperty("JoinType", this.JoinType.ToString());
			content.SetProperty("JoinScope", this.JoinScope.ToString());
			if (!String.IsNullOrEmpty(this._toExecutionBlockNo))
				content.SetProperty("ToExecutionBlockNo",  this._toExecutionBlockNo);
			if (!String.IsNullOrEmpty(this._toResultName))
				content.SetProperty("ToResultName", this._toResultName);
			if (!String.IsNullOrEmpty(this._fromExecutionBlockNo))
				content.SetProperty("FromExecutionBlockNo",  this._fromExecutionBlockNo);
			if (!String.IsNullOrEmpty(this._fromResultName))
				content.SetProperty("FromResultName", this._fromResultName);
			if (this._conditions != null && this._conditions.Count > 0)
				content.SetListProperty("Conditions",  this._conditions);

			SetModified(false);
		}

		/// <summary>
		/// Loads properties for a Service Join from PersistableObject.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);

			// Each value is applied only if it was stored. The execution block names are loaded so
			// that From and To can be resolved again through the owner.
			if (content.HasProperty("ToExecutionBlockNo")) 
				this.ToExecutionBlockNo = content.GetPropertyAsString("ToExecutionBlockNo");			
			if (content.HasProperty("ToResultName")) 
				this.ToResultName = content.GetPropertyAsString("ToResultName");
			if (content.HasProperty("FromExecutionBlockNo"))
				this.FromExecutionBlockNo = content.GetPropertyAsString("FromExecutionBlockNo");
			if (content.HasProperty("FromResultName"))
				this.FromResultName = content.GetPropertyAsString("FromResultName");
			if (content.HasProperty("JoinType"))
				this.JoinType = (ServiceJoinType)content.GetPropertyAsEnum("JoinType", typeof(ServiceJoinType));
			if (content.HasProperty("JoinScope"))
				this.JoinScope = (ServiceJoinScope)content.GetPropertyAsEnum("JoinScope", typeof(ServiceJoinScope));
			if (content.HasProperty("Conditions"))
				content.GetListProperty("Conditions", this.Conditions);

			// Loading goes through the notifying setters, so the object is marked unmodified
			// afterwards.
			SetModified(false);
		}

		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			// This is the factory for the condition items named during OnLoad.
			if (name == "ServiceJoinCondition")
				return new ServiceJoinCondition();

			return base.CreateNonPublicInstance (name);
		}

		#endregion PersistableObject Members

		#region XmlSerializable Members

		/// <summary>
		/// Reads the Schema from the Xml
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("join"))
			{
				if (reader.GetAttribute("name") != null)
					this.Name  = reader.GetAttribute("name");
				if (reader.GetAttribute("fromresultname") != null)
					this.FromResultName  = reader.GetAttribute("fromresultname");

				// The type, scope and fromserviceguid attributes are required: Enum.Parse and the
				// Guid constructor throw if they are missing or invalid.
				this.JoinType = (ServiceJoinType)Enum.Parse(typeof(ServiceJoinType), reader.GetAttribute("type"), true);
				this.JoinScope = (ServiceJoinScope)Enum.Parse(typeof(ServiceJoinScope), reader.GetAttribute("scope"), true);

				string fromServiceName = reader.GetAttribute("fromservicename");
				Guid fromServiceGuid = new Guid(reader.GetAttribute("fromserviceguid"));
				string fromServiceObject = reader.GetAttribute("fromserviceobject");
				// Resolving the from end needs the container to be a ServiceJoinDetails with a
				// parent method whose blocks include execblock. The service object is matched by
				// name within that block.
				string fromExecBlock = reader.GetAttribute("execblock");

				// Set Reference to From
				ServiceInstance fromServiceInstance = (this.Container as ServiceJoinDetails).ParentMethodDefinition.ExecutionBlocks[fromExecBlock].ServiceInstance;
				if (fromServiceInstance != null)
				{
					int fromIndex = fromServiceInstance.ServiceObjects.GetItemIndex(fromServiceObject);
					if (fromIndex != -1)
						this.From = fromServiceInstance.ServiceObjects[fromIndex];
				}

				// All join attributes have been read by this point, because they are no longer
				// available once the reader moves past the start tag.
				reader.ReadStartElement("join");

				if (reader.IsStartElement("table"))
				{
					string toServiceName = reader.GetAttribute("servicename");
					// The serviceguid on table is also required, for the same reason as
					// fromserviceguid.
					Guid toServiceGuid = new Guid(reader.GetAttribute("serviceguid"));
					string toServiceObject = reader.GetAttribute("serviceobject");
					string toExecBlock = reader.GetAttribute("execblock");	
					// Set Reference to To
					ServiceInstance toServiceInstance = (this.Container as ServiceJoinDetails).ParentMethodDefinition.ExecutionBlocks[toExecBlock].ServiceInstance;
					if (toServiceInstance != null)
					{
						int toIndex = toServiceInstance.ServiceObjects.GetItemIndex(toServiceObject);
						if (toIndex != -1)
							this.To = toServiceInstance.ServiceObjects[toIndex];

						if (reader.GetAttribute("resultname") != null)
							this.ToResultName  = reader.GetAttribute("resultname");

						// Conditions are read only when the service instance resolved; otherwise
						// the whole table element is skipped.
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement("table");
							// Deserialize Conditions
							this.Conditions.ReadXml(reader);
							reader.ReadEndElement();

							// Need to resolve references to Properties

							foreach (ServiceJoinCondition condition in this.Conditions)
							{
								// After reading, the conditions hold placeholder properties that
								// carry only names. These are swapped for the real properties of
								// the resolved objects, and names that do not match keep their
								// placeholders. An end that is not set also keeps its placeholders.
								string toPropertyName = condition.To.Name;
								string fromPropertyName = condition.From.Name;

								int propertyIndex = this.To != null ? this.To.Properties.GetIndexByName(toPropertyName) : -1;
								if (propertyIndex != -1)
									condition.To = this.To.Properties[propertyIndex];

								propertyIndex = this.From != null ? this.From.Properties.GetIndexByName(fromPropertyName) : -1;
								if (propertyIndex != -1)
									condition.From = this.From.Properties[propertyIndex];
							}
						}
						else
						{
							reader.Skip();
						}

					}
					else
					{
						reader.Skip();
					}
				}

				// This consumes the closing join tag, leaving the reader on the next sibling.
				reader.ReadEndElement();
			}
		}

		/// <summary>
		/// Writes its schema to the Xml
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteXml(XmlTextWriter writer)
		{
			// A join with an end that cannot be resolved is not written at all, so it will not
			// come back when the XML is read.
			if ((this.To == null) || (this.From == null))
				return;
			
			writer.WriteStartElement("join");

			writer.WriteAttributeString("name", this.Name);
			writer.WriteAttributeString("type", this.JoinType.ToString().ToLowerInvariant());
			writer.WriteAttributeString("scope", this.JoinScope.ToString().ToLowerInvariant());

			// The from end must have a service instance and an execution block, because both are
			// dereferenced without a check.
			writer.WriteAttributeString("fromservicename", this.From.ServiceInstance.Name);
			writer.WriteAttributeString("fromserviceguid", this.From.ServiceInstance.Guid.ToString());
			writer.WriteAttributeString("fromserviceobject", this.From.Name);
			writer.WriteAttributeString("fromresultname", this.FromResultName);
			writer.WriteAttributeString("execblock", this.From.ServiceInstance.ExecutionBlock.Name);

			writer.WriteStartElement("table");
			// The table attributes that depend on the service instance are written only when it
			// exists. The reader, however, treats serviceguid and execblock as required.
			if (this.To.ServiceInstance != null)
			{
				writer.WriteAttributeString("servicename", this.To.ServiceInstance.Name);
				writer.WriteAttributeString("serviceguid", this.To.ServiceInstance.Guid.ToString());
				writer.WriteAttributeString("execblock", this.To.ServiceInstance.ExecutionBlock.Name);
				writer.WriteAttributeString("resultname", this.ToResultName);
			}
			writer.WriteAttributeString("serviceobject", this.To.Name);

			// Write Conditions
			this.Conditions.WriteXml(writer);

			writer.WriteEndElement(); //end table tag
			writer.WriteEndElement(); //end join tag
		}

		#endregion XmlSerializable Members

	}
}
