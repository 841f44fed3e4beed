namespace Sourcecode.WebDesigner.Designer.MVC
{
     /// <summary>
    /// Implement this interface in your server-side plugin so the client can create a drag and drop design.
    /// </summary>
    public interface IRibbonDragDropItem
    {
        /// <summary>
        /// The name of the object
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Text shown with the item in the ribbon.
        /// </summary>
        string Description { get;  }
        /// <summary>
        /// an image that is visible in the ribbon
        /// </summary>
        string Image { get;  }
       
    }
}
