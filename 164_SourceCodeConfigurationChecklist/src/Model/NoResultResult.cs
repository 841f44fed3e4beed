/*
 * Stands for a task that produced no result, either left unrun or skipped because a dependency
 * failed; it is never a success and registers itself as the parent's result.
 */
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Tasks;
using SourceCode.Configuration.Checklist.View;

namespace SourceCode.Configuration.Checklist.Model
{
	/// <summary>
	/// Summary description for NoResultResult.
	/// </summary>
	public class NoResultResult : Result
	{
		#region Constructors
		public NoResultResult(Task parent, bool dependencyFailed) : base(parent)
		{
            DependancyFailed = dependencyFailed;
			Initialize();
		}
		#endregion
		public override void GenerateView(IDataView view)
		{
			base.GenerateView(view);
			if(DependancyFailed)
			{
				if (Parent is IisFeature)
				{
                    IisFeature feature = Parent as IisFeature;
                    // && binds before ||, so ASP.NET 4.5 matches on any OS while ASP.NET 3.5 also
                    // needs IsOS6_2; the ISAPI hint is appended to the dependency message.
                    if (feature.IsOS6_2 && feature.FriendlyName == "ASP.NET 3.5" || feature.FriendlyName == "ASP.NET 4.5")
                    {
                        string descr = " Ensure that the following features are enabled in IIS.\nISAPI Extensions\nISAPI Filters";
                        view.CreateText(Resources.DependencyTask + descr);
                    }
				}
                else
                {
                    view.CreateText(Resources.DependencyTask);
                }
			}
			else
			{
				view.CreateText(Resources.UnrunTask);
			}
		}
	}
}
