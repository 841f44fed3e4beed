/*
 * Binds enum-typed action parameters from the query string by name, ignoring case in both key and
 * value. EnumMatchAttribute chooses the binding: non-enum parameters get an error binding, and
 * enum parameters get EnumParameterBinding. That binding writes either the parsed value or the
 * parameter's default into the action arguments, or adds a model-state error listing the valid
 * names.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Metadata;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Resources;

namespace SourceCode.Web.Api.Common.Pipeline
{
	public class EnumParameterBinding : HttpParameterBinding
	{
		public EnumParameterBinding(HttpParameterDescriptor descriptor) : base(descriptor)
		{
		}

		public override Task ExecuteBindingAsync(ModelMetadataProvider metadataProvider, HttpActionContext actionContext, CancellationToken cancellationToken)
		{
			// Query keys are upper-cased before lookup so "Status", "status" and "STATUS" all
			// match; when a key repeats, the first occurrence is used.
			var pair = actionContext.Request.GetQueryNameValuePairs().FirstOrDefault(x => x.Key.ToUpper() == Descriptor.ParameterName.ToUpper());
			// A missing key leaves the default KeyValuePair, whose Key is null, so the parameter
			// receives its declared default value.
			if (pair.Key == null)
			{
				actionContext.ActionArguments[Descriptor.ParameterName] = Descriptor.DefaultValue;
			}
			else
			{
				try
				{
					object enumValue;
					// Enum.Parse with ignoreCase accepts any casing of a name, and it also accepts
					// numeric strings.
					enumValue = Enum.Parse(Descriptor.ParameterType, pair.Value, true);
					actionContext.ActionArguments[Descriptor.ParameterName] = enumValue;
				}
				catch (Exception)
				{
					// For names Active and Closed this builds "Active, Closed, ", and the
					// Substring cuts at the last comma to give "Active, Closed".
					string combinedValues = Enum.GetNames(Descriptor.ParameterType).Aggregate(string.Empty, (combined, current) => combined + current + ", ");
					combinedValues = combinedValues.Substring(0, combinedValues.LastIndexOf(",", StringComparison.OrdinalIgnoreCase));
					actionContext.ModelState.AddModelError(Descriptor.ParameterName, string.Format(ExceptionMsg.EnumParameterBindingException, Descriptor.ParameterName, combinedValues));
				}
			}
			// Binding is synchronous, so an already completed task is returned.
			var taskSource = new TaskCompletionSource<object>();
			taskSource.SetResult(null);
			return taskSource.Task;
		}
	}

	public class EnumMatchAttribute : ParameterBindingAttribute
	{
		public override HttpParameterBinding GetBinding(HttpParameterDescriptor parameter)
		{
			HttpParameterBinding returnValue;
			if (!parameter.ParameterType.IsEnum)
			{
				returnValue = parameter.BindAsError(string.Format(ExceptionMsg.ParameterBindingMismatchException, parameter.ParameterName));
				return returnValue;
			}
			returnValue = new EnumParameterBinding(parameter);
			return returnValue;
		}
	}
}
