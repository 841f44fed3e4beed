/*
 * Typed collection of the files in a Solution's package. Its helpers filter the list either into
 * resource files or into the XSD files bound to one data object.
 */
using System;
using System.Collections.Generic;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  public class FileCollection : DesignerNameCollection
  {
    internal FileCollection(Solution parent) : base(parent) {}

    #region Internal Properties

    internal new File this[int index]
    {
      get { return base[index] as File; }
      set { base[index] = value; }
    }

    internal new File this[string name]
    {
      get { return base[name] as File; }
      set { base[name] = value; }
    }

    #endregion

    #region Internal Methods

    internal int Add(File item)
    {
      return base.Add(item);
    }

    internal bool Contains(string name)
    {
      return base.Contains(name);
    }

    internal int IndexOf(string name)
    {
      return base.IndexOf(name);
    }

    internal void Remove(string name)
    {
      base.Remove(name);
    }

    #endregion

    #region Internal Methods

    internal ResourceFileCollection GetResourceFiles()
    {
      // Each match goes through ResourceFileCollection.Add. That call also clears the file's
      // properties down to a single fileType entry and raises ItemAdding on the new collection.
      ResourceFileCollection resourceFiles = new ResourceFileCollection(Parent as Solution);

      foreach (File file in List)
      {
        if (file is ResourceFile)
        {
          resourceFiles.Add((ResourceFile)file);
        }
      }

      return resourceFiles;
    }

    internal List<File> GetDataObjectFiles(string dataObjectName)
    {
      List<File> dataObjectFiles = new List<File>();

      foreach (File file in List)
      {
        // A file qualifies when its dataObject property equals the given name and its file name
        // contains .xsd anywhere. For data object Customer, Customer.xsd qualifies but
        // Customer.xml does not.
        bool hasDataObjectProperty = file.Properties.Contains("dataObject") &&
          file.Properties["dataObject"].Value.CompareTo(dataObjectName) == 0;
        bool isXsdFile = file.Name.Contains(".xsd");

        if (hasDataObjectProperty && isXsdFile)
        {
          dataObjectFiles.Add(file);
        }
      }

      return dataObjectFiles;
    }

    #endregion
  }
}
