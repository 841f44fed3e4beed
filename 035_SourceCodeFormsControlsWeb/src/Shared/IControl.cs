/*
 * Contract a form control implements: dictionaries of code and formatting paths for runtime,
 * design and preview, its IDs, names and file path, its styles and state, and whether its parent
 * is enabled, read-only or visible.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel.Design.Serialization;


using SourceCode.Forms.Controls.Web.Shared.Design;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.Shared.Configuration;


namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IControl
    {
        /// <summary>
        /// Write-only: property values are pushed in and never read back through this contract.
        /// </summary>
        Dictionary<string, string> PropertiesValues { set; }

        Dictionary<string, string> CodePaths { get; }
        Dictionary<string, string> DesignCodePaths { get; }

        Dictionary<string, string> FormattingPaths { get; }
        Dictionary<string, string> DesignFormattingPaths { get; }
        Dictionary<string, string> PreviewFormattingPaths { get; }

        string ControlID { get; set; }
        
        string FriendlyName { get; }
        string Name { get; }
        
        string FilePath { get; set; }

        bool ApplyStyle { set; }
        
        StyleCollection Styles { get; set; }

        /// <summary>
        /// Write-only; the enum's distinct powers of two let callers pass combined states.
        /// </summary>
        ControlState State { set; }
        
        bool IsParentEnabled { get; set; }
        bool IsParentReadOnly { get; set; }
        bool IsParentVisible { get; set; }
    }
}
