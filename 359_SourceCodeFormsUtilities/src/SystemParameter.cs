/*
 * Lists reserved system parameter names, each starting with an underscore; the getter hands out
 * the shared array itself, so writing to an element changes it for every caller.
 */
namespace SourceCode.Forms.Utilities
{
    public class SystemParameter
    {
        public static string[] SystemParameters{get{return _systemParameters;}}
        private static string[] _systemParameters = { "_ID", "_NAME", "_ACTIONS", "_MODE", "_OVERFLOWY", "_DEBUG", "_NAVIGATEEVENTS", "_LEVEL", "_THEME", "_STATE", "_SUBSTATE", "_RENDERWORKFLOWSTRIP", "_WFVIEWWIDTH", "_RENDEREDINDICATORMODE", "_INITIALIZEINDICATORMODE", "_INITIALIZEINDICATORDELAY", "_DRAFTID", "_NAVIGATEDSERVEREVENTS", "_STYLEPROFILE", "_UI-CULTURE"  };
    }
}
