using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Resources
{
    [GeneratedCode("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "14.0.0.0")]
    [DebuggerNonUserCode]
    internal class Ribbon
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Ribbon()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Resources.Ribbon", Assembly.Load("App_GlobalResources"));
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string fileRibbon_close => ResourceManager.GetString("fileRibbon_close", resourceCulture);
        internal static string fileRibbon_info => ResourceManager.GetString("fileRibbon_info", resourceCulture);
        internal static string fileRibbon_new => ResourceManager.GetString("fileRibbon_new", resourceCulture);
        internal static string fileRibbon_options => ResourceManager.GetString("fileRibbon_options", resourceCulture);
        internal static string homeRibbon_1to1 => ResourceManager.GetString("homeRibbon_1to1", resourceCulture);
        internal static string homeRibbon_align => ResourceManager.GetString("homeRibbon_align", resourceCulture);
        internal static string homeRibbon_alignBottom => ResourceManager.GetString("homeRibbon_alignBottom", resourceCulture);
        internal static string homeRibbon_alignCenter => ResourceManager.GetString("homeRibbon_alignCenter", resourceCulture);
        internal static string homeRibbon_alignFull => ResourceManager.GetString("homeRibbon_alignFull", resourceCulture);
        internal static string homeRibbon_alignLeft => ResourceManager.GetString("homeRibbon_alignLeft", resourceCulture);
        internal static string homeRibbon_alignRight => ResourceManager.GetString("homeRibbon_alignRight", resourceCulture);
        internal static string homeRibbon_alignTop => ResourceManager.GetString("homeRibbon_alignTop", resourceCulture);
        internal static string homeRibbon_bold => ResourceManager.GetString("homeRibbon_bold", resourceCulture);
        internal static string homeRibbon_bulletList => ResourceManager.GetString("homeRibbon_bulletList", resourceCulture);
        internal static string homeRibbon_color => ResourceManager.GetString("homeRibbon_color", resourceCulture);
        internal static string homeRibbon_copy => ResourceManager.GetString("homeRibbon_copy", resourceCulture);
        internal static string homeRibbon_cut => ResourceManager.GetString("homeRibbon_cut", resourceCulture);
        internal static string homeRibbon_decreaseIndent => ResourceManager.GetString("homeRibbon_decreaseIndent", resourceCulture);
        internal static string homeRibbon_fitToWindow => ResourceManager.GetString("homeRibbon_fitToWindow", resourceCulture);
        internal static string homeRibbon_flipHorizontal => ResourceManager.GetString("homeRibbon_flipHorizontal", resourceCulture);
        internal static string homeRibbon_flipVertical => ResourceManager.GetString("homeRibbon_flipVertical", resourceCulture);
        internal static string homeRibbon_grid => ResourceManager.GetString("homeRibbon_grid", resourceCulture);
        internal static string homeRibbon_increaseIndent => ResourceManager.GetString("homeRibbon_increaseIndent", resourceCulture);
        internal static string homeRibbon_italic => ResourceManager.GetString("homeRibbon_italic", resourceCulture);
        internal static string homeRibbon_notes => ResourceManager.GetString("homeRibbon_notes", resourceCulture);
        internal static string homeRibbon_numberList => ResourceManager.GetString("homeRibbon_numberList", resourceCulture);
        internal static string homeRibbon_paste => ResourceManager.GetString("homeRibbon_paste", resourceCulture);
        internal static string homeRibbon_properties => ResourceManager.GetString("homeRibbon_properties", resourceCulture);
        internal static string homeRibbon_rename => ResourceManager.GetString("homeRibbon_rename", resourceCulture);
        internal static string homeRibbon_rotateLeft => ResourceManager.GetString("homeRibbon_rotateLeft", resourceCulture);
        internal static string homeRibbon_rotateRight => ResourceManager.GetString("homeRibbon_rotateRight", resourceCulture);
        internal static string homeRibbon_selectAll => ResourceManager.GetString("homeRibbon_selectAll", resourceCulture);
        internal static string homeRibbon_startProcess => ResourceManager.GetString("homeRibbon_startProcess", resourceCulture);
        internal static string homeRibbon_underline => ResourceManager.GetString("homeRibbon_underline", resourceCulture);
        internal static string ribbon_autosave_desc => ResourceManager.GetString("ribbon_autosave_desc", resourceCulture);
        internal static string ribbon_error => ResourceManager.GetString("ribbon_error", resourceCulture);
        internal static string Ribbon_File_Options_CanvasInteractionDescription => ResourceManager.GetString("Ribbon_File_Options_CanvasInteractionDescription", resourceCulture);
        internal static string Ribbon_File_Options_CanvasInteractionHeader => ResourceManager.GetString("Ribbon_File_Options_CanvasInteractionHeader", resourceCulture);
        internal static string Ribbon_File_Options_CanvasInteraction_DragSelectSubText => ResourceManager.GetString("Ribbon_File_Options_CanvasInteraction_DragSelectSubText", resourceCulture);
        internal static string Ribbon_File_Options_CanvasInteraction_DragSelectText => ResourceManager.GetString("Ribbon_File_Options_CanvasInteraction_DragSelectText", resourceCulture);
        internal static string Ribbon_File_Options_CanvasInteraction_Inverted => ResourceManager.GetString("Ribbon_File_Options_CanvasInteraction_Inverted", resourceCulture);
        internal static string Ribbon_File_Options_CanvasInteraction_PanCanvasSubText => ResourceManager.GetString("Ribbon_File_Options_CanvasInteraction_PanCanvasSubText", resourceCulture);
        internal static string Ribbon_File_Options_CanvasInteraction_PanCanvasText => ResourceManager.GetString("Ribbon_File_Options_CanvasInteraction_PanCanvasText", resourceCulture);
        internal static string Ribbon_File_Options_TipDescription => ResourceManager.GetString("Ribbon_File_Options_TipDescription", resourceCulture);
        internal static string Ribbon_File_Options_TipHeader => ResourceManager.GetString("Ribbon_File_Options_TipHeader", resourceCulture);
        internal static string Ribbon_File_Options_Tips_ResetAll => ResourceManager.GetString("Ribbon_File_Options_Tips_ResetAll", resourceCulture);
        internal static string ribbon_fontArial => ResourceManager.GetString("ribbon_fontArial", resourceCulture);
        internal static string ribbon_fontArialBlack => ResourceManager.GetString("ribbon_fontArialBlack", resourceCulture);
        internal static string ribbon_fontCourierNew => ResourceManager.GetString("ribbon_fontCourierNew", resourceCulture);
        internal static string ribbon_fontDefault => ResourceManager.GetString("ribbon_fontDefault", resourceCulture);
        internal static string ribbon_fontFace => ResourceManager.GetString("ribbon_fontFace", resourceCulture);
        internal static string ribbon_fontSize => ResourceManager.GetString("ribbon_fontSize", resourceCulture);
        internal static string ribbon_fontSizeBig => ResourceManager.GetString("ribbon_fontSizeBig", resourceCulture);
        internal static string ribbon_fontSizeBitSmall => ResourceManager.GetString("ribbon_fontSizeBitSmall", resourceCulture);
        internal static string ribbon_fontSizeMax => ResourceManager.GetString("ribbon_fontSizeMax", resourceCulture);
        internal static string ribbon_fontSizeMediumLarge => ResourceManager.GetString("ribbon_fontSizeMediumLarge", resourceCulture);
        internal static string ribbon_fontSizeNormal => ResourceManager.GetString("ribbon_fontSizeNormal", resourceCulture);
        internal static string ribbon_fontSizeVeryBig => ResourceManager.GetString("ribbon_fontSizeVeryBig", resourceCulture);
        internal static string ribbon_fontSizeVerySmall => ResourceManager.GetString("ribbon_fontSizeVerySmall", resourceCulture);
        internal static string ribbon_fontTimesNewRoman => ResourceManager.GetString("ribbon_fontTimesNewRoman", resourceCulture);
        internal static string ribbon_gottostart => ResourceManager.GetString("ribbon_gottostart", resourceCulture);
        internal static string ribbon_propertiesPanel => ResourceManager.GetString("ribbon_propertiesPanel", resourceCulture);
        internal static string ribbon_redo => ResourceManager.GetString("ribbon_redo", resourceCulture);
        internal static string ribbon_report => ResourceManager.GetString("ribbon_report", resourceCulture);
        internal static string ribbon_rulesPanel => ResourceManager.GetString("ribbon_rulesPanel", resourceCulture);
        internal static string ribbon_search => ResourceManager.GetString("ribbon_search", resourceCulture);
        internal static string ribbon_settings => ResourceManager.GetString("ribbon_settings", resourceCulture);
        internal static string ribbon_sharepointIntegration => ResourceManager.GetString("ribbon_sharepointIntegration", resourceCulture);
        internal static string ribbon_startProcess => ResourceManager.GetString("ribbon_startProcess", resourceCulture);
        internal static string ribbon_toolbox => ResourceManager.GetString("ribbon_toolbox", resourceCulture);
        internal static string ribbon_undo => ResourceManager.GetString("ribbon_undo", resourceCulture);
        internal static string ribbon_watermark_align => ResourceManager.GetString("ribbon_watermark_align", resourceCulture);
        internal static string ribbon_watermark_clipboard => ResourceManager.GetString("ribbon_watermark_clipboard", resourceCulture);
        internal static string ribbon_watermark_show => ResourceManager.GetString("ribbon_watermark_show", resourceCulture);
        internal static string ribbon_watermark_step => ResourceManager.GetString("ribbon_watermark_step", resourceCulture);
        internal static string ribbon_watermark_view => ResourceManager.GetString("ribbon_watermark_view", resourceCulture);
        internal static string ribbon_watermark_zoom => ResourceManager.GetString("ribbon_watermark_zoom", resourceCulture);
        internal static string ribbon_zoom => ResourceManager.GetString("ribbon_zoom", resourceCulture);
        internal static string ribbon_zoom_in => ResourceManager.GetString("ribbon_zoom_in", resourceCulture);
        internal static string ribbon_zoom_out => ResourceManager.GetString("ribbon_zoom_out", resourceCulture);
    }
}
