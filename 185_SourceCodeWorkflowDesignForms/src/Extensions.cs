/*
 * Turns workflow design objects into XML fragment strings, plus one small deployment-task update.
 * Each Write… method builds its fragment in a StringBuilder through an XmlWriter and returns an
 * empty string when its input is null or has no parts or items. Field parts are rendered by
 * WriteAttributes, which takes its attribute names from a Source or Target prefix and its mapping
 * type from the part's runtime type. WriteSourceValue and WriteSource reuse it for the source
 * side. Lists of WorkflowMapping and EventingItem hand each element to that object's own writer,
 * so the results nest inside one outer element.
 */
namespace SourceCode.Workflow.Design.Forms
{
	using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Forms.FieldParts;

	#region Using Directives

	using System;
	using System.Text;
	using System.Xml;
	using System.Xml.Linq;

	using SourceCode.Forms.Authoring.Eventing;
	using SourceCode.Framework;
	using SourceCode.Framework.Deployment;

	#endregion

	public static class Extensions
	{
		/// <summary>
		/// Gets the full name of the process.
		/// </summary>
		/// <param name="process">Process object derived from.</param>
		/// <returns>The full name of the process.</returns>
		internal static string GetFqn(this Process process)
		{
			// A null process raises ArgumentNullException; otherwise the result is simply the
			// process's FullName.
			if (process == null)
			{
				throw new ArgumentNullException("process");
			}

			return process.FullName;
		}

		internal static void AddResource(this DeploymentTask deploymentTask, string name, object value)
		{
			// Works as an upsert by name. An existing resource only has its Value replaced and
			// keeps its original value type, while a new one is added as Content. Calling twice
			// with the same name leaves one entry that holds the last value.
			if (deploymentTask.Resources.Contains(name))
			{
				deploymentTask.Resources[name].Value = value;
			}
			else
			{
				deploymentTask.Resources.Add(new DeploymentTaskResource(name, ResourceValueTypes.Content, value));
			}
		}

