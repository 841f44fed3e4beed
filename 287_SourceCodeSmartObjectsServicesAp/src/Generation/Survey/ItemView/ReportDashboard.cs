/*
 * Generates the survey's report dashboard view by reusing the base dashboard generation unchanged,
 * passing the column data through, and then filing the view under the owner's Views category.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities;
using SourceCode.HostClientAPI;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.NewTask;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.TaskReport;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.TaskView;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    class ReportDashboard : Generation.Base.ItemView.ReportDashboard
    {
        internal ReportDashboard(AppCreator appCreator, List<string[]> columnData) : base(appCreator, columnData){ }

        public override void Create()
        {
            base.Create();

            // Set after base.Create so this category takes effect over any category that call
            // assigns.
            _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
        }
    }
}
