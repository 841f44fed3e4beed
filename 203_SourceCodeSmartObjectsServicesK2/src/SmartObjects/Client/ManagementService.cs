namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Client
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Services.K2Management.Attributes;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;

    #endregion

    /// <summary>
    /// Management-facing wrapper over the SmartObject client server; each call opens its own server
    /// connection and disposes it before returning.
    /// </summary>
    public class ManagementService : K2ManagementServer<SmartObjectClientServer>
    {
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
        }

        /// <summary>
        ///     Executes a method on a SmartObject.
        ///     Example: The method Create.
        /// </summary>
        /// <param name="SmartObjectGuid">GUID of the SmartObject to execute against.</param>
        /// <param name="MethodName">Name of the method to execute.</param>
        /// <param name="InputProperties">Input properties to set for the execution of the method.</param>
        /// <returns>Returns all values set to the SmartObject after execution.</returns>
        public SmartObjectResultRow[] ExecuteSmartObject(Guid SmartObjectGuid, string MethodName, SmartProperty[] InputProperties)
        {
            // Only the rows are returned here; callers needing the record count or the empty flag
            // must call ExecuteSmartObjectWithResultCount.
            return this.ExecuteSmartObjectWithResultCount(SmartObjectGuid, MethodName, InputProperties).SmartObjectResultRows;
        }

        /// <summary>
        ///     Executes a method on a SmartObject to retrieve its properties, returning the number of
        ///     records found to consider.
        /// </summary>
        /// <param name="SmartObjectGuid">SmartObject GUID.</param>
        /// <param name="MethodName">Method to execute.</param>
        /// <param name="InputProperties">Input parameters for the SmartObject method.</param>
        /// <returns>Record count and array of rows with properties and their respective values.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public SmartObjectResult ExecuteSmartObjectWithResultCount(Guid SmartObjectGuid, string MethodName, SmartProperty[] InputProperties)
        {
            var result = new SmartObjectResult();

            // A fresh server instance per call; its connection is disposed by the using block, so
            // it must not be kept after the method returns.
            var server = this.GetBaseAPIServer();

            using (server.Connection)
            {
                var smo = server.GetSmartObject(SmartObjectGuid);
                // MethodToExecute must be set before ExecuteList or ExecuteScalar, because those
                // calls take the method from the SmartObject itself.
                smo.MethodToExecute = MethodName;

                // The name match here is case-sensitive, unlike GetInputProperties. An unknown
                // name yields null, and the input loop and the type check below then throw a
                // NullReferenceException.
                var method = smo.AllMethods.FirstOrDefault(i => i.Name == MethodName);

                // Set inputs of the SmartObject, if any are provided
                if (InputProperties != null && InputProperties.Length > 0)
                {
                    // Each input name must exist in the method's InputProperties collection;
                    // indexing by a missing name fails before anything is executed.
                    foreach (var prop in InputProperties)
                    {
                        // If a value exists for this property, set it
                        if (!string.IsNullOrEmpty(prop.Value))
                        {
                            // Null or empty values are skipped, so an input cannot be set to an
                            // empty string through this call.
                            method.InputProperties[prop.Name].Value = prop.Value;
                        }
                    }
                }

                try
                {
                    var rows = new List<SmartObjectResultRow>();

                    // List methods may return zero or more rows; every other method type runs as a
                    // scalar and gives exactly one row.
                    if (method.Type == MethodType.List)
                    {
                        var resultSMOs = server.ExecuteList(smo).SmartObjectsList.Cast<SmartObject>().ToArray();
                        // The count is taken before the placeholder row is added below, so an
                        // empty list reports ResultCount 0 while still returning one row.
                        result.IsEmpty = resultSMOs.Length == 0;
                        result.ResultCount = resultSMOs.Length;

                        if (result.IsEmpty)
                        {
                            // If no rows are returned, ensure we still return all the properties as returned by the SmartObject but as a null value
                            var smoClear = smo.DeepClone() as SmartObject;
                            // The clone is cleared, not the original, so the columns stay listed
                            // with null values and the executed SmartObject is left unchanged.
                            smoClear.ClearPropertyValues();
                            resultSMOs = new[] { smoClear };
                        }

                        foreach (var smoResult in resultSMOs)
                        {
                            rows.Add(SmartObjectResultRow.Convert(smoResult, method));
                        }
                    }
                    else
                    {
                        server.ExecuteScalar(smo);
                        result.IsEmpty = smo.IsEmpty;
                        // A scalar call reports ResultCount 1 when data came back and 0 when it
                        // did not, yet it always returns one row.
                        result.ResultCount = smo.IsEmpty ? 0 : 1;

                        rows.Add(SmartObjectResultRow.Convert(smo, method));
                    }

                    result.SmartObjectResultRows = rows.ToArray();
                    return result;
                }
                catch (Exception e)
                {
                    // Only the message text is kept. The original exception type and stack trace
                    // are lost, and callers see a plain Exception.
                    throw new Exception(e.GetExceptionMessage());
                }
            }
        }

        /// <summary>
        ///     Get the input properties for a <paramref name="SmartObjectGuid">SmartObject</paramref>.
        /// </summary>
        /// <param name="SmartObjectGuid">The SmartObject GUID that methods should be fetched from.</param>
        /// <param name="MethodName">The SmartObject method to fetch the input properties for</param>
        /// <returns>Returns the input properties specific to the <paramref name="MethodName">SmartObject method</paramref>.</returns>
        public SmartProperty[] GetInputProperties(Guid SmartObjectGuid, string MethodName)
        {
            var server = this.GetBaseAPIServer();

            using (server.Connection)
            {
                var smo = server.GetSmartObject(SmartObjectGuid);

                // Returns null, not an empty array, when the SmartObject or the method is not
                // found, so callers must check for null.
                if (smo == null)
                {
                    return null;
                }

                // Unlike ExecuteSmartObjectWithResultCount, this lookup ignores case.
                var method = smo.AllMethods.Where(i => i.Name.Equals(MethodName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                if (method == null)
                {
                    return null;
                }

                // Passing true marks required inputs by appending "  *" to their DisplayName.
                return SmartProperty.GetEnumerable(method.InputProperties.OfType<SourceCode.SmartObjects.Client.SmartProperty>(), method, true).ToArray();
            }
        }

        /// <summary>
        ///     Gets all Methods of the provided <paramref name="SmartObjectGuid">SmartObject</paramref>.
        /// </summary>
        /// <param name="SmartObjectGuid">GUID of the SmartObject to return methods for.</param>
        /// <returns>All methods of the SmartObject instance represented by <paramref name="SmartObjectGuid">GUID</paramref>.</returns>
        public SmartMethod[] GetMethods(Guid SmartObjectGuid)
        {
            var server = this.GetBaseAPIServer();

            using (server.Connection)
            {
                var smo = server.GetSmartObject(SmartObjectGuid);
                // No null check is made on smo here, unlike GetInputProperties.
                return SmartMethod.GetEnumerable(smo.AllMethods).ToArray();
            }
        }
    }
}
