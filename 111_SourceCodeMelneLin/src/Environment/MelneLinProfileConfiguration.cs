/*
 * A plain container for user profile settings, read and written through properties whose defaults
 * come from the field initializers. Constructing it makes sure a MelneLin folder exists under the
 * user's Personal folder. SplitterDistance is the only property that applies a rule when written.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.MelneLin.Environment
{
    public class MelneLinProfileConfiguration
    {
        #region Fields

        /// <summary>
        /// Strings start empty, the integer positions start at -1 and the lists start empty, so
        /// readers get non-null values unless a setter assigns null.
        /// </summary>
        private string _selectedPage = string.Empty;
        private string _improvementProgramResponse = string.Empty;
        private int _splitterDistance = -1;
        private bool _filetabchecked;
        private int _qatLocation = -1;
        private bool _ribbonDock;
        private List<bool> _qatVisable = new List<bool>();
        private List<string> _urlHistory = new List<string>();

        /// <summary>
        /// RecentDisplaySetting returns this value until something else is assigned.
        /// </summary>
        private string _recentDisplaySetting = "Large Icons";


        private List<RecentProject> _recentProject = new List<RecentProject>();

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public MelneLinProfileConfiguration()
        {
            // Every construction calls EnsureFolder for a MelneLin folder under the user's
            // Personal folder.
            Shared.EnsureFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\MelneLin\");
        }


        public bool FileTabChecked
        {
            get
            {
                return _filetabchecked;
            }

            set
            {
                _filetabchecked = value;
            }
        }

        /// <summary>
        /// K2ToolBoxContainer compares this value with lower-cased page text, so it must hold a
        /// lower-case title to select a page at startup.
        /// </summary>
        public string SelectedPage
        {
            get { return _selectedPage; }
            set { _selectedPage = value; }
        }

        public string ImprovementProgramResponse
        {
            get { return _improvementProgramResponse; }
            set { _improvementProgramResponse = value; }
        }

        /// <summary>
        /// Splitter Distance
        /// </summary>
        public int SplitterDistance
        {
            get { return _splitterDistance; }
            set
            { 
                // Writes are ignored while FileTabChecked is true: if FileTabChecked is true and
                // the distance is 240, assigning 300 leaves it at 240. When both values are
                // restored, a distance assigned after FileTabChecked is already true is dropped.
                if(FileTabChecked == false)
                _splitterDistance = value;
            }
        }

        /// <summary>
        /// The quick access menu location.
        /// </summary>
        public int QATLocation
        {
            get { return _qatLocation; }
            set { _qatLocation = value; }
        }

        /// <summary>
        /// The quick access menu items visibility
        /// </summary>
        public List<bool> QATVisable
        {
            get { return _qatVisable; }
            set { _qatVisable = value; }
        }

        public List<string> URLHistory
        {
            get { return _urlHistory; }
            set { _urlHistory = value; }
        }


        public string RecentDisplaySetting
        {
            get { return _recentDisplaySetting; }
            set { _recentDisplaySetting = value; }
        }

        /// <summary>
        /// Recent Projects opened.
        /// </summary>
        public List<RecentProject> RecentProject
        {
            get{ return _recentProject; }
            set{ _recentProject = value; }
        }

        /// <summary>
        /// MelneLin Ribbon Docking
        /// </summary>
        public bool RibbonDock
        {
            get { return _ribbonDock; }
            set { _ribbonDock = value; }
        }
    }

}
