/*
 * Registers the script and style bundles that the viewer's pages reference by virtual path. Global
 * calls RegisterBundles once at application start and turns optimizations on, so each bundle is
 * served as one combined, minified response. Each third-party library gets its own bundle. The
 * viewer's own scripts share the "~/bundles" path. Styles are split into jQuery UI, Bootstrap and
 * site bundles.
 */
using System.Web;
using System.Web.Optimization;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            bundles.Add(new ScriptBundle("~/bundles/components/bootstrap/js").Include(
                "~/assets/js/components/bootstrap/js/bootstrap.min.js"
            ));

            bundles.Add(new ScriptBundle("~/bundles/components/jquery/js").Include(
                "~/assets/js/components/jquery/jquery.min.js"
            ));

            bundles.Add(new ScriptBundle("~/bundles/components/jqueryui/js").Include(
                "~/assets/js/components/jqueryui/jquery-ui.min.js"
            ));

            bundles.Add(new ScriptBundle("~/bundles/components/angularjs/js").Include(
                "~/assets/js/components/angularjs/angular.min.js"
            ));

            bundles.Add(new ScriptBundle("~/bundles/components/moment/js").Include(
                "~/assets/js/components/moment/moment.min.js"
            ));

            // A bundle emits its files in Include order, so chart-custom.min.js always follows the
            // Chart.js library inside this bundle.
            bundles.Add(new ScriptBundle("~/bundles/components/ChartJs/js").Include(
                "~/assets/js/components/ChartJs/Chart.min.js",
                "~/assets/js/components/ChartJs/chart-custom.min.js"
            ));

            // The application scripts are concatenated in exactly this order, with init.js last.
            // Registering bundles only defines their content; the order in which pages emit the
            // separate library bundles is set where they are rendered.
            bundles.Add(new ScriptBundle("~/bundles").Include(
                "~/assets/js/general.js",
                "~/assets/js/common.js",
                "~/assets/js/comments.js",
                "~/assets/js/attachments.js",
                "~/assets/js/draw-chart.js",
                "~/assets/js/participants.js",
                "~/assets/js/process-activity-data.js",
                "~/assets/js/activity-bind.js",
                "~/assets/js/changeflow.js",
                "~/assets/js/thinflow.js",
                "~/assets/js/thickflow.js",
                "~/assets/js/event-list.js",
                "~/assets/js/init.js"
            ));

            // Order is very important for these files to work, they have explicit dependencies
            bundles.Add(new StyleBundle("~/bundles/components/jqueryui/css").Include(
                    "~/assets/js/components/jqueryui/jquery-ui.min.css"));
            bundles.Add(new StyleBundle("~/bundles/components/bootstrap/css").Include(
                "~/assets/js/components/bootstrap/css/bootstrap.min.css"));
            // The site styles need their own path because "~/bundles" is already taken by the
            // application script bundle.
            bundles.Add(new StyleBundle("~/bundlescss").Include(
                 "~/assets/css/flow-colors.css",
                 "~/assets/css/main.css"
            ));
        }
    }
}
