using System;
using SourceCode.Forms.Management;
using System.Linq;
using SourceCode.Forms.Client;

namespace SourceCode.Forms.AppFramework.Runtime.Definition
{
    /// <summary>
    /// A <see cref="DefinitionProvider"/> is used when the underlying definition of a form or view
    /// is not available in memory and needed for processing.
    /// </summary>
    internal class DefinitionProvider : IDefinitionProvider
    {
        FormsClient _formsClient = null;
        FormsManager _formsManager = null;

        /// <summary>
        /// Both dependencies are stored as given; GetItem uses only the client and GetInfoItem only
        /// the manager.
        /// </summary>
        internal DefinitionProvider(FormsClient formsClient, FormsManager formsManager)
        {
            _formsClient = formsClient;
            _formsManager = formsManager;
        }

        /// <summary>
        /// Retrieves the desired client definition object using an id (call can be for Views or Forms).
        /// </summary>
        /// <typeparam name="T">The <see cref="View"/> or <see cref="Form"/> to retrieve for the given id</typeparam>
        /// <param name="guid">Id of <see cref="View"/> or <see cref="Form"/> to retrieve.</param>
        /// <returns>The loaded <see cref="View"/> or <see cref="Form"/> object.</returns>
        public T GetItem<T>(Guid guid) where T : IClientObject
        {
            IClientObject form = null;

            // requesting a FormDefinition
            if (typeof(T) == typeof(Form))
            {
                // The client API takes an array of ids, so a single-element array is built and
                // only the first match is kept.
                form = _formsClient.GetForms(new Guid[1] { guid }).FirstOrDefault();
            }
            // requesting a ViewDefinition
            else
            {
                // Any T other than Form is served from the views, so the caller must ask for View
                // or Form only.
                form = _formsClient.GetViews(new Guid[1] { guid }).FirstOrDefault();
            }

            // Null when no item matches the id, since FirstOrDefault returns the default; the cast
            // then yields null for a reference T. A T that matches neither branch's result throws
            // InvalidCastException.
            return (T)form;
        }

        /// <summary>
        /// Retrieves a management definition object, such as of the <see cref="FormInfo"/> or <see cref="ViewInfo"/>.
        /// </summary>
        /// <typeparam name="T">An instance of <see cref="SourceCode.Forms.Management.ViewInfo"/> or <see cref="SourceCode.Forms.Management.FormInfo"/>.</typeparam>
        /// <param name="guid">The id of <see cref="ViewInfo"/> or <see cref="FormInfo"/> to retrieve.</param>
        /// <returns>The loaded <see cref="ViewInfo"/> or <see cref="FormInfo"/> object.</returns>
        public T GetInfoItem<T>(System.Guid guid)
            where T : SourceCode.Forms.Management.IBaseNamedObject
        {
            IBaseNamedObject form = null;

            // requesting a FormDefinition
            if (typeof(T) == typeof(FormInfo))
            {
                form = _formsManager.GetForm(guid);
            }
            // requesting a ViewDefinition
            else
            {
                // Any T other than FormInfo is served as a view, so asking for another
                // IBaseNamedObject type fails at the cast.
                form = _formsManager.GetView(guid);
            }

            return (T)form;
        }
    }
}
