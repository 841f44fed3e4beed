/*
 * Designer component for a call-sub-workflow event that holds three visibility flags for input,
 * output and account. The constructor that takes JSON passes it to the base EventUI, keeps the
 * parent, and reads each flag from the JSON. A flag missing from the JSON falls back to its
 * property type's default. Both constructors copy the component id from the class's Component
 * attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow
{
  [Component(30023)]
  public class CallSubWorkflowEventUI : EventUI
  {
    #region ==================================STATES==================================

        /// <summary>
        /// Kept out of JSON serialization; holds the parent passed to the constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public bool showInput { get; set; }

        public bool showOutput { get; set; }

        public bool showAccount { get; set; }
        

        #endregion

    #region ==================================INITIALIZE==================================
    public CallSubWorkflowEventUI()
    {
      InitializeComponent();
    }

    public CallSubWorkflowEventUI(ComponentController controller, object parent, JObject jsonObject)
      : base(controller, parent, jsonObject)
    {
             this.parent = parent;
      if (jsonObject != null)
      {
                dynamic json = jsonObject;
                // A missing key yields null through the dynamic JObject, so the flag falls back to
                // GetDefaultValue, which gives false for bool.
                showInput = (bool)(json.showInput != null ? json.showInput : GetDefaultValue("showInput"));
                showOutput = (bool)(json.showOutput != null ? json.showOutput : GetDefaultValue("showOutput"));
                showAccount = (bool)(json.showAccount != null ? json.showAccount : GetDefaultValue("showAccount"));


                ComponentAttribute component = System.Reflection.CustomAttributeExtensions.GetCustomAttribute(GetType(), typeof(ComponentAttribute)) as ComponentAttribute;
        if (component != null)
        {
          this.componentId = component.ComponentId;
        }
      }
      else
      {
        // Without JSON only the component id is set, and all three flags keep their false
        // defaults.
        InitializeComponent();
      }
    }

    private void InitializeComponent()
    {
      ComponentAttribute component = System.Reflection.CustomAttributeExtensions.GetCustomAttribute(this.GetType(), typeof(ComponentAttribute)) as ComponentAttribute;
      if (component != null)
      {
        this.componentId = component.ComponentId;
      }
        }
    #endregion

     
    #region =======================Custom methods========================
 private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this class, or GetProperty returns null.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // For the bool flags this creates false.
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
 



        #endregion

    

  }
}
