using System.Linq;
using System.Web.Http.ModelBinding;
using System.Web.Http.Controllers;
using System.Web.Http.ValueProviders;

namespace SourceCode.Services.WebApi.Models
{
  /// <summary>
  /// Represents a Serial Number of the Item.
  /// </summary>
  /// <remarks>
  /// Serial Number contains both the PID and AID of the Worklist Item in the
  /// format <c>PID_AID</c>.
  /// </remarks>
  [ModelBinder(typeof(SerialNumberBinder))]
  public class SerialNumber
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SerialNumber"/> class.
    /// </summary>
    /// <param name="processInstanceId">The process Instance identifier.</param>
    /// <param name="activityInstanceId">The activity instance identifier.</param>
    public SerialNumber(int processInstanceId, int activityInstanceId)
    {
      // The constructor does no range check, so zero or negative identifiers are stored as given.
      ProcessInstanceId = processInstanceId;
      ActivityInstanceId = activityInstanceId;
    }

    /// <summary>
    /// Gets the process instance identifier.
    /// </summary>
    /// <value>The process instance identifier.</value>
    public int ProcessInstanceId { get; set; }

    /// <summary>
    /// Gets the activity instance identifier.
    /// </summary>
    /// <value>The activity instance identifier.</value>
    public int ActivityInstanceId { get; set; }

    /// <summary>
    /// Tries to parse <see cref="SerialNumber"/> from the string instantiation.
    /// </summary>
    /// <param name="serialNumber">The serial number.</param>
    /// <param name="result">The result.</param>
    /// <returns>Value indicating whether the method succeeded.</returns>
    public static bool TryParse(string serialNumber, out SerialNumber result)
    {
      // Try to parse.
      var parts = serialNumber.Split('_');
      // Exactly one underscore is allowed; "12_34_5" yields three parts and fails, as does an
      // empty part or a number outside the int range.
      if (parts.Count() != 2 || !int.TryParse(parts[0], out var pid) || !int.TryParse(parts[1], out var aid))
      {
        // Failed.
        result = null;
        // The out value is always null on failure, so callers must test the return value before
        // using it.
        return false;
      }

      // Success.
      result = new SerialNumber(pid, aid);
      return true;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Produces the same "PID_AID" form that TryParse accepts, so a value written here parses
      // back to equal identifiers, e.g. 12 and 34 give "12_34".
      return string.Format("{0}_{1}", ProcessInstanceId, ActivityInstanceId);
    }
  }

  /// <summary>
  /// Represents a model binder for the <see cref="SerialNumber"/> class.
  /// </summary>
  public class SerialNumberBinder : IModelBinder
  {
    /// <summary>
    /// Binds the model to a value by using the specified controller context and
    /// binding context.
    /// </summary>
    /// <param name="actionContext">The action context.</param>
    /// <param name="bindingContext">The binding context.</param>
    /// <returns>Value indicating whether the method succeeded.</returns>
    public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
    {
      // Check context
      if (bindingContext.ModelType != typeof(SerialNumber))
      {
        // Returning false without a model error lets other binders or defaults handle parameters
        // of other types.
        return false;
      }

      // Get value
      var val = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
      if (val == null)
      {
        // A missing value adds no model error, so an absent serial number is not reported as
        // invalid here.
        return false;
      }

      // Check raw value
      if (!(val.RawValue is string key))
      {
        // Only string raw values are parsed; any other raw value is recorded as an error against
        // this parameter.
        bindingContext.ModelState.AddModelError(bindingContext.ModelName, "Wrong value type");
        return false;
      }

      // Try to parse the serial number
      if (SerialNumber.TryParse(key, out var result))
      {
        // Update model.
        bindingContext.Model = result;
        // Binding succeeds only after the parsed value is assigned to the model.
        return true;
      }

      // Failed.
      bindingContext.ModelState.AddModelError(bindingContext.ModelName, "Cannot convert value to Serial Number");
      return false;
    }
  }
}
