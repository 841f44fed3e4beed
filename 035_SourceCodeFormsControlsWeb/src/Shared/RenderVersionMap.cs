using System;
using System.Collections.Generic;
using System.Web;
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public class RenderVersionMap
    {
        private const string CONTEXT_ITEM_NAME = "SCRenderVersionMapping";

        public static RenderVersionMap Current
        {
            get
            {
                // HttpContext.Current must not be null here; otherwise accessing Items throws.
                var item = HttpContext.Current.Items[CONTEXT_ITEM_NAME] as RenderVersionMap;
                if (item == null)
                {
                    item = new RenderVersionMap();
                    HttpContext.Current.Items[CONTEXT_ITEM_NAME] = item;
                }
                return item;
            }
        }

        public Dictionary<string, int> RenderVersionIndexedByControlId = new Dictionary<string, int>();

        private RenderVersionMap()
        {
        }

        // if we don't have a render version it means:
        // - this is the first time a form is asked for / first call to ExecuteFormList
        // - caching was turned off AND there hasn't actually been a first round of actual rendering yet
        //   because the viewInstance\render isn't called until after ExecuteFormListResponse returns
        // SO ---
        // in either of these cases we need to ensure there is one by calling RefreshMap which applies the RenderVersion
        internal static void EnsureRenderVersionMap(Form form)
        {
            var map = Current.RenderVersionIndexedByControlId;
            // The map is rebuilt only while it is empty. Once any entry exists for this request,
            // later forms or views keep the existing map.
            if (map == null || map.Count == 0)
            {
                RefreshMap(form);
            }
        }
        internal static void EnsureRenderVersionMap(View view)
        {
            var map = Current.RenderVersionIndexedByControlId;
            if (map == null || map.Count == 0)
            {
                RefreshMap(view);
            }
        }

        /*
        * The structure of a mapping is this:
        * Keys => {FORM_GUID}_{VIEW_OR_CONTROL_GUID}
        *         where FORM_GUID is always Guid.Empty for VIEW_OR_CONTROL_GUIDs in the form host
        * Values => Current version of the Form of View (all controls share the same value in a given context)
        */
        private static void RefreshMap(Form form)
        {
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // form host controls e.g. HOST_FORM_CONTROL
            var formGuid = Guid.Empty.ToString();
            foreach (var ctrl in form.Controls)
            {
                var key = formGuid + "_" + ctrl.Guid.ToString();
                // Add throws if two controls share a Guid, because every host control is keyed
                // with the same empty form Guid.
                map.Add(key, form.RenderVersion); // UpdatePanel.ctl01, form.Version
            }
            // view controls e.g. VIEWINSTANCE_FORM_CONTROL
            foreach (var viewInstance in form.ViewInstances)
            {
                var viewGuid = viewInstance.Guid.ToString();
                foreach (var ctrl in viewInstance.View.Controls)
                    // grid the.separator, grid.ctl17, grid.ctl10, ..
                {
                    // View controls are keyed by the view instance Guid, so the same view placed
                    // twice on a form gets separate entries.
                    var key = viewGuid + "_" + ctrl.Guid.ToString();
                    map.Add(key, viewInstance.View.RenderVersion);
                }
            }


            var item = new RenderVersionMap();
            item.RenderVersionIndexedByControlId = map;
            // A new map object replaces the one in context.Items. Any reference to the previous
            // map taken through Current is no longer the current one.
            HttpContext.Current.Items[CONTEXT_ITEM_NAME] = item;
        }

        private static void RefreshMap(View view)
        {
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // form host controls e.g. HOST_FORM_CONTROL
            var formGuid = Guid.Empty.ToString();
            foreach (var ctrl in view.Controls)
            {
                // A standalone view keys its controls under the empty form Guid, the same scheme
                // as form host controls.
                var key = formGuid + "_" + ctrl.Guid.ToString();
                map.Add(key, view.RenderVersion); // UpdatePanel.ctl01, form.Version
            }
            
            var item = new RenderVersionMap();
            item.RenderVersionIndexedByControlId = map;
            HttpContext.Current.Items[CONTEXT_ITEM_NAME] = item;
        }
    }
}
