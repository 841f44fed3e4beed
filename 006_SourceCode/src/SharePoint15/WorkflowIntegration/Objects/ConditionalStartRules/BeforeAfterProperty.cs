/*
 * Holds one named value pair: a Key with the value before and the value after, kept as plain
 * settable properties with no checks.
 */
namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    public class BeforeAfterProperty
    {
        public BeforeAfterProperty()
        {

        }

        public BeforeAfterProperty(string key, object beforeValue, object afterValue)
        {
            this.Key = key;
            this.BeforeValue = beforeValue;
            this.AfterValue = afterValue;
        }

        public string Key
        {
            get;
            set;
        }

        public object BeforeValue
        {
            get;
            set;
        }

        public object AfterValue
        {
            get;
            set;
        }

    }
}
