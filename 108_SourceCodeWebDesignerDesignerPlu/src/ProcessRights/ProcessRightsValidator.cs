using System.Windows;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights
{
  public class ProcessRightsValidator : IPluginProcessValidator
  {
    public ProcessRightsValidator()
    {
    }

    /// <summary>
    /// Always reports the process as valid. Its only effect is loading the saved start rights onto
    /// the process the first time it runs.
    /// </summary>
    public bool IsProcessValid(Process process, string xmlData, out string message)
    {
      //Check if there is a start right defined (Destination rules), go fetch them and store them on the process
      if (!process.StartRightsSaved)
      {
        // Wraps the fragment in a root, since the saved data may hold several top-level elements
        // or none at all.
        XDocument df = XDocument.Parse("<root><default>" + xmlData + "</default></root>", LoadOptions.None);
        if (df.Root.Element("default").Element("StartRights") != null)
        {
          // Each child of StartRights becomes one right. A missing StartRights element leaves the
          // list unchanged.
          foreach (XElement starRightXml in df.Root.Element("default").Element("StartRights").Elements())
          {
            ProcessStartRight spr = new ProcessStartRight(starRightXml);
            process.StartRights.Add(spr);
          }
        }
        //Set the flag that we have loaded the data 
        process.StartRightsSaved = true;
      }
      message = "";
      return true;
    }
  }
}
