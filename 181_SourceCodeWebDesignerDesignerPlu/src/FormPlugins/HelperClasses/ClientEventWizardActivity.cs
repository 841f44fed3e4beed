namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    using System;
    using System.Linq;
    using Sourcecode.WebDesigner.Designer;

    /// <summary>
    /// Gets the ActivityProperties from the Activity being built by the
    /// ClientWizard or Activity Configuration (both pages are CW pages)
    /// </summary>
    public class ClientEventWizardActivity
    {
        /// <summary>Gets or sets the FQN.</summary>
        public string FQN {get; set;}

        /// <summary>Gets or sets the name of the system.</summary>
        public string SystemName {get; set;}

        /// <summary>Gets or sets the display name.</summary>
        public string DisplayName {get; set;}

        /// <summary>Gets or sets the unique identifier.</summary>
        public Guid Guid {get; set;}

        /// <summary>Gets or sets the name of the event.</summary>
        public string EventName {get; set;}

        /// <summary>Gets the client wizard activity.</summary>
        public static ClientEventWizardActivity GetClientWizardActivity(object[] allPages, WizardContainer wizContainer)
        {
            var result = new ClientEventWizardActivity();

            // SingleOrDefault throws InvalidOperationException when more than one page is exactly
            // a ClientWizardControl; subclasses are not matched.
            var ccw = allPages.SingleOrDefault(x => x.GetType() == typeof(ClientWizardControl)) as ClientWizardControl;

            if (ccw != null)
            {
                result.SystemName = ccw.ActivitySystemName;

                // An empty system name falls back to the page heading for the event name and the
                // FQN, but SystemName itself stays empty.
                result.EventName = !string.IsNullOrEmpty(ccw.ActivitySystemName) ? ccw.ActivitySystemName : ccw.PageHeading;
                result.DisplayName = ccw.ActivityDisplayName;
                result.FQN = Helpers.General.GetFQN(result.EventName);
            }
            else if (wizContainer.AdditionalProperties != null)
            { // backuip
                // Only reached when no ClientWizardControl page exists. If AdditionalProperties
                // lacks ActivitySystemName, EventName and FQN stay null and HeadingPrefix is not
                // used.
                if (wizContainer.AdditionalProperties.ContainsKey("ActivitySystemName"))
                {
                    result.SystemName = wizContainer.AdditionalProperties["ActivitySystemName"].ToString();
                    result.EventName = wizContainer.AdditionalProperties["ActivitySystemName"].ToString();
                    result.FQN = Helpers.General.GetFQN(wizContainer.AdditionalProperties["ActivitySystemName"].ToString());
                }

                if (wizContainer.AdditionalProperties.ContainsKey("ActivityDisplayName"))
                {
                    result.DisplayName = wizContainer.AdditionalProperties["ActivityDisplayName"].ToString();
                }
            }
            else if(string.IsNullOrEmpty(result.EventName))
            {
                // Reached only with no ClientWizardControl page and no AdditionalProperties, where
                // EventName is still null, so HeadingPrefix is always used here.
                result.EventName = wizContainer.HeadingPrefix;
                result.FQN = Helpers.General.GetFQN(wizContainer.HeadingPrefix);
            }
            return result;
        }
    }
}
