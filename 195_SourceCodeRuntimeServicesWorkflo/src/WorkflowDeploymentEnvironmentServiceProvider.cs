/*
 * Fills the provider's service container from the configuration entry for this provider's
 * environment name, during construction. A registered service is added only when its interface
 * type resolves and its instance implements IEnvironmentService. Any existing registration for
 * that interface is removed first, so the configured instance replaces it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using SourceCode.ProjectSystem;

namespace SourceCode.Runtime.Services.Workflow
{
  class WorkflowDeploymentEnvironmentServiceProvider : EnvironmentServiceProvider
  {
    public WorkflowDeploymentEnvironmentServiceProvider()
      : base()
    {
      Initialize();
    }

    private void Initialize()
    {
      // Assumes the base provider already exposes an IServiceContainer when the constructor runs,
      // because the loop below uses it directly.
      System.ComponentModel.Design.IServiceContainer service = GetService(typeof(System.ComponentModel.Design.IServiceContainer)) as System.ComponentModel.Design.IServiceContainer;
      SourceCode.Configuration.EnvironmentElement environment = SourceCode.Configuration.ConfigurationManager.Environments[Name];

      foreach (SourceCode.Configuration.RegisteredService registeredService in environment.Services)
      {
        Type contractType = registeredService.GetInterfaceType();
        SourceCode.Framework.IEnvironmentService obj = registeredService.CreateInstance() as SourceCode.Framework.IEnvironmentService;

        if (contractType != null && obj != null)
        {
          if (service.GetService(contractType) != null)
          {
            service.RemoveService(contractType, false);
          }

          // The site is set before the service is added, and the true argument asks the container
          // to promote the service to its parent container.
          obj.Site = service;
          service.AddService(contractType, obj, true);
        }
      }
    }

    public override string ApplicationPath
    {
      get
      {
        // GetCallingAssembly reports the assembly of the code that reads this property, so the
        // path changes with the caller.
        return System.Reflection.Assembly.GetCallingAssembly().Location;
      }
    }

    public override string Name
    {
      get
      {
        return "K2Environment";
      }
    }

    public override bool Visible { get; set; }

    protected override IEnumerable ContainedList
    {
      get
      {
        return null;
      }
    }

    public override void Quit()
    {
      // do not do anything so the session will stay open all the time.
    }
  }
}
