/*
 * Holds a fixed list of 19 reserved parameter names. Each name begins with an underscore and is
 * written in upper case. The list is built once, when the class is first used, and read through
 * one static property. No other member and no instance state exists, so creating an instance
 * serves no purpose.
 */
namespace SourceCode.Forms.Utilities
{
    public class SystemParameter
    {
        /// <summary>
        /// Order follows the array literal. Callers that test membership must match the exact case,
        /// because entries are plain strings with no comparer attached.
        /// </summary>
        private static readonly string[] _systemParameters = new string[]{
                                                                             "_ID",
                                                                             "_NAME",
                                                                             "_ACTIONS",
                                                                             "_MODE",
                                                                             "_OVERFLOWY",
                                                                             "_DEBUG",
                                                                             "_NAVIGATEEVENTS",
                                                                             "_LEVEL",
                                                                             "_THEME",
                                                                             "_STATE",
                                                                             "_SUBSTATE",
                                                                             "_RENDERWORKFLOWSTRIP",
                                                                             "_WFVIEWWIDTH",
                                                                             "_RENDEREDINDICATORMODE",
                                                                             "_INITIALIZEINDICATORMODE",
                                                                             "_INITIALIZEINDICATORDELAY",
                                                                             "_DRAFTID",
                                                                             "_NAVIGATEDSERVEREVENTS",
                                                                             "_STYLEPROFILE"
                                                                         };

        /// <summary>
        /// The getter returns the array itself, not a copy, so any element a caller overwrites is
        /// seen by every later caller of this property.
        /// </summary>
        public static string[] SystemParameters { get { return _systemParameters; } }
    }
}
