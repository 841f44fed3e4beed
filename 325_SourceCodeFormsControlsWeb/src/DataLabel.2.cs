using System;
using System.ComponentModel.Design;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Resources;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Extenders;
using SourceCode.Forms.Controls.Web.Extenders.ControlExtenders;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.Forms.Controls.Web.Helpers;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// A label that displays typed data on a form.
    /// </summary>
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.TextStyleHelper")]
    public class DataLabel : Label
    {
        /// <summary>
        /// Returned by TypeName to identify this label type.
        /// </summary>
        const string _typeName = "DataLabel";

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataLabel()
        {
        }

        internal override string TypeName
        {
            get { return _typeName; }
        }

        /// <summary>
        /// Gets or sets the timeZone attribute value.
        /// </summary>
        public string TimeZone
        {
            // An empty string is the default and means no time zone is set.
            get { return GetOption("timeZone", ""); }
            set { SetOption("timeZone", value, ""); }
        }

        /// <summary>
        /// Gets or sets the dataType attribute value.
        /// </summary>
        public string DataType
        {
            get { return GetOption("dataType", string.Empty); }
            // Stored lower-cased with the invariant culture, so "DateTime" and "datetime" end up
            // as the same value. Assigning null throws here.
            set { SetOption("dataType", value.ToLowerInvariant(), string.Empty); }
        }

        /// <summary>
        /// Gets or sets the sanitize html attribute value.
        /// </summary>
        public override bool SanitizeHtml
        {
            // Defaults to true, so HTML is sanitized unless this is explicitly set to false.
            get { return GetOption("sanitizehtml", true); }
            set { SetOption("sanitizehtml", value, true); }
        }

    }
}
