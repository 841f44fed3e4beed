using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Plans
{
    /// <summary>
    /// Offers <see cref="SPClientCommand" /> for items List Method.
    /// </summary>
    internal class ReadCommands
    {
        #region GetAllTermsInTermSet Command

        /// <summary>
        /// A command to get all child terms within the selected term set.
        /// </summary>
        /// <returns>An instance of type <see cref="SPClientCommand" />.</returns>
        public static SPClientCommand GetAllTermsInTermSetCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            //Add terms retrievals to PlanData
            dynamic planData = clientExecutionPlanContext.PlanData;
            // An existing TermsRetrievals entry is kept, so a caller can set its own list before
            // this runs.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("TermsRetrievals"))
            {
                planData.TermsRetrievals = PropertyRetrievals.GetDefaultTermRetrievals();
            }

            // The method is bound to a new TaxonomyFunctions instance and is only run when the
            // command runs.
            RunResultQuery<System.Collections.Generic.IEnumerable<Term>> item = new TaxonomyFunctions().GetAllChildTermsInTermSet;
            // isTerminal is passed through unchanged; the plan builder passes true, making this
            // the last command of the plan.
            return new SPClientCommand(isTerminal, item, clientExecutionPlanContext);
        }

        #endregion
    }
}
