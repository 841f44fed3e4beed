/*
 * Registers the translation SmartObject service with the service SDK. DescribeSchema adds four
 * service objects built from attribute-decorated classes, sets the name, display name and
 * description from resources and marks the package successful. Any exception is recorded as an
 * error message on the package instead of propagating, and the base description is returned in
 * both cases. Extend only reports an error and marks the package unsuccessful.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Translation.ServiceObjects;
using System;

namespace SourceCode.SmartObjects.Services.Translation
{
    /// <summary>
    /// SmartObject Service for translation management
    /// </summary>
    public class Service : ServiceAssemblyBase
    {
        /// <inheritdoc />
        public override String DescribeSchema()
        {
            try
            {
                // Each ServiceObject is built from a class whose attributes declare its properties
                // and methods.
                Service.ServiceObjects.Create(new ServiceObject(typeof(TranslationManagement)));
                Service.ServiceObjects.Create(new ServiceObject(typeof(TranslationSettings)));
                Service.ServiceObjects.Create(new ServiceObject(typeof(TranslationLanguageChoice)));
                Service.ServiceObjects.Create(new ServiceObject(typeof(TranslationData)));

                Service.Name = Properties.Resources.ServiceName;
                Service.MetaData.DisplayName = Properties.Resources.ServiceDisplayName;
                Service.MetaData.Description = Properties.Resources.ServiceDescription;

                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, ServiceSDK.Types.MessageSeverity.Error);
                this.ServicePackage.IsSuccessful = false;
            }

            return base.DescribeSchema();
        }

        /// <inheritdoc />
        public override void Extend()
        {
            ServicePackage.ServiceMessages.Add("Service Object \"Extend()\" is not implemented.", ServiceSDK.Types.MessageSeverity.Error);
            this.ServicePackage.IsSuccessful = false;
        }
    }
}
