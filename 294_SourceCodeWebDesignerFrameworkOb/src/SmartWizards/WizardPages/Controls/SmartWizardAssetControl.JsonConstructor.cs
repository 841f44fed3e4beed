/*
 * Builds a wizard asset-picker control from a JSON object, or sets it up for design time when no
 * JSON is given. The constructor passes everything to the base control first, then fills each
 * setting on this class from the JSON. For each setting, a value present in the JSON wins, and
 * otherwise the value comes from GetDefaultValue for that member's name. The asset items are built
 * through the controller. The component id is then taken from a ComponentAttribute on the runtime
 * type.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    public partial class SmartWizardAssetControl : SmartWizardControl
    {
        /// <summary>
        /// The base constructor runs first with the same controller, parent and JSON, so anything
        /// it sets is already in place before this body reads the JSON.
        /// </summary>
        public SmartWizardAssetControl(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // Keeps the parent on this class's field whichever branch runs below, including the
            // design-time case where no JSON is given.
            this.parent = parent;
            // A null jsonObject means design time: none of the fields below are assigned, and
            // InitializeComponent is called instead.
            if (jsonObject != null)
            {
                // Reading through dynamic lets each key be looked up by member name, and a key
                // absent from the JSON reads as null, which sends that field to its default.
                dynamic json = jsonObject;

                //Browse
                browse = json.browse != null ? json.browse : GetDefaultValue(nameof(browse));

                //Items
                items = controller.CreateVariantList<AssetItem>(this, json.items);

                // The same pattern repeats for every field through serviceObjectName. For example,
                // {"heading": "Pick"} sets heading to that token, while a JSON without "heading"
                // calls GetDefaultValue("heading"), since nameof yields the field name as a
                // string.
                heading = json.heading != null ? json.heading : GetDefaultValue(nameof(heading));

                recentContextValue = json.recentContextValue != null ? json.recentContextValue : GetDefaultValue(nameof(recentContextValue));

                referenceClicked = json.referenceClicked != null ? json.referenceClicked : GetDefaultValue(nameof(referenceClicked));

                drillDown = json.drillDown != null ? json.drillDown : GetDefaultValue(nameof(drillDown));

                recentClicked = json.recentClicked != null ? json.recentClicked : GetDefaultValue(nameof(recentClicked));

                recentClickedDrillDown = json.recentClickedDrillDown != null ? json.recentClickedDrillDown : GetDefaultValue(nameof(recentClickedDrillDown));

                recentClickedRootSelected = json.recentClickedRootSelected != null ? json.recentClickedRootSelected : GetDefaultValue(nameof(recentClickedRootSelected));

                recentClickedFirstDrillDown = json.recentClickedFirstDrillDown != null ? json.recentClickedFirstDrillDown : GetDefaultValue(nameof(recentClickedFirstDrillDown));

                alternateDrilldown = json.alternateDrilldown != null ? json.alternateDrilldown : GetDefaultValue(nameof(alternateDrilldown));

                firstDrillDown = json.firstDrillDown != null ? json.firstDrillDown : GetDefaultValue(nameof(firstDrillDown));

                rootSelect = json.rootSelect != null ? json.rootSelect : GetDefaultValue(nameof(rootSelect));

                rootValue = json.rootValue != null ? json.rootValue : GetDefaultValue(nameof(rootValue));

                loadReferences = json.loadReferences != null ? json.loadReferences : GetDefaultValue(nameof(loadReferences));

                dropDownIcon = json.dropDownIcon != null ? json.dropDownIcon : GetDefaultValue(nameof(dropDownIcon));

                referenceDropDownIcon = json.referenceDropDownIcon != null ? json.referenceDropDownIcon : GetDefaultValue(nameof(referenceDropDownIcon));

                icon = json.icon != null ? json.icon : GetDefaultValue(nameof(icon));

                categoryIcon = json.categoryIcon != null ? json.categoryIcon : GetDefaultValue(nameof(categoryIcon));

                smartObjectName = json.smartObjectName != null ? json.smartObjectName : GetDefaultValue(nameof(smartObjectName));

                methodName = json.methodName != null ? json.methodName : GetDefaultValue(nameof(methodName));

                methodType = json.methodType != null ? json.methodType : GetDefaultValue(nameof(methodType));

                showBrowse = json.showBrowse != null ? json.showBrowse : GetDefaultValue(nameof(showBrowse));

                onToggled = json.onToggled != null ? json.onToggled : GetDefaultValue(nameof(onToggled));

                toggled = json.toggled != null ? json.toggled : GetDefaultValue(nameof(toggled));

                showToggleButton = json.showToggleButton != null ? json.showToggleButton : GetDefaultValue(nameof(showToggleButton));

                watermarkText = json.watermarkText != null ? json.watermarkText : GetDefaultValue(nameof(watermarkText));

                rootArtifactType = json.rootArtifactType != null ? json.rootArtifactType : GetDefaultValue(nameof(rootArtifactType));

                artifactsType = json.artifactsType != null ? json.artifactsType : GetDefaultValue(nameof(artifactsType));

                autoSelect = json.autoSelect != null ? json.autoSelect : GetDefaultValue(nameof(autoSelect));

                showMethodType = json.showMethodType != null ? json.showMethodType : GetDefaultValue(nameof(showMethodType));

                serviceType = json.serviceType != null ? json.serviceType : GetDefaultValue(nameof(serviceType));

                serviceObjectType = json.serviceObjectType != null ? json.serviceObjectType : GetDefaultValue(nameof(serviceObjectType));

                serviceObjectName = json.serviceObjectName != null ? json.serviceObjectName : GetDefaultValue(nameof(serviceObjectName));

                // GetType() returns the runtime type, so a subclass's own ComponentAttribute is
                // the one read, not the one on this class.
                var attr = GetType().GetCustomAttribute<ComponentAttribute>();
                // With no attribute on the type, componentId is not assigned here and keeps
                // whatever value it already had.
                if (attr != null)
                {
                    componentId = attr.ComponentId;
                }
            }
            else
            {
                //For design time
                InitializeComponent();
            }
        }
    }
}
