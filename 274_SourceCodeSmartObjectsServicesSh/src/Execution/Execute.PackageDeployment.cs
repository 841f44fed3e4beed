/*
 * These Execute methods connect to the package deployment server through PackageDeploymentManager,
 * using the class's ConnectionString. Most of them read a session name from the "k2_Int_Result"
 * property of the first service object, open that deployment session, and turn its model or
 * results into a DataTable. The three remapping methods walk the session model's service-object
 * complex types that reference SharePoint lists: one lists their original list names, one lists
 * target lists, and one lists renamed fields and lists. The rights and category methods need no
 * session. Deployment has two calls: BeginDeployPackage returns a SessionID, and EndDeployPackage
 * must later receive both that SessionID and the same session name to resume the session and
 * finish.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Design;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Data.SmartObjectsClient;
    using SourceCode.Deployment.Management;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
    using SourceCode.SmartObjects.Services.SharePoint.SPAPI;
    using SourceCode.SmartObjects.Services.SharePoint.SPAPI.Conversion;
    using Column = SourceCode.ComponentModel.Design.PropertyChangeInstruction;

    /// <summary>
    /// Execute, and all of its methods.
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// Gets Source lists for remapping.
        /// </summary>
        /// <param name="service">The SharePoint service instance.</param>
        /// <returns>
        /// Data table containing all the Source lists.
        /// </returns>
        public DataTable GetSourceListsForRemapping(ServiceInstance service)
        {
            // Rejects a null service before anything else touches ServiceObjects.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            // The session name travels in the "k2_Int_Result" property of the first service
            // object; if that property is missing, the exception names "SessionName" instead of
            // the property.
            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null)
            {
                throw new ArgumentNullException("SessionName");
            }

            var sessionName = service.ServiceObjects[0].Properties["k2_Int_Result"].Value.ToString();

            // The manager, its connection and the session sit in nested using blocks, so they are
            // disposed in reverse order whether the method returns or throws.
            using (PackageDeploymentManager pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    // The connection has to be opened before OpenSession is called; this variant
                    // opens the session with no extra options.
                    pdm.Connection.Open(this.ConnectionString);

                    using (var session = pdm.OpenSession(sessionName))
                    {
                        // A null result means no session by that name exists, and this is reported
                        // as an InvalidOperationException with a resource message.
                        if (session == null)
                        {
                            throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                        }

                        // DisconnectOnClose is set right after a session opens and before any work
                        // on it, as in every session-opening method here.
                        session.DisconnectOnClose = true;

                        // Columns added by name alone are string-typed, so values such as false
                        // are stored as text ("False").
                        using (var dt = new DataTable("Results"))
                        {
                            // Holds the original list names already emitted. Lookups use the LINQ
                            // Contains overload with OrdinalIgnoreCase, so "Tasks" and "tasks"
                            // count as the same list even though the set itself compares
                            // case-sensitively.
                            var hashset = new HashSet<string>();

                            dt.Locale = CultureInfo.InvariantCulture;
                            dt.Columns.Add("k2_Int_Result");
                            dt.Columns.Add("ComplexTypeId");
                            dt.Columns.Add("ComplexTypeDisplayName");
                            dt.Columns.Add("ComplexTypeName");
                            dt.Columns.Add("ComplexTypeNamespace");
                            dt.Columns.Add("BasetypeName");
                            dt.Columns.Add("BasetypeNamespace");
                            dt.Columns.Add("ComplexTypeImageUrl");
                            dt.Columns.Add("ConflictMessageUrl");
                            dt.Columns.Add("ConflictMessage");
                            dt.Columns.Add("ConflictHasTarget");
                            dt.Columns.Add("ConflictIsResolved");
                            dt.Columns.Add("ConflictExistingItemDisplayname");
                            dt.Columns.Add("ConflictExistingItemName");
                            dt.Columns.Add("ConflictExistingItemNamespace");

                            // Only complex types that inherit ServiceObject in the
                            // urn:SourceCode/SmartObjects namespace are examined.
                            foreach (var type in session.Model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
                            {
                                // Check if it contains a SharePoint list.
                                if (type.References.OfType<TypeRef>().Any(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
                                {
                                    // Visits every SharePoint List reference of the service
                                    // object; one service object can hold several.
                                    foreach (var list in type.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
                                    {
                                        // Does it have any issues.
                                        var oldValue = string.Empty;
                                        // A recorded property change whose new string value equals
                                        // the list's current name, ignoring case, is treated as a
                                        // rename, and its OldValue gives the original name. If
                                        // several changes match, the last one wins. Example: a
                                        // list renamed from "Tasks" to "Projects" has a change
                                        // with NewValue "Projects", so oldValue becomes "Tasks".
                                        foreach (Column col in list.GetChanges().OfType<Column>().Where(x => x.NewValue is string && ((string)x.NewValue).Equals(list.Name, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            oldValue = col.OldValue.ToString();
                                        }

                                        // With no matching change, or a blank old value, the
                                        // list's current name is used as the source name.
                                        if (string.IsNullOrWhiteSpace(oldValue))
                                        {
                                            oldValue = list.Name;
                                        }

                                        // Check if the column is already present.
                                        // (Could be the same list used on IViews or IForms).
                                        if (!hashset.Contains(oldValue, StringComparer.OrdinalIgnoreCase))
                                        {
                                            // One row for each distinct original list name,
                                            // whatever number of service objects or references
                                            // point at it.
                                            var row = dt.NewRow();

                                            // The session name is echoed in every row so the
                                            // caller can pass it to the next call.
                                            row["k2_Int_Result"] = sessionName;
                                            // Id and namespace come from the current list
                                            // reference, but the two name columns below carry the
                                            // original, pre-rename name.
                                            row["ComplexTypeId"] = list.Id;
                                            row["ComplexTypeDisplayName"] = oldValue;
                                            row["ComplexTypeName"] = oldValue;
                                            row["ComplexTypeNamespace"] = list.Namespace;
                                            row["BasetypeName"] = list.BaseType.Name;
                                            row["BasetypeNamespace"] = list.BaseType.Namespace;
                                            // Conflict and image columns are filled with empty or
                                            // false placeholders; nothing in this method resolves
                                            // conflicts.
                                            row["ComplexTypeImageUrl"] = string.Empty;
                                            row["ConflictMessageUrl"] = string.Empty;
                                            row["ConflictMessage"] = string.Empty;
                                            row["ConflictHasTarget"] = false;
                                            row["ConflictIsResolved"] = false;
                                            row["ConflictExistingItemDisplayname"] = string.Empty;
                                            row["ConflictExistingItemName"] = string.Empty;
                                            row["ConflictExistingItemNamespace"] = string.Empty;

                                            dt.Rows.Add(row);

                                            // The name is recorded only after its row is added, so
                                            // later references with the same original name are
                                            // skipped.
                                            hashset.Add(oldValue);
                                        }
                                    }
                                }
                            }

                            // Synchronize is called after the whole model has been read and before
                            // returning; GetRemappedColumns returns without doing this.
                            session.Synchronize();

                            return dt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets remapped Columns.
        /// </summary>
        /// <param name="service">The SharePoint serice instance.</param>
        /// <returns>
        /// Data table containing all the remapped Columns.
        /// </returns>
        [SuppressMessage("Major Code Smell", "S1066:Collapsible \"if\" statements should be merged", Justification = "For Readability")]
        public DataTable GetRemappedColumns(ServiceInstance service)
        {
            // Same guard order as the other session methods: a null service, then a missing
            // session-name property.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null)
            {
                throw new ArgumentNullException("SessionName");
            }

            var sessionName = service.ServiceObjects[0].Properties["k2_Int_Result"].Value.ToString();

            using (PackageDeploymentManager pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    pdm.Connection.Open(this.ConnectionString);

                    // Unlike the source-list method, this opens the session with
                    // OpenSessionOptions.KeepStagingFolder.
                    using (var session = pdm.OpenSession(sessionName, OpenSessionOptions.KeepStagingFolder))
                    {
                        if (session == null)
                        {
                            throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                        }

                        session.DisconnectOnClose = true;

                        // This table is not in a using block and has no locale set; its three
                        // string columns hold the original name, the new name and an icon
                        // resource.
                        var changesTable = new DataTable();
                        changesTable.Columns.Add("RemappedColumns_OriginalColumnName");
                        changesTable.Columns.Add("RemappedColumns_RemappedColumnName");
                        changesTable.Columns.Add("RemappedColumns_ImageURL");

                        // Keyed on the new (current) name and checked with the set's own
                        // case-sensitive lookup, so "Title" and "title" would give two rows.
                        var hashset = new HashSet<string>();

                        HashSet<TypeRef> parentListRef;
                        HashSet<TypeRef> listWebsWithList;
                        // GetPrimaryList works over the whole session model and returns the list
                        // references that decide which lists are examined below; it also fills the
                        // two out sets.
                        var primaryLists = GetPrimaryList(session.Model, out parentListRef, out listWebsWithList);

                        // The outer loops pick every SharePoint list on every service object; the
                        // primary-list test decides whether that object's property references are
                        // scanned.
                        foreach (var type in session.Model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
                        {
                            // Check if it contains a SharePoint list.
                            foreach (var list in type.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
                            {
                                // Only check out lists, with no parent!
                                if (primaryLists.Contains(list))
                                {
                                    // Look at any reference column that references a list.
                                    foreach (var column in type.References.OfType<PropertyRef>())
                                    {
                                        // Every property reference on the service object is
                                        // inspected, not only those tied to the current list; its
                                        // target is viewed as a TypeRef.
                                        var targetColumn = column.Target as TypeRef;

                                        // Check if they are from the propper namespaces.
                                        if (!targetColumn.IsInheritedFrom("Field", "urn:SourceCode/SharePoint") && !targetColumn.IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
                                        {
                                            continue;
                                        }

                                        // GetChanges yields the changes recorded against the
                                        // target in this session.
                                        var changeList = targetColumn.GetChanges();

                                        // Did it change.
                                        if (!changeList.Any())
                                        {
                                            continue;
                                        }

                                        // Loop through all the changes.
                                        foreach (Column property in changeList.OfType<Column>())
                                        {
                                            // Only a change to the "Name" property, matched
                                            // ignoring case, counts as a remap; changes to other
                                            // properties are ignored.
                                            if (property.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Since we don't want the same column twice.
                                                if (!hashset.Contains(targetColumn.Name))
                                                {
                                                    // The new name is the target's current name and the
                                                    // old name comes from the change. Example: a field
                                                    // renamed from "Status" to "State" gives the row
                                                    // ("Status", "State", field icon).
                                                    var newName = targetColumn.Name;
                                                    var oldName = property.OldValue.ToString();
                                                    // Starts with the custom-field icon and switches to
                                                    // the list icon when the renamed target is a list.
                                                    var imageUrl = Resources.SPCustomField16;

                                                    if (targetColumn.IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
                                                    {
                                                        imageUrl = Resources.SPList16;
                                                    }

                                                    // Values are added by position, matching the column
                                                    // order of original name, remapped name, image URL.
                                                    changesTable.Rows.Add(new object[] { oldName, newName, imageUrl });

                                                    // Because the set stores the new name, a second
                                                    // rename change on the same target or a repeat
                                                    // through another service object adds no row.
                                                    hashset.Add(newName);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The session is left unsynchronized here, unlike the two list-remapping
                        // methods.
                        return changesTable;
                    }
                }
            }
        }

        /// <summary>
        /// Gets Target lists for remapping.
        /// </summary>
        /// <param name="service">The SharePoint service instance.</param>
        /// <returns>
        /// Data table containing all the target lists.
        /// </returns>
        [SuppressMessage("Critical Bug", "S2259:Null pointers should not be dereferenced", Justification = "For Readability")]
        public DataTable GetTargetListsForRemapping(ServiceInstance service)
        {
            // Same null and session-name checks as the other session methods.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null)
            {
                throw new ArgumentNullException("SessionName");
            }

            var sessionName = service.ServiceObjects[0].Properties["k2_Int_Result"].Value.ToString();

            using (PackageDeploymentManager pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    pdm.Connection.Open(this.ConnectionString);

                    using (var session = pdm.OpenSession(sessionName))
                    {
                        if (session == null)
                        {
                            throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                        }

                        session.DisconnectOnClose = true;

                        // Columns describe the target list as found through the service instance,
                        // not the list reference on the service object itself.
                        using (var dt = new DataTable("Results"))
                        {
                            // Target list names already emitted, compared with OrdinalIgnoreCase
                            // through the LINQ Contains overload.
                            var hashset = new HashSet<string>();

                            dt.Locale = CultureInfo.InvariantCulture;
                            dt.Columns.Add("k2_Int_Result");
                            dt.Columns.Add("ComplexTypeId");
                            dt.Columns.Add("TargetItemDisplayName");
                            dt.Columns.Add("TargetItemName");
                            dt.Columns.Add("TargetItemNamespace");
                            dt.Columns.Add("BasetypeName");
                            dt.Columns.Add("BasetypeNamespace");

                            // Each service object in the model that references at least one
                            // SharePoint list is processed once, however many list references it
                            // has.
                            foreach (var type in session.Model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
                            {
                                // Check if it contains a SharePoint list.
                                // Note that the references this time are for the list from SharePoint - NOT the first list that is defined in the service object.
                                // NOTE: This method assumes that a SmartObject will always reference a SharePoint Service Instance, as a list requires a site to be defined, which 
                                // is also defined by a SharePoint service instance.
                                if (type.References.OfType<TypeRef>().Any(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
                                {
                                    // NOTE: This method assumes that a SmartObject will always reference a SharePoint Service Instance, as a list requires a site to be defined, which 
                                    // is also defined by a SharePoint service instance.
                                    // NOTE: Forms can also have references to Lists.
                                    var serviceInstanceTypeRefName = type.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")).Name;
                                    // A blank service instance name stops the whole call with an
                                    // exception whose message is formatted with the service
                                    // object's name.
                                    if (string.IsNullOrWhiteSpace(serviceInstanceTypeRefName))
                                    {
                                        throw new Exception(string.Format(Resources.error_ServiceInstanceNotFound, type.Name));
                                    }

                                    // Builds the namespace from the fixed ServiceObject base and
                                    // the service instance name, then a TypeRef with the service
                                    // object's own name in it. This addresses the service object
                                    // as defined under that service instance.
                                    var fNamespace = new FormalNamespace($"urn:SourceCode/SmartObjects/ServiceObject", serviceInstanceTypeRefName).ToString();
                                    var serviceInstanceTypeRef = new TypeRef(type.Name, fNamespace);
                                    // GetItem resolves that TypeRef in the session; a null result
                                    // makes the service object contribute no rows.
                                    var serviceInstance = (ComplexType)session.GetItem(GetItemOptions.Create(serviceInstanceTypeRef)).Result;
                                    if (serviceInstance != null)
                                    {
                                        // Find List TypeRefs in Properties, Methods or any of their parameters.
                                        foreach (var reference in serviceInstance.References.OfType<MemberRefBase>())
                                        {
                                            // Get a reference (if any) to a SharePoint list.
                                            TypeRef listInSharePointServiceReference = null;
                                            // A reference counts as a list reference when it
                                            // inherits SharePoint List itself or when its target
                                            // does, covering lists used directly and lists used
                                            // through properties, methods or parameters.
                                            if (reference.IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
                                            {
                                                // The reference itself is used as the list TypeRef.
                                                listInSharePointServiceReference = (TypeRef)(object)reference;
                                            }
                                            else if (reference.Target != null && ((TypeRef)reference.Target).IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
                                            {
                                                // The target is used as the list TypeRef; a non-null
                                                // Target of another type would make the cast throw.
                                                listInSharePointServiceReference = (TypeRef)reference.Target;
                                            }

                                            // Was a list reference found.
                                            if (listInSharePointServiceReference != null)
                                            {
                                                // Get a reference to the actual list being referenced.
                                                ComplexType list = (ComplexType)session.GetItem(GetItemOptions.Create(listInSharePointServiceReference)).Result;
                                                // A list reference that cannot be resolved in the
                                                // session is skipped without error.
                                                if (list != null)
                                                {
                                                    // Make sure the list is not already present - reference to the same list can be found on multiple methods and/or properties.
                                                    if (!hashset.Contains(list.Name, StringComparer.OrdinalIgnoreCase))
                                                    {
                                                        // Names, namespace, Id and base type all come from
                                                        // the resolved list item, so they reflect the list
                                                        // as it exists in the session.
                                                        var dtRow = dt.NewRow();
                                                        dtRow["k2_Int_Result"] = sessionName;
                                                        dtRow["ComplexTypeId"] = list.Id;
                                                        dtRow["TargetItemDisplayName"] = list.Name;
                                                        dtRow["TargetItemName"] = list.Name;
                                                        dtRow["TargetItemNamespace"] = list.Namespace;
                                                        dtRow["BasetypeName"] = list.BaseType.Name;
                                                        dtRow["BasetypeNamespace"] = list.BaseType.Namespace;

                                                        dt.Rows.Add(dtRow);

                                                        // Recording the name here stops the same list from
                                                        // being added again when other members or service
                                                        // objects refer to it.
                                                        hashset.Add(list.Name);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Synchronizes the session after the table is built and before the
                            // usings dispose it.
                            session.Synchronize();

                            return dt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets categories and data without the adequate permission and rights.
        /// </summary>
        /// <param name="service">The SharePoint service instance.</param>
        /// <returns>
        /// Data table containing all the categories without the neccessary rights or permissions.
        /// </returns>
        public DataTable GetCategoriesAndDataWithoutRightsForDeploymentServer(ServiceInstance service)
        {
            // Only the service argument is checked; no session name is needed because this works
            // on the connection alone.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            using (PackageDeploymentManager pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    // Opens the connection directly; no session is opened.
                    pdm.Connection.Open(this.ConnectionString);

                    // Asks the server for categories and data the current user lacks rights to,
                    // passing false.
                    var data = pdm.GetCategoriesAndDataWithoutRights(false);

                    using (var dt = new DataTable())
                    {
                        dt.Locale = CultureInfo.InvariantCulture;
                        dt.Columns.Add("Type");
                        dt.Columns.Add("Name");
                        dt.Columns.Add("SystemName");
                        dt.Columns.Add("Location");

                        foreach (var row in data)
                        {
                            // Each row's namespace is parsed as a formal namespace, and it needs
                            // at least two segments. The first segment's item name fills Type and
                            // the second fills Location, while DisplayName and Name map to Name
                            // and SystemName.
                            var ns = FormalNamespace.Parse(row.Namespace);

                            var drow = dt.NewRow();
                            drow["Type"] = ns[0].ItemName;
                            drow["Name"] = row.DisplayName;
                            drow["SystemName"] = row.Name;
                            drow["Location"] = ns[1].ItemName;
                            dt.Rows.Add(drow);
                        }

                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the user rights for a deployment server.
        /// </summary>
        /// <param name="service">The SharePoint service instance.</param>
        /// <returns>
        /// A data table containg the result of the validation, and the message if the validation fails.
        /// </returns>
        public DataTable ValidateUserRightsForDeploymentServer(ServiceInstance service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            using (PackageDeploymentManager pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    pdm.Connection.Open(this.ConnectionString);

                    // Unlike the other tables here, these columns are typed as bool and string.
                    using (var dt = new DataTable())
                    {
                        dt.Locale = CultureInfo.InvariantCulture;
                        dt.Columns.Add("ValidRights", typeof(bool));
                        dt.Columns.Add("ValidRightsMessage", typeof(string));

                        // The result always holds exactly one row.
                        var row = dt.NewRow();

                        try
                        {
                            // ValidateUserRights reports failure by throwing. Any exception turns
                            // into ValidRights false plus its message, so a rights failure is
                            // returned rather than raised. On success ValidRightsMessage stays
                            // DBNull.
                            pdm.ValidateUserRights();

                            row["ValidRights"] = true;
                        }
                        catch (Exception ex)
                        {
                            row["ValidRights"] = false;
                            row["ValidRightsMessage"] = ex.Message;
                        }

                        dt.Rows.Add(row);

                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the deploying the package onto the server.
        /// </summary>
        /// <param name="service">The SharePoint service instance.</param>
        /// <returns>
        /// A data table containing the session ID.
        /// </returns>
        public DataTable BeginDeployPackage(ServiceInstance service)
        {
            // Same null and session-name checks as the other session methods.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null)
            {
                throw new ArgumentNullException("SessionName");
            }

            // Here the value is cast directly to string, so a non-string value throws
            // InvalidCastException instead of being converted with ToString.
            var sessionName = (string)service.ServiceObjects[0].Properties["k2_Int_Result"].Value;

            using (PackageDeploymentManager pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    pdm.Connection.Open(this.ConnectionString);

                    // The session is opened with OpenSessionOptions.KeepPackage, the option
                    // EndDeployPackage also uses.
                    using (var session = pdm.OpenSession(sessionName, OpenSessionOptions.KeepPackage))
                    {
                        if (session == null)
                        {
                            throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                        }

                        session.DisconnectOnClose = true;

                        // Before deploying, comparison errors that are Unspecified, set to
                        // AbortAndReportError and not yet Accepted block the deployment. Errors
                        // with any other type, resolution or status do not stop it.
                        if (session.ComparisonResults.HasErrors)
                        {
                            if (session.ComparisonResults.Errors.Any(x => x.Type == ValidationResultType.Unspecified && x.Resolution == ConflictResolution.AbortAndReportError && x.Status != ComparisonResultStatus.Accepted))
                            {
                                // Every blocking error becomes one line, and the joined text is
                                // placed into the error_UnableToDeploy message.
                                StringBuilder sb = new StringBuilder();
                                foreach (var thing in session.ComparisonResults.Errors.Where(x => x.Type == ValidationResultType.Unspecified && x.Resolution == ConflictResolution.AbortAndReportError && x.Status != ComparisonResultStatus.Accepted))
                                {
                                    // Example line: "Missing: The 'Orders' has a reference to
                                    // 'Customers' which could not be found."
                                    sb.AppendLine($"{thing.Message}: The '{thing.SourceOwner.Name}' has a reference to '{thing.Source.Name}' which could not be found.");
                                }

                                throw new Exception(string.Format(Resources.error_UnableToDeploy, sb.ToString()));
                            }
                        }

                        // If BeginDeploy throws, the same blocking-error filter is applied again.
                        try
                        {
                            session.BeginDeploy();
                        }
                        catch
                        {
                            // When blocking errors are present, a new exception listing them
                            // replaces the one BeginDeploy threw.
                            if (session.ComparisonResults.HasErrors)
                            {
                                if (session.ComparisonResults.Errors.Any(x => x.Type == ValidationResultType.Unspecified && x.Resolution == ConflictResolution.AbortAndReportError && x.Status != ComparisonResultStatus.Accepted))
                                {
                                    StringBuilder sb = new StringBuilder();
                                    foreach (var thing in session.ComparisonResults.Errors.Where(x => x.Type == ValidationResultType.Unspecified && x.Resolution == ConflictResolution.AbortAndReportError && x.Status != ComparisonResultStatus.Accepted))
                                    {
                                        sb.AppendLine($"{thing.Message}: The '{thing.SourceOwner.Name}' has a reference to '{thing.Source.Name}' which could not be found.");
                                    }

                                    throw new Exception(string.Format(Resources.error_UnableToDeploy, sb.ToString()));
                                }
                            }

                            // Otherwise the original exception is rethrown with its stack trace
                            // intact.
                            throw;
                        }

                        using (var dt = new DataTable())
                        {
                            dt.Locale = CultureInfo.InvariantCulture;
                            dt.Columns.Add("k2_Int_Result");
                            dt.Columns.Add("SessionID");

                            // The row is attached to the table before SessionID is set; assigning
                            // to an attached row still updates the table.
                            var row = dt.NewRow();
                            row["k2_Int_Result"] = sessionName;

                            dt.Rows.Add(row);

                            // DisconnectSession is called while the session is still open and
                            // returns the identifier stored as SessionID. The caller must keep it
                            // and pass it to EndDeployPackage together with the session name.
                            row["SessionID"] = pdm.Connection.DisconnectSession();

                            return dt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends the deployment of the package onto the server.
        /// </summary>
        /// <param name="service">The SharePoint service instance.</param>
        /// <returns>
        /// A data table as confirmation that the detployment was ok.
        /// </returns>
        public DataTable EndDeployPackage(ServiceInstance service)
        {
            // EndDeployPackage needs the session name and the SessionID produced by
            // BeginDeployPackage, each checked in turn.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null)
            {
                throw new ArgumentNullException("SessionName");
            }

            if (service.ServiceObjects[0].Properties["SessionID"] == null)
            {
                throw new ArgumentNullException("SessionID");
            }

            var sessionName = (string)service.ServiceObjects[0].Properties["k2_Int_Result"].Value;
            // SessionID is taken with ToString, while the session name is cast directly to string.
            var sessionID = service.ServiceObjects[0].Properties["SessionID"].Value.ToString();

            using (PackageDeploymentManager pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    // Instead of opening a new connection, this resumes the disconnected session
                    // identified by SessionID, and it must do so before the session is opened.
                    pdm.Connection.ResumeSession(this.ConnectionString, sessionID);

                    // The session is reopened by name with KeepPackage, matching how
                    // BeginDeployPackage opened it.
                    using (var session = pdm.OpenSession(sessionName, OpenSessionOptions.KeepPackage))
                    {
                        if (session == null)
                        {
                            throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                        }

                        session.DisconnectOnClose = true;

                        // EndDeploy completes the deployment begun earlier; any exception it
                        // throws propagates unchanged and no table is returned.
                        session.EndDeploy();

                        using (var dt = new DataTable("Results"))
                        {
                            dt.Locale = CultureInfo.InvariantCulture;
                            dt.Columns.Add("k2_Int_Result");
                            dt.Columns.Add("ConflictMessage");

                            var row = dt.NewRow();
                            row["k2_Int_Result"] = sessionName;
                            // A successful run returns a single row echoing the session name with
                            // an empty conflict message.
                            row["ConflictMessage"] = string.Empty;

                            dt.Rows.Add(row);

                            return dt;
                        }
                    }
                }
            }
        }
    }
}
