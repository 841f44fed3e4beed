/*
 * Holds one installer panel's type and its per-position display levels, and packs panel data into
 * untyped lists. A dialog's type is parsed from a string given to the constructor. Its levels are
 * kept both as a UILEVEL array and as a digit string with one decimal digit per level. GetFlags
 * and SetInitDialogLevel convert between the two forms, which lets ResetDialogLevel rebuild the
 * array from the stored string. GetDialog is a separate static helper that fills the two
 * ArrayLists of a Dialog struct in a fixed order, and SC_DialogList keys dialogs by panel type.
 */
namespace SourceCode.Install.Common
{
    using System;
    using System.Collections;

    public class SC_Dialog
    {
        /// <summary>
        /// Current level for each position; SC_Dialogs.setPanelInfo changes entries of this array
        /// in place when it merges a repeated panel.
        /// </summary>
        private UILEVEL[] _dialogLevel;
        /// <summary>
        /// Digit-string form of the levels, for example "102"; ResetDialogLevel parses it back, so
        /// it must hold only digits.
        /// </summary>
        private string _initDialogLevel;
        private string _component;
        private UITYPE _dialogType;
        private bool _flag = false;
        private string _flagList;
        private string _flags;

        public UILEVEL[] DialogLevel
        {
            get { return _dialogLevel; }
            set { _dialogLevel = value; }
        }

        public string InitDialogLevel
        {
            get { return _initDialogLevel; }
            set { _initDialogLevel = value; }
        }

        public void SetInitDialogLevel(UILEVEL[] ul)
        {
            // for serialization purposes
            // convert the UILEVEL array into a string
            string sUL = string.Empty;
            // Each level is written as its decimal value, so this round-trips through GetFlags
            // only while every value is 0 to 9; levels with values 1, 0, 2 become "102".
            for (int x = 0; x < ul.Length; x++)
                sUL += Convert.ToInt32(ul[x]).ToString();
            _initDialogLevel = sUL;
        }

        public string Component
        {
            get { return _component; }
            set { _component = value; }
        }

        public UITYPE DialogType
        {
            get { return _dialogType; }
            set { _dialogType = value; }
        }

        public bool DontShow
        {
            get { return _flag; }
            set { _flag = value; }
        }

        public string FlagList
        {
            get { return _flagList; }
            set { _flagList = value; }
        }

        public string FlagS
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public SC_Dialog()
        {
        }

        public SC_Dialog(string sType)
        {
            Load(sType);
        }

        /// <summary>
        /// Readers index both lists by position, so the Add order is the contract: SummaryInfo gets
        /// panel object, name, list flag, label (0 to 3), and ScreenInfo gets name, panel object,
        /// limited-UI flag, label, last flag (0 to 4).
        /// </summary>
        public static Dialog GetDialog(string sPanelName, bool bListInSummary, string sSummaryLabel, object oPanel, bool bLimitedUIPanel, bool bAppUnused)
        {
            Dialog DialogPanel = new Dialog();

            DialogPanel.ScreenInfo.Add(sPanelName);
            DialogPanel.SummaryInfo.Add(oPanel);

            DialogPanel.SummaryInfo.Add(sPanelName);
            DialogPanel.SummaryInfo.Add(bListInSummary);
            DialogPanel.SummaryInfo.Add(sSummaryLabel);

            DialogPanel.ScreenInfo.Add(oPanel);
            DialogPanel.ScreenInfo.Add(bLimitedUIPanel);
            DialogPanel.ScreenInfo.Add(sSummaryLabel);
            DialogPanel.ScreenInfo.Add(bAppUnused);
            return DialogPanel;
        }

        private void Load(string sType)
        {
            _dialogType = getType(sType);
        }

        private UITYPE getType(string sType)
        {
            // Only an exact "1" or "2" picks SETUP or CONFIG; any other text, such as "01" or "
            // 1", gives GENERIC, and a null sType throws on Equals.
            if (sType.Equals("1"))			// do not want to use something from registry unless it is 100% true
                return UITYPE.SETUP;			// so the type must equal 1
            else if (sType.Equals("2"))		// do not want to use something from registry unless it is 100% true
                return UITYPE.CONFIG;			// so the type must equal 2
            else
                return UITYPE.GENERIC;
        }

        public UILEVEL[] GetFlags(String sFlags)
        {
            int flagpos = 0;
            UILEVEL[] ul = new UILEVEL[sFlags.Length];
            foreach (char c in sFlags.ToCharArray())
            {
                // Each character is parsed as one decimal digit and cast, so "120" gives three
                // levels with values 1, 2, 0; a non-digit throws FormatException, and an empty
                // string yields an empty array.
                ul[flagpos] = (UILEVEL)Convert.ToInt32(c.ToString());
                flagpos++;
            }
            return ul;
        }

        public void ResetDialogLevel()
        {
            // Builds a fresh array from the stored string, discarding any in-place merges; if
            // InitDialogLevel was never set, GetFlags throws when it reads the string's Length.
            _dialogLevel = GetFlags(_initDialogLevel);
        }

        public void SetInitDialogLevel(string ul)
        {
            // for serialization purposes
            _initDialogLevel = ul;
        }

        #region Nested type: Dialog

        /// <summary>
        /// Value type whose lists are created lazily by the getters; copies taken before first
        /// access each create their own lists, while copies taken after share them.
        /// </summary>
        public struct Dialog
        {
            private ArrayList _al;
            private ArrayList _aSum;

            public ArrayList ScreenInfo
            {
                get
                {
                    if (_al == null)
                        _al = new ArrayList();
                    return _al;
                }
            }

            public ArrayList SummaryInfo
            {
                get
                {
                    if (_aSum == null)
                        _aSum = new ArrayList();
                    return _aSum;
                }
            }
        }

        #endregion
    }

    // This class will hold all Optional Dialogs for a Component
    public class SC_DialogList
    {
        /// <summary>
        /// Keyed by panel type; Add throws on a repeated key.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, SC_Dialog> DialogList = new System.Collections.Generic.Dictionary<string, SC_Dialog>();
    }
}
