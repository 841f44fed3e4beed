/*
 * Loads the SmartObject definition designer. It creates the root definition and the window pane
 * provider, makes sure added definitions carry views, picks a designer class for each kind of
 * component, and keeps the file label in step with the root's display name.
 */
using System;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.VisualDesigners;
using SourceCode.VisualStudio;

namespace SourceCode.SmartObjects.VisualStudio
{
  public class VsSODDesignerLoader : VsDesignerLoader
  {
    protected override VsWindowPaneProviderService CreateProviderServiceInstance()
    {
      return new VsSODWindowPaneProviderService(LoaderHost, PrimaryDocData);
    }

    protected override PersistableContainerObject CreateRootComponentInstance()
    {
      return new SmartObjectDefinition();
    }

    protected override void AddComponentToContainer(IComponent component)
    {
      if (component is SmartObjectDefinition so)
      {
        // Views are ensured before the base adds the component to the container.
        EnsureComponentHasViews<SmartObjectDefinition, SmartObjectView>(so);
      }
      base.AddComponentToContainer(component);
    }

    protected override void OnAnyItemPropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
    {
      base.OnAnyItemPropertyChanged(sender, e);
      // Ignored while the loader host is still loading, and for items whose container is not the
      // root component.
      if (!LoaderHost.Loading && e.Item is MetaDataDefinition && ReferenceEquals(e.Item.Container, RootComponent))
      {
        if (e.PropertyName == "DisplayName" && FileNode != null)
        {
          // A DisplayName of "Customer" relabels the file node as "Customer.sodx".
          FileNode.SetEditLabel((string)e.NewValue + ".sodx");
        }
      }
    }

    protected override Type GetDesignerType(object component)
    {
      if (component is SmartObjectDefinition)
        return typeof(SODDesigner);
      if (component is SmartObjectGridView)
        return typeof(SOContentGridDesigner);
      if (component is SmartObjectGridViewProperty)
        return typeof(PropertyRowItemDesigner);
      if (component is SmartObjectGridViewMethod)
        return typeof(MethodRowItemDesigner);

      // Checks run in order and the first match wins; any unmatched component falls back to the
      // base.
      return base.GetDesignerType(component);
    }
  }
}
