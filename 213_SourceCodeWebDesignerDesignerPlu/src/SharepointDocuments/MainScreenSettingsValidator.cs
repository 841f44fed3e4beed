/*
 * Checks a saved process against the document start rule: when its settings allow starting on item
 * creation or item change, no activity may specify users at runtime. The settings are read from
 * process.SettingsData with the same defaults as the settings page: manual true, created and
 * changed false.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointDocuments
{
    public class MainScreenSettingsValidator : IPluginProcessValidator
    {
        public bool IsProcessValid(Process process, string xmlData, out string message)
        {
            XDocument updatedData;
            try
            {
                // SettingsData is a rootless element fragment, so it is wrapped before parsing.
                // Malformed XML is reported through message instead of being thrown.
                updatedData = XDocument.Parse("<root>" + process.SettingsData + "</root>");
            }
            catch (XmlException ex)
            {
                message = "The settings data is not valid XML: " + ex.Message;
                return false;
            }

           
            var allowStartManually = (updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartManually").Count() > 0) ?
                Boolean.Parse(updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartManually").Single().Value) :
              true;

            var allowStartCreated = (updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemCreated").Count() > 0) ?
                Boolean.Parse(updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemCreated").Single().Value) :
              false;

            var allowChanged = (updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemChanged").Count() > 0) ?
                Boolean.Parse(updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemChanged").Single().Value) :
              false;
           
            // message is preset to the error heading and is returned unchanged even when the
            // process is valid, so callers should rely on the return value.
            message = Resources.Message_DocumentManualStartUsersError;
            bool valid = true;

            if (allowStartCreated || allowChanged)
            {
                foreach (Activity activity in process.Activities)
                {
                    if (activity.SpecifyUsersAtRuntime == true)
                    {
                        // Each offending activity's display name is appended after a carriage
                        // return and indentation, so every activity in violation is listed.
                        message += "\r                " + activity.DisplayName;
                        valid = false;
                    }
                }
            }

            return valid;
        }
    }
}
