/*
 * Represents one join between two service objects inside a ServiceJoinDetails, together with its
 * join type, scope, result names and the property conditions that link the two sides. Neither side
 * is held as an object reference: From and To keep only the name of an execution block and look it
 * up on each read through the parent method definition of the ServiceJoinDetails container. The
 * join therefore has to be placed in a ServiceJoinDetails whose method definition already has its
 * execution blocks before ReadXml or the From and To getters are used. ReadXml fills the join from
 * a "join" element with a nested "table" element, then ties each condition to real properties of
 * the resolved objects, and WriteXml emits the same shape.
 */
using System;

namespace SourceCode.Runtime.Services.SmartObjects
{
	public class ServiceJoin : ContainerXmlTextSerializable
	{
		private string _fromResultName = string.Empty;
		private string _toResultName = string.Empty;
		private string _fromExecutionBlockNo = string.Empty;
		private string _toExecutionBlockNo = string.Empty;
		private ServiceObject _from = new ServiceObject();
		private ServiceObject _to = new ServiceObject();
		private ServiceJoinConditionCollection _conditions;
		private ServiceJoinScope _joinScope;
		private ServiceJoinType _joinType;

		public ServiceJoin()
		{
			// The conditions collection receives this join as its owner.
			_conditions = new ServiceJoinConditionCollection(this);
		}

		/// <summary>
		/// Collection of conditions in join
		/// </summary>
		public ServiceJoinConditionCollection Conditions
		{
			get { return _conditions; }
			set { _conditions = value; }
		}

		public ServiceObject From
		{
			get
			{
				// Returns the first service object of the service instance in the execution block
				// named by FromExecutionBlockNo, not a stored reference; it returns null when the
				// container has no method definition or the block lookup gives null.
				if (ServiceJoinDetails.ParentMethodDefinition != null && ServiceJoinDetails. ParentMethodDefinition.ExecutionBlocks[FromExecutionBlockNo] != null)
				{
					return ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks[FromExecutionBlockNo].ServiceInstance.ServiceObjects[0];
				}
				return null;
			}
			set
			{
				// Only the execution block name of the assigned object is kept, and a null value,
				// service instance or execution block leaves the previous name unchanged. Reading
				// From afterwards gives the first object in that block, which is the assigned
				// object only when it comes first there.
				if (value != null)
				{
					if (value.ServiceInstance != null)
					{
						if (value.ServiceInstance.ExecutionBlock != null)
						{
							FromExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
						}
					}
				}
			}
		}

		public string FromExecutionBlockNo
		{
			get { return _fromExecutionBlockNo; }
			set { _fromExecutionBlockNo = value; }
		}

		public string FromResultName
		{
			get { return _fromResultName; }
			set { _fromResultName = value; }
		}

		public ServiceJoinScope JoinScope
		{
			get { return _joinScope; }
			set { _joinScope = value; }
		}

		public ServiceJoinType JoinType
		{
			get { return _joinType; }
			set { _joinType = value; }
		}

		public ServiceJoinDetails ServiceJoinDetails
		{
			get
			{
				// Null unless the container is a ServiceJoinDetails; From, To and ReadXml need it
				// to be set.
				return Container as ServiceJoinDetails;
			}
		}

		public ServiceObject To
		{
			get
			{
				// Resolved the same way as From, using ToExecutionBlockNo.
				if (ServiceJoinDetails.ParentMethodDefinition != null && ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks[ToExecutionBlockNo] != null)
				{
					return ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks[ToExecutionBlockNo].ServiceInstance.ServiceObjects[0];
				}
				return null;
			}
			set
			{
				// Like From, this keeps only the execution block name and ignores a value without
				// a service instance or execution block.
				if (value != null)
				{
					if (value.ServiceInstance != null)
					{
						if (value.ServiceInstance.ExecutionBlock != null)
						{
							ToExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
						}
					}
				}
			}
		}

		public string ToExecutionBlockNo
		{
			get { return _toExecutionBlockNo; }
			set { _toExecutionBlockNo = value; }
		}

		public string ToResultName
		{
			get { return _toResultName; }
			set { _toResultName = value; }
		}

