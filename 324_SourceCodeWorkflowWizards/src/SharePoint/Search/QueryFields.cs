namespace SourceCode.Workflow.Wizards.SharePoint.Search
{
    public class QueryFields
    {
        private string _title;
        /// <summary>
        /// Get and Set the Title of the query
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _internalName;
        /// <summary>
        /// Get and set the internal name of the query
        /// </summary>
        public string InternalName
        {
            get { return _internalName; }
            set { _internalName = value; }
        }

        private string _fieldType;
        public string FieldType
        {
            get { return _fieldType; }
            set { _fieldType = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public QueryFields()
        {
        }

        /// <summary>
        /// Overriden the ToString method to return the name of the Query as displayed
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The title is what list controls display for this item; it is null until set.
            return _title;
        }
    }
}
