/*
 * Extends a shape event item with voting and form-integration data: a voting rule, a voting
 * outcome, a form integration type, a parameter mapping and a list of linked destination-set
 * references. OnSave adds these after the base has written its own data, and OnLoad reads them
 * back by key. The constructor creates the reference list and a default voting rule, while the
 * parameter mapping starts null and is saved only once assigned.
 */
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;



namespace SourceCode.Workflow.Design
{
    public class ShapeClientEventItem : ShapeEventItem
    {
        public ShapeVotingRuleItem ShapeVotingRuleItem { get; set; }
        public ShapeItemStringCollection LinkedDestinationSetReferenceCollection { get; set; }
        public VotingOutcomeValues VotingOutcomeValue { get; set; }
        public FormIntegrationTypes FormIntegrationType { get; set; }
        public ShapeClientEventParameterMapping ShapeClientEventParameterMapping { get; set; }
        public ShapeClientEventItem() :  base()
        {
            // Load fills this list in place. The voting rule created next is replaced by whatever
            // object OnLoad reads, or kept if its key is absent.
            LinkedDestinationSetReferenceCollection = new ShapeItemStringCollection(this);
            ShapeVotingRuleItem = new ShapeVotingRuleItem();
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (LinkedDestinationSetReferenceCollection != null)
            {
                content.SetListProperty("LinkedDestinationSetReferenceCollection", LinkedDestinationSetReferenceCollection);
            }

            // Written every time, even at its default value, unlike VotingOutcomeValue below.
            content.SetProperty("FormIntegrationType", FormIntegrationType);

            if (ShapeVotingRuleItem != null)
            {
                content.SetProperty("ShapeVotingRuleItem", ShapeVotingRuleItem);
            }
            // None is never written; OnLoad sets None explicitly when the key is missing, so
            // reloading into a used object also clears an old outcome.
            if (VotingOutcomeValue != VotingOutcomeValues.None)
            {
                content.SetProperty("VotingOutcomeValue", VotingOutcomeValue);
            }
            if (ShapeClientEventParameterMapping != null)
            {
                content.SetProperty("ShapeClientEventParameterMapping", ShapeClientEventParameterMapping);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("LinkedDestinationSetReferenceCollection"))
            {
                content.GetListProperty("LinkedDestinationSetReferenceCollection", LinkedDestinationSetReferenceCollection);
            }
            if (content.HasProperty("FormIntegrationType"))
            {
                FormIntegrationType = (FormIntegrationTypes)content.GetPropertyAsEnum("FormIntegrationType", typeof(FormIntegrationTypes));
            }
            if (content.HasProperty("ShapeVotingRuleItem"))
            {
                // Replaces the instance built by the constructor with the persisted object.
                ShapeVotingRuleItem = (ShapeVotingRuleItem)content.GetPropertyAsPersistableObject("ShapeVotingRuleItem");
            }
            if (content.HasProperty("VotingOutcomeValue"))
            {
                VotingOutcomeValue = (VotingOutcomeValues)content.GetPropertyAsEnum("VotingOutcomeValue", typeof(VotingOutcomeValues));
            }
            else
            {
                VotingOutcomeValue = VotingOutcomeValues.None;
            }
            if (content.HasProperty("ShapeClientEventParameterMapping"))
            {
                ShapeClientEventParameterMapping = (ShapeClientEventParameterMapping)content.GetPropertyAsPersistableObject("ShapeClientEventParameterMapping");
            }
        }

    }
}
