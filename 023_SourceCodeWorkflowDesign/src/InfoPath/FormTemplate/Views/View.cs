using System.Xml;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Views {
    /// <summary>
    /// A view is an XSLT transform that is applied the form fields of the form template to create
    /// the HTML or FOR_IE user interface for users on the client (depending on the platform that will be displaying the view).
    /// </summary>
    public class View : DesignerNameObject {
        string _caption;
        ViewFile _file;

        internal View(string name, string caption, ViewFile file)
            : base(name) {
            // An empty or null caption falls back to the view name, so Caption is never empty when
            // the name is set.
            if(string.IsNullOrEmpty(caption)) {
                caption = name;
            }

            _caption = caption;
            _file = file;
        }

        #region public properties

        /// <summary>
        /// Gets the Caption for the view.
        /// </summary>
        /// <value>The Caption.</value>
        public string Caption {
            get {
                return _caption;
            }
        }

        /// <summary>
        /// Gets the XSL for the view.
        /// </summary>
        /// <value>The XSL.</value>
        public XmlDocument XSL {
            get {
                // Returns the document held by the view file itself, so edits made to it stay in
                // memory until UpdateXsl saves them.
                return _file.Content;
            }
        }
        #endregion

        #region Internal Properties
        internal Solution Parent {
            get {
                return base.Parent as Solution;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This object does not support editing.
        /// </summary>
        /// <returns><see langword="false parameter"/></returns>
        public override bool SupportEditing() {
            return false;
        }

        /// <summary>
        /// Will apply any changes made to the XSL Content of the View into the solution.
        /// </summary>
        public void UpdateXsl() {
            // Writes the in-memory XSL back into the solution; without this call, changes to the
            // XSL document are not applied.
            _file.Save();
        }

        #endregion

        #region Overriden Methods
        protected override void Dispose(bool disposing) {

            // Dropping the file reference after disposal makes XSL and UpdateXsl fail rather than
            // touch a released file.
            _file = null;
            _caption = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
