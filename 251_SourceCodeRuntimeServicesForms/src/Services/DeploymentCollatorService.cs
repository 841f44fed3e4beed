namespace SourceCode.Runtime.Services.Forms.Services {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using SourceCode.ComponentModel;
    using SourceCode.Logging;
    using SourceCode.Runtime.Services.Extensibility;

    using _ComplexType = SourceCode.ComponentModel.ComplexType;
    using _Context = SourceCode.Forms.Management.Context;
    using _ContextType = SourceCode.Forms.Management.ContextType;
    using _DeploymentPlan = SourceCode.ComponentModel.DeploymentPlan;
    using _FormsSessionData = IFormsSessionData;
    using _IDeploymentCollator = SourceCode.ComponentModel.Services.IDeploymentCollator;
    using _Manager = SourceCode.Forms.Management;
    using _Properties = SourceCode.Runtime.Services.Forms.Properties;
    using _Property = SourceCode.ComponentModel.Property;

    /// <summary>
    /// Registered as the deployment collator for forms, views and their members, so PreDeploy and
    /// PostDeploy run for plans that contain them.
    /// </summary>
    [DeploymentCollatorExport]
    [HandlesType("urn:SourceCode/SmartForms/Form")]
    [HandlesType("Form", "urn:SourceCode/SmartForms", HandlesTypeFlags.MemberAll)]
    [HandlesType("urn:SourceCode/SmartForms/View")]
    [HandlesType("View", "urn:SourceCode/SmartForms", HandlesTypeFlags.MemberAll)]
    public class DeploymentCollatorService : _IDeploymentCollator
    , IDisposable {
        #region Imports

        [Import(typeof(_FormsSessionData))]
        internal IFormsSessionData _formsSessionData;

        [Import(typeof(ILogger))]
        internal ILogger _logger;

        #endregion

        private bool disposed;

        #region Private methods

        /// <summary>
        /// Method to extract the list of items to be validated after they are deployed.
        /// The list of items to be validated will be extracted from the given deployment plan.
        /// </summary>
        /// <param name="plan">
        /// The deployment plan to be used to extract the list of items to be validated.
        /// </param>
        /// <returns>A list of model items that have to be validated post the deployment.</returns>
        private List<_Context> GetListOfItemsForPostValidation(_DeploymentPlan plan) {
            if (disposed) throw new ObjectDisposedException(this.GetType().FullName);
            if (plan == null) throw new ArgumentNullException("plan");
            // Only items whose deployment did not fail and whose namespace is the form or view
            // namespace (compared without case) are collected; items without a result are skipped.
            IEnumerable<DeploymentItem> formCollection = plan.SelectMany(o => (DeploymentStep)o).Where(r =>
                (r.DeploymentResult != null && r.DeploymentResult.Result != DeploymentResultStatus.Failed) &&
                r.Item != null && (r.Item.Namespace.Equals("urn:SourceCode/SmartForms/Form", StringComparison.OrdinalIgnoreCase) ||
                                   r.Item.Namespace.Equals("urn:SourceCode/SmartForms/View", StringComparison.OrdinalIgnoreCase)));

            List<_Context> contexts = new List<_Context>();
            foreach (DeploymentItem item in formCollection) {
                bool isView = item.Item.Namespace.Equals("urn:SourceCode/SmartForms/View", StringComparison.OrdinalIgnoreCase);
                bool isForm = item.Item.Namespace.Equals("urn:SourceCode/SmartForms/Form", StringComparison.OrdinalIgnoreCase);
                // if the item is of type form or view.
                if ((isView || isForm) && item.Item is _ComplexType) {
                    _ComplexType type = ((_ComplexType)item.Item);
                    Property guidProperty = type.GetMember<Property>("Guid", type.CreateChildNamespace());
                    if (guidProperty != null) {
                        // Guid.Parse throws on a value that is not a valid Guid, and that
                        // exception is not caught in PostDeploy.
                        Guid id = Guid.Parse(guidProperty.GetValue());
                        // Items whose Guid is empty are left out, because they do not identify
                        // anything to validate.
                        if (id != Guid.Empty) {
                            _ContextType contextType = (isView) ? _ContextType.View : _ContextType.Form;
                            contexts.Add(new _Context(contextType, id, item.Item.Name));
                        }
                    }
                }
                else {
                    _logger.LogWarningInfo("DeploymentCollatorService", "GetListOfItemsForValidation()", String.Format(_Properties.Resources.LoggingObjectNotOfType, typeof(_ComplexType).FullName));
                }
            }

            return contexts;
        }

        private enum FormsItemType { Form, View };

        /// <summary>
        /// Creates the a criteria object to execute a query on the Form Management Service to load a form.
        /// </summary>
        /// <param name="searchValue">The string value on which to create the search criteria.</param>
        /// <param name="itemType">The type of form item on which to create the search criteria, a View/ Form.</param>
        /// <returns>Management Criteria object to be used to run form queries.</returns>
        private static _Manager.Filters.Criteria CreateCriteria(IEnumerable<Guid> searchValue, FormsItemType itemType) {
            if (searchValue == null) throw new ArgumentNullException("searchValue");
            _Manager.Filters.Expression guidExpression = null;
            _Manager.Filters.Expression printableVersionExpression = null;

            switch (itemType) {
                case FormsItemType.Form:
                    guidExpression = new _Manager.Filters.PropertyExpression(_Manager.Filters.FilterProperty.FormGuid);
                    printableVersionExpression = new _Manager.Filters.PropertyExpression(_Manager.Filters.FilterProperty.FormPrintableVersion);
                    break;
                case FormsItemType.View:
                    guidExpression = new _Manager.Filters.PropertyExpression(_Manager.Filters.FilterProperty.ViewGuid);
                    printableVersionExpression = new _Manager.Filters.PropertyExpression(_Manager.Filters.FilterProperty.ViewPrintableVersion);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("itemType");
            }

            _Manager.Filters.Or guidQueryFilter = new _Manager.Filters.Or();
            foreach (Guid guid in searchValue) {
                _Manager.Filters.ValueExpression guidValue = new _Manager.Filters.ValueExpression(guid);
                _Manager.Filters.Equals guidEquals = new _Manager.Filters.Equals(guidExpression, guidValue);

                // Each term also requires the printable version to be true, so only the printable
                // version of each form or view matches.
                _Manager.Filters.ValueExpression printableVersionValue = new _Manager.Filters.ValueExpression(true);
                _Manager.Filters.Equals printableVersionEquals = new _Manager.Filters.Equals(printableVersionExpression, printableVersionValue);

                guidQueryFilter.Predicates.Add(new _Manager.Filters.And(guidEquals, printableVersionEquals));
            }

            return new _Manager.Filters.Criteria(_Manager.Speed.Realtime, _Manager.Status.NA, guidQueryFilter);
        }
        #endregion

        #region IDeploymentCollatorService Members

        /// <summary>
        /// Post deployment stage, validates the items deployed after a successful deployment for references.
        /// </summary>
        /// <param name="plan">The deployment plan that contains all the service used to deploy.</param>
        public void PostDeploy(_DeploymentPlan plan) {
            if (disposed) throw new ObjectDisposedException(this.GetType().FullName);
            if (plan == null) throw new ArgumentNullException("plan");
            try {
                // Items are collected before any validation starts; an empty list is still passed
                // to the session data.
                _formsSessionData.PostDeploymentValidation(GetListOfItemsForPostValidation(plan));

            }
            catch (_Manager.NotCheckedInException nciex) {
                // Not-checked-in and not-found errors are rethrown as friendly exceptions; any
                // other exception passes through unchanged.
                throw (nciex.CreateFriendlyException());
            }
            catch (_Manager.NotFoundException nfex) {
                throw (nfex.CreateFriendlyException());
            }
        }

        /// <summary>
        /// Nothing is done before deployment apart from checking that the service is usable and the
        /// plan is not null.
        /// </summary>
        public void PreDeploy(_DeploymentPlan plan) {
            if (disposed) throw new ObjectDisposedException(this.GetType().FullName);
            if (plan == null) throw new ArgumentNullException("plan");
        }
        #endregion

        /// <summary>
        /// Only the first call releases the imports, and after that every public member throws
        /// ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                _formsSessionData = null;
                _logger = null;

                disposed = true;
            }
        }

        public void Dispose() {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
