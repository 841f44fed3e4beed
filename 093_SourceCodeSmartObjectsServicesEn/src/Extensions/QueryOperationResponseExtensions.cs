/*
 * Walks every page of an OData query result. It yields the rows of the current response, asks that
 * response for a continuation, and executes the continuation to get the next page, repeating until
 * no continuation remains. The generic method calls Execute<T> directly, while the non-generic one
 * finds the generic Execute overload by reflection and closes it over the given type. Both are
 * lazy iterators, so the request for the next page is only sent once the caller enumerates past
 * the current page.
 */
using System.Linq;
using Microsoft.OData.Client;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
	internal static class QueryOperationResponseExtensions
	{
		#region Methods (2) 

		[System.Obsolete("This method should be removed once the DataServiceContext has been refactored out of the service object classes.  The generic version should be used instead.")]
		internal static IEnumerable GetAllResults(this QueryOperationResponse queryOperationResponse, DataServiceContext dataServiceContext, System.Type type)
		{
			DataServiceQueryContinuation continuation = null;

			// Use reflection to get the execute method that takes a continuation.
			System.Reflection.MethodInfo executeMethod = dataServiceContext.GetType()
				.GetMethodExt("Execute", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, typeof(DataServiceQueryContinuation<TypeExtensions.T>));
			// Closing Execute over the runtime type makes the same call as
			// Execute<T>(continuation) for a type known only at run time.
			executeMethod = executeMethod.MakeGenericMethod(type);

			do
			{
				if (continuation != null)
				{
					// Get the next fragment of data from the service.
					queryOperationResponse = executeMethod.Invoke(dataServiceContext, new object[] { continuation }) as QueryOperationResponse;
				}

				// A null response, whether passed in or returned by an Invoke whose result is not
				// a QueryOperationResponse, ends the sequence without an error.
				if (queryOperationResponse == null) { break; }
				foreach (object rowResult in queryOperationResponse)
				{
					yield return rowResult;
				}

				// GetContinuation gives null on the last page, which ends the loop.
				continuation = queryOperationResponse.GetContinuation();
			}
			while (continuation != null);
		}

		internal static IEnumerable<T> GetAllResults<T>(this QueryOperationResponse<T> queryOperationResponse, DataServiceContext dataServiceContext)
		{
			DataServiceQueryContinuation<T> continuation = null;
			do
			{
				// Get the next fragment of data from the service.
				if (continuation != null)
				{
					queryOperationResponse = dataServiceContext.Execute<T>(continuation);
				}

				if (queryOperationResponse == null) { break; }
				foreach (T rowResult in queryOperationResponse)
				{
					yield return rowResult;
				}

				continuation = queryOperationResponse.GetContinuation();
			}
			while (continuation != null);
		}

		#endregion Methods
	}
}
