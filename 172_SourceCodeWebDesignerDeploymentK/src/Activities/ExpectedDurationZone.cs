/*
 * Three time units numbered 1 to 3, so the enum's default value 0 matches none of them.
 */
namespace SourceCode.WebDesigner.Deployment.K2Process.Activities
{
    public enum ExpectedDurationZone
    {
	    Days =1,
	    Hours =2,
        Minutes = 3
    }
}
