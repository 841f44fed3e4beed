/*
 * Shows a fixed informational message about SmartObject services and checks nothing. OnValidate
 * creates the informational result, and OnRepair only validates again.
 */
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using System.Drawing;
using SourceCode.Configuration.Checklist.View;

namespace SourceCode.Configuration.Checklist.Tasks
{
    internal class SmoServices : Task
    {
        public class MyResult : Result
        {
            /// <summary>
            /// The success argument is ignored: the base always gets true, and warning and repair
            /// are turned off, so every result is information only.
            /// </summary>
            public MyResult(Model.Task parent, bool success)
                : base(parent, true)
            {
                IsInformation = true;
                IsWarning = false;
                CanRepair = false;
                CanRepairAll = false;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                SmoServices task = (SmoServices)Parent;

                view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Information).ForeColor = Color.Blue;
                // string.Format with only a format argument returns the resource text unchanged.
                view.CreateText(string.Format(TaskResources.SmartObjectServices_Info));
            }
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
        }



        protected override void OnValidate()
        {
            new MyResult(this, false);      
        }

        protected override void OnRepair()
        {
            Validate();
        }
    }
}
