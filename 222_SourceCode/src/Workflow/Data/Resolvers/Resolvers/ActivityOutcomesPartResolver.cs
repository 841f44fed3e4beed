/*
 * Resolves an activity name into the outcome names recorded by that activity's instances in the
 * current process instance. A null or empty name gives an empty string array.
 */
using SourceCode.Framework.Data;
using System.Linq;
using SourceCode.Workflow.Data;
using SourceCode.KO;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers
{
    public class ActivityOutcomesPartResolver : RuntimeDataResolverBase
    {
        public override string Id
        {
            get
            {
                return "6a69c019-d4b0-4b97-aa1d-307c91700728";
            }
        }

        public override object OnGetValue(string data)
        {
            if (string.IsNullOrEmpty(data))
                return new string[]{};

            // Instances of other activities are skipped. Each kept instance adds its own array of
            // outcome names, so the result is an array of arrays sorted by finish date.
            return (from x in KOHelper.GetProcessInstance(ResolverManager.Context).ActivityInstances.OfType<ActivityInstance>()
                         where x.Activity.Name == data
                         orderby x.FinishDate
                         select (from y in x.Outcomes select y.Name).ToArray()).ToArray();
        }
    }
}