		public override void ReadXml(System.Xml.XmlTextReader reader)
		{
			// Anything other than a "join" start element is left unread.
			if (reader.IsStartElement("join"))
			{
				if (reader.GetAttribute("name") != null)
				{
					Name = reader.GetAttribute("name");
				}
				if (reader.GetAttribute("fromresultname") != null)
				{
					FromResultName = reader.GetAttribute("fromresultname");
				}
				// Type and scope are parsed ignoring case, which accepts the lower-case names
				// WriteXml writes; Enum.Parse throws when either attribute is missing or names no
				// member.
				JoinType = (ServiceJoinType)Enum.Parse(typeof(ServiceJoinType), reader.GetAttribute("type"), true);
				JoinScope = (ServiceJoinScope)Enum.Parse(typeof(ServiceJoinScope), reader.GetAttribute("scope"), true);
				reader.GetAttribute("fromservicename");
				new Guid(reader.GetAttribute("fromserviceguid"));
				// The "execblock" attribute on the join element names the From side's block; the
				// To side carries its own on "table".
				string fromServiceObject = reader.GetAttribute("fromserviceobject");
				string fromExecBlock = reader.GetAttribute("execblock");

				// Finds the named object in that block's service instance and records its block
				// through the From setter.
				ServiceInstance servInst = ((ServiceJoinDetails)Container).ParentMethodDefinition.ExecutionBlocks[fromExecBlock].ServiceInstance;
				if (servInst != null)
				{
					From = servInst.ServiceObjects[fromServiceObject];
				}

				// Moves into the join's content so the "table" child can be inspected.
				reader.ReadStartElement("join");
				if (reader.IsStartElement("table"))
				{
					reader.GetAttribute("servicename");
					new Guid(reader.GetAttribute("serviceguid"));
					string toServiceObject = reader.GetAttribute("serviceobject");
					string toExecBlock = reader.GetAttribute("execblock");

					ServiceInstance serviceInstance = ((ServiceJoinDetails)Container).ParentMethodDefinition.ExecutionBlocks[toExecBlock].ServiceInstance;
					if (serviceInstance != null)
					{
						To = serviceInstance.ServiceObjects[toServiceObject];
						if (reader.GetAttribute("resultname") != null)
						{
							ToResultName = reader.GetAttribute("resultname");
						}

						// A non-empty table holds the conditions, and an empty one is consumed
						// whole by Skip.
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement("table");
							Conditions.ReadXml(reader);
							reader.ReadEndElement();
							// Conditions read from XML carry placeholder properties holding only a
							// name. Each is swapped for the matching property of the resolved To
							// or From object, and stays a placeholder when no match exists.
							foreach (ServiceJoinCondition joinCondition in Conditions)
							{
								if (To != null && To.Properties[joinCondition.To.Name] != null)
								{
									joinCondition.To = To.Properties[joinCondition.To.Name];
								}
								if (From != null && From.Properties[joinCondition.From.Name] != null)
								{
									joinCondition.From = From.Properties[joinCondition.From.Name];
								}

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
				// Closes the join element.
				reader.ReadEndElement();
			}

			return;
		}

		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
			// A join whose block names do not resolve to objects writes nothing, so it is left out
			// of the output.
			if (To == null || From == null)
				return;

			writer.WriteStartElement("join");
			writer.WriteAttributeString("name", Name);
			// Enum names are lower-cased; ReadXml parses them ignoring case.
			writer.WriteAttributeString("type", JoinType.ToString().ToLower());
			writer.WriteAttributeString("scope", JoinScope.ToString().ToLower());

			writer.WriteAttributeString("fromservicename", From.ServiceInstance.Name);
			writer.WriteAttributeString("fromserviceguid", From.ServiceInstance.Guid.ToString());
			writer.WriteAttributeString("fromserviceobject", From.Name);
			writer.WriteAttributeString("fromresultname", FromResultName);
			writer.WriteAttributeString("execblock", From.ServiceInstance.ExecutionBlock.Name);

			writer.WriteStartElement("table");

			// Service attributes of the To side are written only when To lives in a service
			// instance.
			if (To.ServiceInstance != null)
			{
				writer.WriteAttributeString("servicename", To.ServiceInstance.Name);
				writer.WriteAttributeString("serviceguid", To.ServiceInstance.Guid.ToString());
				writer.WriteAttributeString("execblock", To.ServiceInstance.ExecutionBlock.Name);
				writer.WriteAttributeString("resultname", ToResultName);
			}
			writer.WriteAttributeString("serviceobject", To.Name);

			// Conditions are written inside "table", where ReadXml looks for them.
			Conditions.WriteXml(writer);

			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
