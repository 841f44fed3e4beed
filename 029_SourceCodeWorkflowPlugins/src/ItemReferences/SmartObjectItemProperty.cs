/*
 * Represents one SmartObject property as a draggable tree node under an item reference. The
 * constructor stores the property's type and runtime name and picks an icon by type. DragData
 * packages the item reference and this property as an ItemReferenceFieldPart with a single return
 * value, then serializes it to a stream for the designer. Image and File properties are exposed
 * under a runtime name with an .XML suffix instead of the plain one.
 */
using System;
using System.Drawing;
using System.IO;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.ObjectBrowser;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Plugins.DataBrowser;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.ResourceManager;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.SmartObjects.Client;

using SourceCode.Workflow.Plugins.UI;
using SourceCode.Workflow.WizardFramework;


namespace SourceCode.Workflow.Plugins.ItemReferences
{
    /// <summary>
    /// The ObjectBrowser item used to represent a property which can be dragged from the smartobject service
    /// </summary>
    public class SmartObjectItemProperty : ItemPropertyBase, IWizardConfigurable
    {        
        /// <summary>
        /// Kept alongside the base so DragData can read the reference's name, settings, display
        /// name and type; cleared on dispose.
        /// </summary>
        ItemReference _itemReference;
        /// <summary>
        /// Name the property has at runtime, as distinct from the displayed Text.
        /// </summary>
        string _runtimePropertyName;
        Authoring.Process _process;
        /// <summary>
        /// Decides both the icon and whether DragData adds the .XML suffix.
        /// </summary>
        PropertyType _type;

        /// <summary>
        /// Create new instance of the ObjectBrowser item used to represent a property which can be dragged from the smartobject service
        /// </summary>
        public SmartObjectItemProperty(Authoring.Process process, ObjectBrowserPlugin plugin, ItemReference itemReference, PropertyType type, string displayName, string runtimePropertyName)
            : base(plugin, itemReference)
        {
            Text = displayName;
            _type = type;
            _runtimePropertyName = runtimePropertyName;
            _process = process;
            _itemReference = itemReference;
            // The image key includes the type name, for example
            // ItemReference_SmartObjectProperty_Decimal.
            Image = Helpers.EnsureImage(plugin.Images, "ItemReference_SmartObjectProperty_" + type.ToString(), GetIconForPropertyType(type), typeof(ItemBase));            
        }


        /// <summary>
        /// Dispose of the ObjectBrowser item used to represent a property which can be dragged from the smartobject service
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only the object references are dropped; _type and _runtimePropertyName are left as
            // they are.
            _itemReference = null;

            _process = null;
        }

        /// <summary>
        /// Returns the icon to be used when dragging
        /// </summary>
        Icon GetIconForPropertyType(PropertyType type)
        {
            switch (type)
            {
                case PropertyType.AutoGuid:
                    return ItemReferenceResources.Autoguid161;
                case PropertyType.Autonumber:
                    return ItemReferenceResources.Autonumber161;
                case PropertyType.DateTime:
                    return ItemReferenceResources.Date_Time161;
                case PropertyType.Decimal:
                    return ItemReferenceResources.Decimal161;
                case PropertyType.File:
                    return ItemReferenceResources.File161;
                case PropertyType.Guid:
                    return ItemReferenceResources.Guid161;
                case PropertyType.HyperLink:
                    return ItemReferenceResources.HyperLink161;
                case PropertyType.Image:
                    return ItemReferenceResources.Image161;
                case PropertyType.Memo:
                    return ItemReferenceResources.Memo161;
                case PropertyType.MultiValue:
                    return ItemReferenceResources.MultiValue161;
                case PropertyType.Number:
                    return ItemReferenceResources.Number161;
                case PropertyType.Text:
                    return ItemReferenceResources.Text_Alt_161;
                case PropertyType.YesNo:
                    return ItemReferenceResources.YesNoFF16;
                default:
                    // Types with no dedicated icon get one built from the placeholder bitmap's
                    // icon handle.
                    return Icon.FromHandle(ItemReferenceResources.PlaceHolder16.GetHicon());
            }
        }

        /// <summary>
        /// Return the data to be transferred when being dragged
        /// </summary>
        public override object DragData
        {
            get
            {
                System.IO.MemoryStream memStream = null;
                // Returns null when dragging is disabled.
                if (AllowDrag)
                {
                    // Settings are serialized to XML so that the dragged part carries the
                    // reference's configuration.
                    ItemReferenceFieldPart part = new ItemReferenceFieldPart(this._itemReference.Name,
                                                                        _itemReference.Settings.GetXml(),
                                                                        _itemReference.DisplayName,
                                                                        this._itemReference.Type,
                                                                        _runtimePropertyName,
                                                                        this.Text);
                    // Image and File add .XML to the return key, the runtime property name and the
                    // return's display name: runtime name Photo on reference Employee becomes
                    // Photo.XML and Employee.XML.
                    switch (_type)
                    {
                        case PropertyType.Image:
                        case PropertyType.File:
                            part.Properties.Returns.Add(_runtimePropertyName + ".XML", new SourceCode.Workflow.Design.Return(_runtimePropertyName + ".XML", _itemReference.DisplayName + ".XML", new K2Field(), _type.ToString(), true));
                            part.ItemReferenceRuntimeProperty += ".XML";
                            break;
                        default:
                            // The return's display name is the reference's DisplayName, not this
                            // property's Text; the type is passed as its enum name.
                            part.Properties.Returns.Add(_runtimePropertyName, new Return(_runtimePropertyName, _itemReference.DisplayName, new K2Field(), _type.ToString(), true));
                            break;
                    }

                    // Serialized into a MemoryStream, which becomes the drag payload.
                    memStream = part.CloneToStream();
                }
                return memStream;
            }
        }

        /// <summary>
        /// The WizardDefinition; always null as this property is not configured by a wizard
        /// </summary>
        public WizardDefinition WizardDefinition
        {            
            // Always null; the setter discards any value.
            get { return null; }
            set { return; }
        }
    }
}
