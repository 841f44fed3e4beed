/*
 * Builds an exception whose message is composed once, in the constructor, from two switch lookups
 * that turn the format-version and feature enum values into readable labels. The Message override
 * returns that stored text, and the Feature and FormatVersion properties expose the raw values.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;

    #endregion Using Directives

    /// <summary>
    /// Thrown when using a feature that is not supported by the form's format version.
    /// </summary>
    public class FeatureNotSupportedException : Exception
    {
        SolutionFormatVersions _formatVersion;
        string _message             = string.Empty;
        Features _feature = (Features)(-1);

        internal FeatureNotSupportedException(Features feature, SolutionFormatVersions formatVersion)
        {
            _feature        = feature;
            _formatVersion  = formatVersion;
            // The message is fixed here, so it always matches the values passed in. For example,
            // Features.Rules with InfoPath2007 gives "InfoPath 2007 does not support the following
            // feature: Rules".
            _message        = string.Format("{0} does not support the following feature: {1}", GetFormatVersionAsString(_formatVersion), GetFeatureAsString(_feature));
        }

        /// <summary>
        /// Gets the feature.
        /// </summary>
        public Features Feature
        {
            get { return _feature; }
        }

        /// <summary>
        /// Gets the format version.
        /// </summary>
        public SolutionFormatVersions FormatVersion
        {
            get { return _formatVersion; }
        }

        #region Exception

        /// <summary>
        /// Gets the message.
        /// </summary>
        public override string Message
        {
            // Returns the text composed in the constructor, not a message passed to the base
            // Exception.
            get { return _message; }
        }

        /// <summary>
        /// Gets the specified format version.
        /// </summary>
        string GetFormatVersionAsString(SolutionFormatVersions version)
        {
            switch(version)
            {
                case(SolutionFormatVersions.InfoPath2003):          return "InfoPath 2003";
                case(SolutionFormatVersions.InfoPath2003SP1):       return "InfoPath 2003 SP1";
                case(SolutionFormatVersions.InfoPath2007):          return "InfoPath 2007";
                // Any version value without its own case gets the same label as InfoPath2003.
                default:                                            return "InfoPath 2003";
            }
        }

        /// <summary>
        /// Gets the specified feature in string representation.
        /// </summary>
        string GetFeatureAsString(Features feature)
        {
            switch (feature)
            {
                case(Features.CompatibilityOptions):    return "Compatibility Options";
                case(Features.BrowserOptions):          return "Browser Options";
                case(Features.OfflineOptions):          return "Offline Options";
                case(Features.Rules):                   return "Rules";
                case(Features.SubmitAsString):          return "Submit as String";
                // Any value without its own case, including the (Features)(-1) field initializer,
                // is labelled "Unknown".
                default:                                return "Unknown";
            }
        }

        #endregion Exception
    }
}