		internal static string WriteOutcomesControlMapping(this K2Field outcomesControl)
		{
			// Only the first part is written. A null field, or one with no parts, gives an empty
			// string rather than an empty Mapping element.
			if (outcomesControl != null && outcomesControl.Parts.Count > 0)
			{
				var sb = new StringBuilder();
				var xmlWriterSettings = new XmlWriterSettings();
				// Omitting the declaration lets the fragment be embedded inside other XML.
				// Entitize writes newline characters as entities, so they survive being read back
				// by a normalizing reader.
				xmlWriterSettings.OmitXmlDeclaration = true;
				xmlWriterSettings.NewLineHandling = NewLineHandling.Entitize;

				// The using block must end before sb.ToString() is read, because disposing the
				// writer flushes any buffered output into the builder.
				using (var xmlWriter = XmlWriter.Create(sb, xmlWriterSettings))
				{
					xmlWriter.WriteStartElement("Mapping");

					xmlWriter.WriteAttributeString("SourceType", MappingSourceType.Action.ToString());
					// The source side is fixed here, so the outcomes field supplies only the
					// target attributes.
					xmlWriter.WriteAttributeString("SourceID", "getworkflowactions");

					// With isTarget true the attributes are named TargetType, TargetID and
					// TargetInstanceID, and the ValueTypePart branch in WriteAttributes is never
					// taken.
					outcomesControl.Parts[0].WriteAttributes(xmlWriter, true);

					xmlWriter.WriteEndElement();
				}

				return sb.ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		public static string WriteFolioMapping(this K2Field folio)
		{
			// Same shape as WriteOutcomesControlMapping, but here the fixed side is the target,
			// the Folio property, and the field becomes the source.
			if (folio != null && folio.Parts.Count > 0)
			{
				var sb = new StringBuilder();
				var xmlWriterSettings = new XmlWriterSettings();
				xmlWriterSettings.OmitXmlDeclaration = true;
				xmlWriterSettings.NewLineHandling = NewLineHandling.Entitize;

				using (var xmlWriter = XmlWriter.Create(sb, xmlWriterSettings))
				{
					xmlWriter.WriteStartElement("Mapping");

					xmlWriter.WriteAttributeString("TargetType", MappingSourceType.ProcessProperty.ToString());
					xmlWriter.WriteAttributeString("TargetID", "Folio");

					K2Field source = folio;
					// For example, a folio with one process-scope DataFieldPart gives a Mapping
					// with TargetType, TargetID "Folio", SourceType ProcessDataField and SourceID
					// set to the data field name. A folio with several parts gets a nested
					// SourceValue element instead.
					source.WriteSourceValue(xmlWriter);

					xmlWriter.WriteEndElement();
				}

				return sb.ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		public static string WriteHandlerItems(this PersistableObjectList<EventingItem> handlerItems)
		{
			if (handlerItems != null && handlerItems.Count > 0)
			{
				var sb = new StringBuilder();
				var xmlWriterSettings = new XmlWriterSettings();
				xmlWriterSettings.OmitXmlDeclaration = true;
				xmlWriterSettings.NewLineHandling = NewLineHandling.Entitize;

				using (var xmlWriter = XmlWriter.Create(sb, xmlWriterSettings))
				{
					xmlWriter.WriteStartElement("Items");

					// Each EventingItem writes one Item element with ID and IsEnabled attributes,
					// so the result is an Items element with one child per entry, in list order.
					foreach (EventingItem mapping in handlerItems)
					{
						mapping.WriteXml(xmlWriter);
					}

					xmlWriter.WriteEndElement();
				}

				return sb.ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		public static string Write(this PersistableObjectList<WorkflowMapping> mappings)
		{
			if (mappings != null && mappings.Count > 0)
			{
				var sb = new StringBuilder();
				var xmlWriterSettings = new XmlWriterSettings();
				xmlWriterSettings.OmitXmlDeclaration = true;
				xmlWriterSettings.NewLineHandling = NewLineHandling.Entitize;

				using (var xmlWriter = XmlWriter.Create(sb, xmlWriterSettings))
				{
					xmlWriter.WriteStartElement("Mappings");

					foreach (WorkflowMapping mapping in mappings)
					{
						// Each mapping writes its own Mapping element, so the result is a Mappings
						// element wrapping them in list order.
						mapping.WriteMapping(xmlWriter);
					}

					xmlWriter.WriteEndElement();
				}

				return sb.ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Wraps one part's source-side attributes in their own Source element. This is used when a
		/// field has several parts, which cannot all share the attributes of one element.
		/// </summary>
		private static void WriteSource(this K2FieldPart fieldPart, XmlWriter writer)
		{
			writer.WriteStartElement("Source");

			fieldPart.WriteAttributes(writer, false);

			writer.WriteEndElement();
		}

		internal static void WriteSourceValue(this K2Field field, XmlWriter writer)
		{
			// There are three cases. A single part that is not a ValueTypePart puts its attributes
			// straight onto the element the caller has open. A single ValueTypePart gets
			// SourceType ServerMethod, SourceID "Sources" and a SourceValue child holding its
			// design-time value. Any other count, including zero, gets the same two attributes and
			// one Source child per part inside SourceValue.
			if (field.Parts.Count == 1 && !(field.Parts[0] is ValueTypePart))
			{
				field.Parts[0].WriteAttributes(writer, false);
			}
			else
			{
				// These attributes must come before WriteStartElement below, because XmlWriter
				// accepts no more attributes on an element once child content has started.
				writer.WriteAttributeString("SourceType", MappingSourceType.ServerMethod.ToString());
				writer.WriteAttributeString("SourceID", "Sources");

				writer.WriteStartElement("SourceValue");
				if (field.Parts.Count == 1)
				{
					writer.WriteValue(field.Parts[0].DesignTimeValue);
				}
				else
				{
					foreach (K2FieldPart part in field.Parts)
					{
						part.WriteSource(writer);
					}
				}
				writer.WriteEndElement();
			}
		}

		internal static void WriteAttributes(this K2FieldPart fieldPart, XmlWriter writer, bool isTarget)
		{
			// The prefix chooses source or target names. With isTarget false, a ViewFieldPart gets
			// SourceType, SourceInstanceID and SourceID; with true, the same part gets TargetType,
			// TargetInstanceID and TargetID.
			string attributeNamePrefix = isTarget ? "Target" : "Source";
			string typeAttributeName = string.Format("{0}Type", attributeNamePrefix);
			string idAttributeName = string.Format("{0}ID", attributeNamePrefix);
			string instanceIDAttributeName = string.Format("{0}InstanceID", attributeNamePrefix);

			// The first matching type check wins, and a part that matches none of them writes no
			// attributes at all.
			if (!isTarget && fieldPart is ValueTypePart)
			{
				writer.WriteAttributeString(typeAttributeName, MappingSourceType.ServerMethod.ToString());
				// A literal source value writes only a type attribute and then its design-time
				// value as text of the open element, with no ID attribute.
				writer.WriteValue(fieldPart.DesignTimeValue);
			}
			else if (fieldPart is ViewSourcePart)
			{
				var part = fieldPart as ViewSourcePart;
				writer.WriteAttributeString(typeAttributeName, MappingSourceType.View.ToString());
				writer.WriteAttributeString(instanceIDAttributeName, part.InstanceID.ToString());
				writer.WriteAttributeString(idAttributeName, part.ID.ToString());
			}
			else if (fieldPart is FormsItemReferencePart)
			{
				var part = fieldPart as FormsItemReferencePart;
				writer.WriteAttributeString(typeAttributeName, MappingSourceType.FormItemReference.ToString());
				writer.WriteAttributeString(idAttributeName, part.Name);
			}
			else if (fieldPart is ControlPart)
			{
				var part = fieldPart as ControlPart;
				writer.WriteAttributeString(typeAttributeName, MappingSourceType.Control.ToString());
				writer.WriteAttributeString(idAttributeName, part.ID.ToString());
				// The instance ID is added only for controls whose IsViewControl is true.
				if (part.IsViewControl)
				{
					writer.WriteAttributeString(instanceIDAttributeName, part.InstanceID.ToString());
				}
			}
			else if (fieldPart is ViewFieldPart)
			{
				var part = fieldPart as ViewFieldPart;
				writer.WriteAttributeString(typeAttributeName, MappingSourceType.ViewField.ToString());
				writer.WriteAttributeString(instanceIDAttributeName, part.InstanceID.ToString());
				writer.WriteAttributeString(idAttributeName, part.ID.ToString());
			}
			else if (fieldPart is FormParameterPart)
			{
				writer.WriteAttributeString(typeAttributeName, MappingSourceType.ContainingFormParameter.ToString());
				writer.WriteAttributeString(idAttributeName, fieldPart.DesignTimeValue);
			}
			else if (fieldPart is DataFieldPart)
			{
				var part = fieldPart as DataFieldPart;
				// Scope is compared as an exact string. A data field whose Scope is neither
				// "Process" nor "Destination" writes no attributes.
				if (part.Scope == "Process")
				{
					writer.WriteAttributeString(typeAttributeName, MappingSourceType.ProcessDataField.ToString());
					writer.WriteAttributeString(idAttributeName, part.DataFieldName);
				}
				else if (part.Scope == "Destination")
				{
					writer.WriteAttributeString(typeAttributeName, MappingSourceType.ExternalDataField.ToString());
					writer.WriteAttributeString(idAttributeName, part.DataFieldName);
				}
			}
			else if (fieldPart is XmlFieldPart)
			{
				// XML fields also get a Path attribute, SourcePath or TargetPath, that carries the
				// XPath. They follow the same scope rule as data fields.
				string xpathAttributeName = string.Format("{0}Path", attributeNamePrefix);

				var part = fieldPart as XmlFieldPart;
				if (part.Scope == "Process")
				{
					writer.WriteAttributeString(typeAttributeName, MappingSourceType.ProcessXmlField.ToString());
					writer.WriteAttributeString(idAttributeName, part.XmlFieldName);
					writer.WriteAttributeString(xpathAttributeName, part.XPath);
				}
				else if (part.Scope == "Destination")
				{
					writer.WriteAttributeString(typeAttributeName, MappingSourceType.ExternalXmlField.ToString());
					writer.WriteAttributeString(idAttributeName, part.XmlFieldName);
					writer.WriteAttributeString(xpathAttributeName, part.XPath);
				}
			}
			else if (fieldPart is ObjectPropertyPart)
			{
				var part = fieldPart as ObjectPropertyPart;
				writer.WriteAttributeString(typeAttributeName, MappingSourceType.ObjectProperty.ToString());
				writer.WriteAttributeString(instanceIDAttributeName, part.InstanceID.ToString());
				writer.WriteAttributeString(idAttributeName, part.Name);
			}
			else if (fieldPart is GenericMappingPart)
			{
				var part = fieldPart as GenericMappingPart;
				string nameAttributeName = attributeNamePrefix + "Name";
				// Data must parse as one XML element that already carries the prefixed type and ID
				// attributes; those two are copied unconditionally. Name, InstanceID and Path are
				// copied only if present. For example, a target part whose Data holds TargetType,
				// TargetID and TargetPath yields exactly those three attributes.
				XElement mapping = XElement.Parse(part.Data);
				writer.WriteAttributeString(typeAttributeName, mapping.Attribute(typeAttributeName).Value);
				writer.WriteAttributeString(idAttributeName, mapping.Attribute(idAttributeName).Value);
				XAttribute nameAttribute = mapping.Attribute(nameAttributeName);
				if (nameAttribute != null)
				{
					writer.WriteAttributeString(nameAttributeName, nameAttribute.Value);
				}
				XAttribute instanceIDAttribute = mapping.Attribute(instanceIDAttributeName);
				if (instanceIDAttribute != null)
				{
					writer.WriteAttributeString(instanceIDAttributeName, instanceIDAttribute.Value);
				}
				string xpathAttributeName = attributeNamePrefix + "Path";
				XAttribute xpathAttribute = mapping.Attribute(xpathAttributeName);
				if (xpathAttribute != null)
				{
					writer.WriteAttributeString(xpathAttributeName, xpathAttribute.Value);
				}
			}
		}
	}
}
