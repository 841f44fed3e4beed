using System.Windows;
using System.Windows.Controls;
using SourceCode.Configuration;
using System.Xaml;
using SourceCode.Framework;

namespace SourceCode.Workflow.VisualDesigners
{
   /// <summary>
   /// This is the base class for the activity designers
   /// </summary>
   public abstract class BaseActionDesigner : Canvas
   {
      /// <summary>
      /// Shared base for the activity designers, all of which lay out on a Canvas.
      /// </summary>
      public BaseActionDesigner()
      {
         // Tell the renderer to snap all the coordinates to fit within the pixels of the screen.
         this.SnapsToDevicePixels = true;
      }
   }
}
