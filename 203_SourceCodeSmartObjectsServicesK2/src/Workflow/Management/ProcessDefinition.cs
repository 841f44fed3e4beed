/*
 * Packages a process definition's binary source. The bytes are Base64-encoded into Content and
 * wrapped, together with a generated file name, in a ServiceSDK FileProperty. The text of that
 * property's value becomes File.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class ProcessDefinition
    {
        #region Properties
        public string Content { get; set; }
        public string File { get; set; }
        public string FullName { get; set; }
        #endregion Properties

        internal static ProcessDefinition Create(string processFullName, string folder, string processName, byte[] source)
        {
            var processDefinition = new ProcessDefinition
            {
                Content = Convert.ToBase64String(source),
                FullName = processFullName,
            };

            // Characters that are invalid in file names on the running platform are dropped from
            // the folder and process name before they are joined as folder.name.exe. For example,
            // "HR/Leave" and "Request" give "HRLeave.Request.exe".
            HashSet<char> invalidChars = new HashSet<char>(Path.GetInvalidFileNameChars());
            StringBuilder fileName = new StringBuilder();
            fileName.Append((new string(folder.Where(c => !invalidChars.Contains(c)).ToArray())));
            fileName.Append('.');
            fileName.Append((new string(processName.Where(c => !invalidChars.Contains(c)).ToArray())));
            fileName.Append(".exe");

            var fileProperty = new FileProperty
            {
                Content = processDefinition.Content,
                FileName = fileName.ToString()
            };

            processDefinition.File = fileProperty.Value.ToString();

            return processDefinition;
        }
    }
}
