/*
 * Part of Store: reads service instances and service objects from multi-result readers, and reads
 * and writes SmartObject associations through stored procedures. Associations are cached per
 * SmartObject. GetAssociations fills that cache, and PublishAssociations clears it for both ends
 * before writing. Definition reads go through ReadSmartObjects. AddFluff then checks each
 * execution block against ServiceInstanceCache and GetServiceObject, and adds the instance
 * metadata. ConstructAssociationXML and BuildSmartObjectInfo turn stored rows into definition XML
 * and plain text.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using global::ServiceBrokerStore.Properties;
    using SourceCode.Data.DacClient;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
    using SourceCode.SmartObjects.ServiceBrokerStore.Model;
    using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

    public partial class Store : IHostableType, ISmartObjectProvider
    {
        #region Service instances and objects

        /// <summary>
        /// The caller must already have moved the reader onto a row. The instance is parsed from
        /// that row only.
        /// </summary>
        private static IServiceInstance ParseServiceInstance(IDataReader reader)
        {
            var serviceInstance = new ServiceInstance();
            serviceInstance.Parse(reader);
            return serviceInstance;
        }

        /// <summary>
        /// Null when the result set has no row.
        /// </summary>
        private static IServiceInstance ReadServiceInstance(IDataReader reader)
        {
            return reader.Read() ? ParseServiceInstance(reader) : null;
        }

        private ServiceObject ReadServiceObject(IDataReader reader)
        {
            // ReadServiceObjects consumes every result set. This returns null when the first set
            // has no row.
            return ReadServiceObjects(reader).FirstOrDefault();
        }

        /// <summary>
        /// Expects result sets in this order: service objects, properties, methods, method
        /// parameters, associations. As in ReadSmartObjects, each child row points at its parent by
        /// ID, and the ID is read first so that sequential access still works. A compact read that
        /// returns only the first set gives objects without children.
        /// </summary>
        private IEnumerable<ServiceObject> ReadServiceObjects(IDataReader reader)
        {
            // Objects are keyed by row ID so that child rows in later sets can find their parent.
            // A null ID counts as 0. A duplicate ID replaces the earlier object, and all children
            // then attach to the later one.
            var serviceObjects = new Dictionary<int, ServiceObject>();
            while (reader.Read())
            {
                var id = reader.GetInt32("ID") ?? 0;
                var serviceObject = new ServiceObject();
                serviceObject.Parse(reader);
                serviceObjects[id] = serviceObject;
            }

            if (reader.NextResult())
            {
                while (reader.Read())
                {
                    // A property whose ServiceObjectID is not in the first set throws
                    // KeyNotFoundException.
                    var serviceObject = serviceObjects[reader.GetInt32("ServiceObjectID") ?? 0];
                    var property = new ServiceObjectProperty();
                    property.Parse(reader);
                    serviceObject.Properties.Add(property);
                }
            }

            // Methods get their own map because parameter rows point at a method ID, not at the
            // service object.
            var methods = new Dictionary<int, ServiceObjectMethod>();
            if (reader.NextResult())
            {
                while (reader.Read())
                {
                    var id = reader.GetInt32("ID") ?? 0;
                    var serviceObject = serviceObjects[reader.GetInt32("ServiceObjectID") ?? 0];
                    var method = new ServiceObjectMethod();
                    method.Parse(reader);
                    serviceObject.Methods.Add(method);
                    methods[id] = method;
                }
            }

            if (reader.NextResult())
            {
                while (reader.Read())
                {
                    var method = methods[reader.GetInt32("ServiceObjectMethodID") ?? 0];
                    var parameter = new ServiceObjectMethodParameter();
                    parameter.Parse(reader);
                    method.Parameters.Add(parameter);
                }
            }

            if (reader.NextResult())
            {
                while (reader.Read())
                {
                    var serviceObject = serviceObjects[reader.GetInt32("ServiceObjectID") ?? 0];
                    var association = new ServiceObjectAssociation();
                    association.Parse(reader);
                    // The list is created on the first association row, so an object with no
                    // associations keeps a null Associations.
                    serviceObject.Associations = serviceObject.Associations ?? new List<ServiceObjectAssociation>();
                    serviceObject.Associations.Add(association);
                }
            }

            return serviceObjects.Values;
        }

        private void DeleteServiceObjects(Guid serviceInstanceGuid)
        {
            // One call removes every service object of the instance. The stored procedure selects
            // them by the instance GUID.
            using (DacCommand dacCmd = DacSettings.CreateCommand("[SmartBroker].[DeleteServiceObjects]", CommandType.StoredProcedure))
            {
                dacCmd.Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
                dacCmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Associations

        /// <summary>
        /// The associations that have the SmartObject at either end. They are cached under its
        /// GUID; DeleteAssociations and PublishAssociations evict both ends.
        /// </summary>
        public IReadOnlyCollection<SmartObjectAssociation> GetAssociations(Guid smartObjectGuid)
        {
            // On a miss, the store is queried once and the materialized list is cached. Later
            // callers share that same list instance.
            if (!_smartObjectAssociationCollection.TryGetValue(smartObjectGuid, out var associations))
            {
                associations = GetAssociationsInternal(smartObjectGuid, null, null).ToList();
                _smartObjectAssociationCollection.SetValue(smartObjectGuid, associations);
            }

            return associations;
        }

        /// <summary>
        /// Reads the associations from the store, narrowed to one name and one referenced
        /// SmartObject when those are given. The properties of each association are read by its
        /// row ID.
        /// </summary>
        private IEnumerable<SmartObjectAssociation> GetAssociationsInternal(Guid smartObjectGuid, string associationName, Guid? refSmartObjectGuid)
        {
            // Rows are keyed by the ID that Read returns. That ID is then needed to fetch each
            // association's properties, and a repeated ID keeps only the last row.
            var associations = new Dictionary<long, SmartObjectAssociation>();
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetAssociations]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@SmartObjectGUID", smartObjectGuid);
                if (associationName != null)
                    cmd.Parameters.AddWithValue("@AssociationName", associationName);
                if (refSmartObjectGuid != null)
                    cmd.Parameters.AddWithValue("@RefSmartObjectGUID", refSmartObjectGuid.Value);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var association = new SmartObjectAssociation();
                        associations[association.Read(reader)] = association;
                    }
                }
            }

            // The property queries run only after the first reader is disposed, one per
            // association. Five associations therefore cost six round trips.
            foreach (var association in associations)
            {
                using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetAssociationProperties]", CommandType.StoredProcedure))
                {
                    cmd.Parameters.AddWithValue("@AssociationID", association.Key);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        association.Value.ReadProperties(reader);
                    }
                }
            }

            return associations.Values;
        }

        /// <summary>
        /// Returns the ID of the new association row, under which its properties are stored.
        /// </summary>
        private long PublishAssociations(SmartObjectAssociation association)
        {
            // Both ends are evicted before the write. A later GetAssociations for either
            // SmartObject then reads the new row instead of a stale list.
            _smartObjectAssociationCollection.Remove(association.SmartObjectGuid);
            _smartObjectAssociationCollection.Remove(association.RefSmartObjectGuid);

            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[PublishAssociation]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@AssociationName", association.AssociationName);
                // The type is stored as its enum name, not as its number.
                cmd.Parameters.AddWithValue("@AssociationType", association.AssociationType.ToString());
                cmd.Parameters.AddWithValue("@SmartObjectGUID", association.SmartObjectGuid);
                cmd.Parameters.AddWithValue("@RefSmartObjectGUID", association.RefSmartObjectGuid);
                cmd.Parameters.AddWithValue("@CompositeGUID", association.CompositeSmartObjectGuid);
                cmd.Parameters.AddWithValue("@DisplayName", association.DisplayName);
                cmd.Parameters.AddWithValue("@Description", association.Description);
                // The scalar is the new row ID. PublishAssociationProperties stores each property
                // under it.
                return cmd.ExecuteScalar<long>();
            }
        }

        private void PublishAssociationProperties(long associationId, SmartObjectAssociationProperty associationProperty)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[PublishAssociationProperty]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@AssociationID", associationId);
                // From and To are stored as seen from SmartObjectGuid's end.
                // ConstructAssociationXML swaps them when building from the other end.
                cmd.Parameters.AddWithValue("@Property", associationProperty.From);
                cmd.Parameters.AddWithValue("@RefProperty", associationProperty.To);
                cmd.Parameters.AddWithValue("@CompositeProperty", associationProperty.CompositeProperty);
                cmd.ExecuteNonQuery();
            }
        }

        public bool DeleteAssociations(Guid smartObjectGuid)
        {
            // The list comes straight from the store, bypassing the cache, so it holds what is
            // stored now.
            return DeleteAssociations(GetAssociationsInternal(smartObjectGuid, null, null).ToList());
        }

        /// <summary>
        /// Builds the associations element of a SmartObject definition, seen from that SmartObject:
        /// guid and soname name the object at the other end, and the properties map from this end.
        /// The store does not hold the serviceextend part; it is kept from the definition's own
        /// association of the same name.
        /// </summary>
        private static XDocument ConstructAssociationXML(Guid smartObjectGuid, IEnumerable<SmartObjectAssociation> associations, XElement associationsElement)
        {
            var result = new XElement("associations");
            foreach (var association in associations)
            {
                // Suppose a row is stored with SmartObjectGuid A and RefSmartObjectGuid B.
                // Building for B gives reversed = true, so guid and soname name A, property name
                // takes To, and mapto takes From. Building for A keeps From and To as stored and
                // names B.
                var reversed = association.SmartObjectGuid != smartObjectGuid;
                result.Add(new XElement("association",
                    new XAttribute("name", association.AssociationName),
                    new XAttribute("associationtype", association.AssociationType),
                    new XAttribute("guid", association.GetReferencedSmartObjectGuid(smartObjectGuid)),
                    Attribute("soname", reversed ? association.SmartObjectName : association.RefSmartObjectName),
                    Attribute("compositeobject", association.CompositeSmartObjectName),
                    association.CompositeSmartObjectGuid == Guid.Empty ? null : new XAttribute("compositeguid", association.CompositeSmartObjectGuid),
                    new XElement("metadata", new XElement("display",
                        new XElement("displayname", association.DisplayName),
                        new XElement("description", association.Description))),
                    new XElement("properties", association.Properties.Select(p => new XElement("property",
                        Attribute("name", reversed ? p.To : p.From),
                        Attribute("mapto", reversed ? p.From : p.To),
                        Attribute("compositeproperty", p.CompositeProperty)))),
                    associationsElement?.Elements("association").FirstOrDefault(a => (string)a.Attribute("name") == association.AssociationName)?.Element("serviceextend")));
            }

            return new XDocument(result);
        }

        private static XAttribute Attribute(string name, string value)
        {
            // Returning null instead of an empty attribute means a missing value produces no
            // attribute at all, because XElement skips null content.
            return value == null ? null : new XAttribute(name, value);
        }

        #endregion

        #region SmartObjects

        /// <summary>
        /// The multiple flag chooses between reading every SmartObject the procedure returns and
        /// reading only one.
        /// </summary>
        private IEnumerable<SmartObject> GetSmartObjectsCompact(string storedProcedureName, DacParameterCollection parameters, bool multiple)
        {
            using (DacCommand cmd = DacSettings.CreateCommand(storedProcedureName, CommandType.StoredProcedure))
            {
                cmd.Parameters.AddRange(parameters);
                if (multiple)
                    return ReadSmartObjects(cmd);

                var smartObject = ReadSmartObject(cmd);
                // A missing SmartObject gives an empty sequence, never a sequence holding null.
                return smartObject == null ? Enumerable.Empty<SmartObject>() : new[] { smartObject };
            }
        }

        /// <summary>
        /// A definition that fails is left out when ignoreSmartObjectErrors is set; otherwise its
        /// error ends the call.
        /// </summary>
        private string GetSmartObjectDefinitions(string storedProcedureName, DacParameterCollection parameters, bool ignoreSmartObjectErrors, bool throwInconsistentException)
        {
            IEnumerable<SmartObject> smartObjects;
            using (DacCommand cmd = DacSettings.CreateCommand(storedProcedureName, CommandType.StoredProcedure))
            {
                // Parameters are optional, for procedures that take none.
                if (parameters != null)
                    cmd.Parameters.AddRange(parameters);
                smartObjects = ReadSmartObjects(cmd);
            }

            var definitions = new XElement("smartobjectdefinitions");
            foreach (var smartObject in smartObjects)
            {
                try
                {
                    // Each SmartObject is serialized, completed by AddFluff, and its root
                    // appended. With throwInconsistentException set, an inconsistency surfaces
                    // here as an exception.
                    definitions.Add(AddFluff(XmlHelper.CreateXDocument(smartObject.ToXml()), throwInconsistentException).Root);
                }
                catch (Exception) when (ignoreSmartObjectErrors)
                {
                }
            }

            // With no SmartObjects, the result is still an empty smartobjectdefinitions element.
            return definitions.OuterXml();
        }

        /// <summary>
        /// Completes a SmartObject definition read from the store: each execution block gets the
        /// metadata of its service instance ahead of its objects, and is checked against the service
        /// object it maps to. A block whose service instance, service object, method, property or
        /// parameter is gone makes the definition inconsistent, which throws only when asked to.
        /// </summary>
        private XDocument AddFluff(XDocument smartObjectDefinition, bool throwInconsistentException)
        {
            var smartObjectName = smartObjectDefinition.Root.GetAttribute("name")?.Value;
            // The matches are copied to a list first, because CheckExecutionBlock inserts metadata
            // into these elements while the loop runs. Every block is still checked and completed
            // when errors are not thrown.
            foreach (var executionBlock in smartObjectDefinition.XPathSelectElements("//method/serviceinstances/serviceinstance").ToList())
            {
                var error = CheckExecutionBlock(executionBlock);
                if (error != null && throwInconsistentException)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.ErrorInconsitencySOSvcObject, smartObjectName, error));
            }

            return smartObjectDefinition;
        }

        /// <summary>
        /// Returns what of the block no longer matches the store, or null when all of it does.
        /// </summary>
        private string CheckExecutionBlock(XElement executionBlock)
        {
            // A malformed guid attribute throws FormatException instead of returning an error
            // text.
            var serviceInstanceGuid = Guid.Parse(executionBlock.GetAttribute("guid").Value);
            if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out var serviceInstance))
                return string.Format(CultureInfo.InvariantCulture, Resources.ErrorMappedServiceInstanceNotFound, serviceInstanceGuid);

            // Metadata is added only when the cached instance is a concrete ServiceInstance with
            // metadata. It goes in as the block's first child, before the objects element.
            var metadata = (serviceInstance as ServiceInstance)?.Metadata;
            if (metadata != null)
                executionBlock.AddFirst(XmlHelper.CreateXElement(XmlHelper.ToXml(metadata.WriteXml)));

            // Only the first object element of a block is checked.
            var objectElement = executionBlock.XPathSelectElement("objects/object");
            var objectName = objectElement.GetAttribute("name").Value;
            // The version attribute is optional. When it is absent, null is passed.
            var serviceObject = GetServiceObject(serviceInstanceGuid, objectName, objectElement.GetAttribute("version")?.Value);
            if (serviceObject == null)
                return string.Format(CultureInfo.InvariantCulture, Resources.ErrorMappedServiceObjectNotFound, objectName, serviceInstanceGuid);

            // Names are compared with ==, which is ordinal and case-sensitive. Properties are
            // checked before methods, and only the first mismatch is reported.
            foreach (var property in objectElement.XPathSelectElements("properties/property").Select(i => i.GetAttribute("name").Value))
            {
                if (!serviceObject.Properties.Any(i => i.Name == property))
                    return string.Format(CultureInfo.InvariantCulture, Resources.ErrorMappedPropertyNotFound, property, objectName);
            }

            foreach (var methodElement in objectElement.XPathSelectElements("methods/method"))
            {
                var methodName = methodElement.GetAttribute("name").Value;
                var method = serviceObject.Methods.FirstOrDefault(i => i.Name == methodName);
                if (method == null)
                    return string.Format(CultureInfo.InvariantCulture, Resources.ErrorMappedMethodNotFound, methodName, objectName);

                // Each parameter is checked only against the method of the same name on the stored
                // service object.
                foreach (var parameter in methodElement.XPathSelectElements("parameters/parameter").Select(i => i.GetAttribute("name").Value))
                {
                    if (!method.Parameters.Any(i => i.Name == parameter))
                        return string.Format(CultureInfo.InvariantCulture, Resources.ErrorMappedParameterNotFound, parameter, methodName);
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the rows of a dependency query as text: one row a line, its values separated by
        /// commas, for example "Orders, Order Details".
        /// </summary>
        private static string BuildSmartObjectInfo(DataTable table)
        {
            using (table)
            {
                // DBNull values are dropped before joining. A row of "Orders", DBNull and "Lines"
                // gives "Orders, Lines". The table is disposed once the text is built.
                return string.Join(System.Environment.NewLine, table.Rows.Cast<DataRow>().Select(row => string.Join(", ", row.ItemArray.Where(i => !Convert.IsDBNull(i)))));
            }
        }

        #endregion
    }
}
