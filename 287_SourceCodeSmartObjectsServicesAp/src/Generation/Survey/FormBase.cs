using System;
using System.Net;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Eventing;

using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey
{
    /// <summary>The base Form.</summary>
    internal class FormBase : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase
    {
        /// <summary>
        /// This hides the base _iApp field with the survey-typed app, so code in this class sees
        /// SurveyApp without a cast.
        /// </summary>
        protected new SurveyApp _iApp;

        /// <summary>Parameterised constructor</summary>
        /// <param name="appCreator">The app creator</param>
        internal FormBase(AppCreator appCreator) : base(appCreator)
        {
            // The cast throws InvalidCastException when the creator's app is not a SurveyApp.
            _iApp = (SurveyApp)appCreator.IApp;
        }

        /// <summary>
        /// Returns a new If Rule to evaluate the date for the survey Open and Close dates
        /// </summary>
        /// <param name="formViewTitle">Title of the form view</param>
        /// <param name="viewHeader">Intermediate view.</param>
        /// <param name="viewHeaderAreaItemId">GUID for the header controls.</param>
        /// <param name="formFooterAreaItemId">GUID for the form page footer controls.</param>
        /// <returns>Handler containing the validation rules.</returns>
        internal Handler ValidateSurveyDatesHandler(string formViewTitle, IntermediateView viewHeader, Guid viewHeaderAreaItemId, Guid formFooterAreaItemId)
        {
            // Create a new If Rule
            Handler IfRule = RuleHelper.NewIfHandler(RuleType.Form);
            /* <or>
                <lessThan>
                  <form-view-property display="CloseOn" dataType="DateTime" />
                  <view-property containingViewName="Survey_User_Header" displayName="CurrentDate" id="A001" type="DateTime" controlDefinitionId="00000000-0000-0000-0000-000000000000" />
                </lessThan>
                <lessThan>
                  <form-view-property display="CloseOn" dataType="DateTime" />
                  <form-view-property display="ActiveFrom" dataType="DateTime" />
                </lessThan>
              </or>*/
            IfRule.Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new Or(
                new LessThan(
                    RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.View, viewHeader.ControlDefinitionIds["CloseOn"].ToString(), ExpressionType.DateTime), viewHeaderAreaItemId),
                    new PropertyExpression(PropertyExpressionSourceType.Date, "CurrentDate", ExpressionType.DateTime)
                ),
                new LessThan(
                    RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.View, viewHeader.ControlDefinitionIds["CloseOn"].ToString(), ExpressionType.DateTime), viewHeaderAreaItemId),
                    RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.View, viewHeader.ControlDefinitionIds["ActiveFrom"].ToString(), ExpressionType.DateTime), viewHeaderAreaItemId)
                )
            )));
            // <text>
            SourceMapping Source = RuleHelper.CreateValueSourceMapping( $@"<b>Validation Failed For {WebUtility.HtmlEncode(formViewTitle) }</b><br><i>Close On - </i> Date must be in the future and after the Active date.");
            
            //<transferData>
            IfRule.Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, CreateValidationMapping(formFooterAreaItemId, Source)));

            // The handler is only returned; the caller must add it to an event. Its action runs
            // when either condition is true: CloseOn is earlier than the current date, or CloseOn
            // is earlier than ActiveFrom. The header view must define both CloseOn and ActiveFrom,
            // or the dictionary lookup throws KeyNotFoundException. The form title is HTML-encoded
            // before it goes into the markup message shown in the footer.
            return IfRule;
        }
    }
}
