/*
 * Defines a serializable custom step record and a manager that saves, deletes and looks up custom
 * steps through framework method calls. Each manager method wraps its arguments in a new
 * FrameworkMethodInfo. That object is routed to the SmartForms host, the Config id and the
 * CustomSteps class, and the operation is named through FrameworkMethodInfoConstants.Method. The
 * method then passes it to the inherited ExecuteFrameworkMethod and casts the returned object to
 * its declared return type. The manager declares no fields, so it keeps no state of its own
 * between calls.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Designer.Client.CustomSteps
{
    /// <summary>
    /// Plain data holder for one custom step; [Serializable] lets runtime serialization copy all of
    /// its private fields, icon bytes included.
    /// </summary>
    [Serializable]
    public class CustomStep : ICustomStep
    {
        private string name;
        private string description;
        private string toolboxPath;
        private string serviceType;
        private string serviceObject;
        private string serviceMethod;
        /// <summary>
        /// Stores the array reference that was set, so changing that array later also changes what
        /// Icon returns.
        /// </summary>
        private byte[] icon;
        private bool activated;

        public CustomStep()
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string ToolboxPath
        {
            get { return toolboxPath; }
            set { toolboxPath = value; }
        }

        public string ServiceType
        {
            get { return serviceType; }
            set { serviceType = value; }
        }

        public string ServiceObject
        {
            get { return serviceObject; }
            set { serviceObject = value; }
        }

        public string ServiceMethod
        {
            get { return serviceMethod; }
            set { serviceMethod = value; }
        }

        public byte[] Icon
        {
            get { return icon; }
            set { icon = value; }
        }
        
        /// <summary>
        /// determines whether the custom step is activated and should be shown in the toolbox or not
        /// </summary>
        public bool Activated
        {
            get { return activated; }
            set { activated = value; }
        }
    }

    public class CustomStepManager : FrameworkConfigHost, ICustomStepManager, ICustomStepProvider
    {
        public ICustomStepResult SaveCustomStep(ICustomStep customStep)
        {
           FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(customStep)
           {
               Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
               Id = FrameworkMethodInfoConstants.Id.Config,
               ClassId = FrameworkMethodInfoConstants.ClassId.CustomSteps,
               Method = FrameworkMethodInfoConstants.Method.SaveCustomStep
           };

           // The cast throws InvalidCastException if the framework call returns another type,
           // while a null result passes through as null; the bool unboxing in DeleteCustomStep
           // instead throws on null.
           return (ICustomStepResult) ExecuteFrameworkMethod(methodInfo);
        }

        public bool DeleteCustomStep(ICustomStep customStep)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(customStep)
            {
                Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = FrameworkMethodInfoConstants.ClassId.CustomSteps,
                Method = FrameworkMethodInfoConstants.Method.DeleteCustomStep
            };

            return (bool)ExecuteFrameworkMethod(methodInfo);
        }

        public ICustomStep GetCustomStep(string toolboxPath, string name)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(toolboxPath, name)
            {
                Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = FrameworkMethodInfoConstants.ClassId.CustomSteps,
                Method = FrameworkMethodInfoConstants.Method.GetCustomStep
            };

            return (ICustomStep) ExecuteFrameworkMethod(methodInfo);
        }

      /// <summary>
      /// With no argument, null is sent as the toolbox path; the provider contract treats the path
      /// as a filter.
      /// </summary>
      public IEnumerable<ICustomStep> GetCustomSteps(string toolboxPath = null)
      {
         FrameworkMethodInfo methodInfo =
            new FrameworkMethodInfo(toolboxPath)
            {
               Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
               Id = FrameworkMethodInfoConstants.Id.Config,
               ClassId = FrameworkMethodInfoConstants.ClassId.CustomSteps,
               Method = FrameworkMethodInfoConstants.Method.GetCustomSteps
            };

         return (IEnumerable<ICustomStep>) ExecuteFrameworkMethod(methodInfo);
        }
    }
}
