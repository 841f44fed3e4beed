using ComponentFactory.Krypton.Navigator;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// The studio's side panel service: the navigator that holds the toolbox, solution and object browser pages.
    /// </summary>
    public interface IToolBoxContainer
    {
        KryptonNavigator KryptonNavigator { get; set; }
    }
}
