/*
 * Builds a workflow smart object item from its JSON form. The constructor reads each scalar
 * property from the JSON. When a property is absent, it falls back to GetDefaultValue for that
 * property name. It turns string arrays into lists and hands the nested result and grouping data
 * to the controller. The result object comes from the controller when the controller yields a
 * positive id for it, and is built fresh otherwise. With null JSON, none of this reading happens
 * and InitializeComponent is called instead.
 */
#region using Directives

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartObjectResult;

#endregion using Directives

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public partial class SmartObjectItem : ItemBase<SmartObjectItem, SmartObjectItemTypes>
    {
        #region Constructor

        /// <summary>
        /// parent is typed dynamic but is cast to object for the base constructor, so that call is
        /// bound at compile time rather than through dynamic dispatch.
        /// </summary>
        public SmartObjectItem(ComponentController controller, dynamic parent, JObject jsonObject)
                   : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // Viewing the JObject as dynamic lets each property be read by name. A property
                // missing from the JSON reads as null, which selects the default branch in the
                // assignments below.
                dynamic json = jsonObject;

                // Every scalar follows the same pattern: use the JSON value when present,
                // otherwise the default under the same name. For example, JSON without
                // childrenCount gives GetDefaultValue("childrenCount").
                childrenCount = json.childrenCount != null ? json.childrenCount : GetDefaultValue("childrenCount");
                catId = json.catId != null ? json.catId : GetDefaultValue("catId");
                isRequired = json.isRequired != null ? json.isRequired : GetDefaultValue("isRequired");
                parentName = json.parentName != null ? json.parentName : GetDefaultValue("parentName");
                sysName = json.sysName != null ? json.sysName : GetDefaultValue("sysName");
                returnInputProperties = json.returnInputProperties != null ? json.returnInputProperties : GetDefaultValue("returnInputProperties");
                targetControl = json.targetControl != null ? json.targetControl : GetDefaultValue("targetControl");
                // String arrays are converted into new lists, and an absent array gives an empty
                // list, so inputs and returns are never null after this branch. A value that is
                // present but is not an array fails the JArray cast.
                inputs = json.inputs != null ? ((JArray)json.inputs).ToObject<List<string>>() : new List<string>();
                returns = json.returns != null ? ((JArray)json.returns).ToObject<List<string>>() : new List<string>();

                // The controller is asked for an id for the nested result JSON. A positive id
                // fetches the object through GetObject, while zero or a negative id builds a new
                // SmartObjectResult with this item as its parent.
                int resultId = controller.GetComponentId(json.result, typeof(SmartObjectResult));
                if (resultId > 0)
                {
                    result = controller.GetObject<SmartObjectResult>(this, json.result, resultId);
                }
                else
                {
                    result = new SmartObjectResult(controller, this, json.result);
                }

                // These three lists use the same empty-list fallback as inputs and returns.
                objectTypes = json.objectTypes != null ? ((JArray)json.objectTypes).ToObject<List<string>>() : new List<string>();
                objectNames = json.objectNames != null ? ((JArray)json.objectNames).ToObject<List<string>>() : new List<string>();
                serviceTypes = json.serviceTypes != null ? ((JArray)json.serviceTypes).ToObject<List<string>>() : new List<string>();

                url = json.url != null ? json.url : GetDefaultValue("url");
                smartObjectName = json.smartObjectName != null ? json.smartObjectName : GetDefaultValue("smartObjectName");
                smartObjectDisplayName = json.smartObjectDisplayName != null ? json.smartObjectDisplayName : GetDefaultValue("smartObjectDisplayName");
                smartObjectDescription = json.smartObjectDescription != null ? json.smartObjectDescription : GetDefaultValue("smartObjectDescription");
                smartObjectMethod = json.smartObjectMethod != null ? json.smartObjectMethod : GetDefaultValue("smartObjectMethod");
                smartObjectDefaultLoadMethod = json.smartObjectDefaultLoadMethod != null ? json.smartObjectDefaultLoadMethod : GetDefaultValue("smartObjectDefaultLoadMethod");
                smartObjectMethodType = json.smartObjectMethodType != null ? json.smartObjectMethodType : GetDefaultValue("smartObjectMethodType");
                referenceMethod = json.referenceMethod != null ? json.referenceMethod : GetDefaultValue("referenceMethod");
                methodNameFilter = json.methodNameFilter != null ? json.methodNameFilter : GetDefaultValue("methodNameFilter");
                methodTypeFilter = json.methodTypeFilter != null ? json.methodTypeFilter : GetDefaultValue("methodTypeFilter");
                methodMetadataKey = json.methodMetadataKey != null ? json.methodMetadataKey : GetDefaultValue("methodMetadataKey");
                definition = json.definition != null ? json.definition : GetDefaultValue("definition");
                parentGroupings = json.parentGroupings != null ? ((JArray)json.parentGroupings).ToObject<List<string>>() : new List<string>();
                // Groupings get no null check here. The raw groupings JSON goes straight to the
                // controller, which builds the list of SmartObjectMethodGrouping items with this
                // item as parent.
                groupings = controller.CreateVariantList<SmartObjectMethodGrouping>(this, json.groupings);
                smartObjectPath = json.smartObjectPath != null ? json.smartObjectPath : GetDefaultValue("smartObjectPath");
                isParameter = json.isParameter != null ? json.isParameter : GetDefaultValue("isParameter");
                isUnique = json.isUnique != null ? json.isUnique : GetDefaultValue("isUnique");
            }
            else
            {
                // With no JSON, none of the assignments above run, and initialization is left to
                // InitializeComponent.
                InitializeComponent();
            }
        }

        #endregion Constructor
    }
}
