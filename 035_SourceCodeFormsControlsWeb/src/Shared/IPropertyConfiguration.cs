/*
 * Contract for a control's property configuration: its name, the runtime type of the control,
 * dictionaries of code and formatting paths, and a control ID that can only be set.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.Shared.Configuration;
using SourceCode.Forms.Controls.Web.Shared.Configuration.manifest;
using folder = SourceCode.Forms.Controls.Web.Shared.Configuration.manifest.code.folder;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IPropertyConfiguration
    {
        Dictionary<string, string> CodePaths { get; }

        string ControlID { set; }

        System.Type ControlType { get; }

        Dictionary<string, string> FormattingPaths { get; }

        string Name { get; }
    }
}
