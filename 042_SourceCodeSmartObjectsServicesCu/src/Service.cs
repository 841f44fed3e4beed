/*
 * Registers the single custom-control management service object with the host and sets the
 * service's name, display name and description from string resources. DescribeSchema reports its
 * outcome only through ServicePackage: on success it sets IsSuccessful, and on any exception it
 * records the message as an error and clears IsSuccessful rather than rethrowing.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.CustomControl.ServiceObjects;
using SSP = SourceCode.SmartObjects.Services.CustomControl.Properties;

namespace SourceCode.SmartObjects.Services.CustomControl
{
    /// <summary>
    /// Both methods write to the Service and ServicePackage members inherited from
    /// ServiceAssemblyBase, which is how the host learns what was defined and whether it worked.
    /// </summary>
    public class Service : ServiceAssemblyBase
  {
    //--------------------------------------------------------------------------
    #region DescribeSchema
    /// <summary>
    /// DescribeSchema is called when a service instance is created in SmartObject Service Instance through the Management interface
    /// In this method you define what the service will look like, what Service Objects it will contain.
    /// Service objects are added to the collection in the base template class
    /// </summary>
    /// <remarks>This method is called when working with the service instance in the Management interface</remarks>
    /// <returns>a null value. This value is no longer used, left in the template for backwards compatibility</returns>
    public override string DescribeSchema()
    {
      // Failures from object creation or resource lookup are caught below, so the host never sees
      // an exception from this method, only the recorded message and the success flag.
      try
      {
        //Define all the service object types that this service assembly exposes
        Service.ServiceObjects.Create(new ServiceObject(typeof(CustomControlManagement)));

        //Update service information
        Service.Name         = SSP.Resources.ServiceName;
        // Display name and description are separate from Service.Name, so changing the resources
        // changes what users see without changing the registered service name.
        Service.MetaData.DisplayName = SSP.Resources.ServiceDisplayName;
        Service.MetaData.Description = SSP.Resources.ServiceDescription;
        //Return that service description was successful
        // the ServicePackage.IsSuccessful is used to determine if the DescribeSchema() should record results in the event log and update the completed state of the service instance.
        ServicePackage.IsSuccessful = true;
      }
      catch (Exception ex)
      {
        //Return that service description was unsucessful and return the error message
        ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
        ServicePackage.IsSuccessful = false;
      }
      return null;
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Extend
    /// <summary>
    /// In the extend call you can add references to other services to the template based on the properties and other parameters
    /// available in the service instance created when the Service Instance is configured in Management
    /// </summary>
    /// <remarks>This method is called when working with the service instance in the Management interface</remarks>
    public override void Extend()
    {
      try
      {
        throw new NotImplementedException("Service Object \"Extend()\" is not implemented.");
      }
      catch (Exception ex)
      {
        //Add Error
        ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
        ServicePackage.IsSuccessful = false;
      }
    }
    #endregion
  }
}
