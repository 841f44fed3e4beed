/*
 * Builds a report definition (RDL XML) for the reporting-services web service from lists that
 * callers fill through write-only string properties, and can also publish that definition to the
 * report server. Each setter appends to a parallel ArrayList, so the nth entry of the field,
 * property, type, URL and style lists all describe the nth column. getReportDefinition calls
 * createRDLFrame, which writes the Report root and then calls the section writers in a fixed
 * order. Each writer opens its own XmlTextWriter over the shared _currentRDL StringWriter and must
 * close every element it opens, so that its output nests inside the caller's still-open elements.
 * The finished text is parsed into an XmlDocument, and the three-argument overload also uploads it
 * through ReportingService2005.
 */
namespace reportBuilder
{
    using System;
    using System.IO;
    using System.Text;
    using System.Configuration;
    using System.Net;
    using System.Xml;
    using System.Collections;
    using SourceCode.WorkSpace.Web.rptService;
    using rptService = SourceCode.WorkSpace.Web.rptService;

    /// <summary>
    /// Holds all build state on the instance: the input lists, the _currentRDL buffer, allowAggr,
    /// _QString and the two matrix group names. Nothing in the class clears them, so a second build
    /// on the same instance appends a second report to _currentRDL and sees the flags and names the
    /// first build left behind.
    /// </summary>
    public class RDLBuilder
    {
        #region Variables
        /// <summary>
        /// Backing value for dataProvider; while it is an empty string, the getter returns its
        /// fixed default.
        /// </summary>
        private string _dataProvider = "";
        /// <summary>
        /// Backing value for connectionString; while it is empty, the getter builds the string from
        /// application settings on every read.
        /// </summary>
        private string _connectionString = "";
        /// <summary>
        /// Dataset field names for the report columns, taken from the first '~' part of each
        /// propertyList value with dots turned into underscores. Details cells, matrix cells and
        /// aggregation expressions refer to Fields! by these names.
        /// </summary>
        private ArrayList _propertyList = new ArrayList();
        /// <summary>
        /// Dataset field names in object_property form, from fullPropertyList. Each one becomes a
        /// Field of DataSet1, so every name used in a Fields! expression elsewhere has to appear
        /// here.
        /// </summary>
        private ArrayList _fullPropertyList = new ArrayList();
        /// <summary>
        /// Column labels, taken from the second '~' part of each propertyList value. Header cells
        /// and matrix static columns print them as plain text, and their count sets the table and
        /// matrix width and the group-heading ColSpan.
        /// </summary>
        private ArrayList _fieldList = new ArrayList();
        /// <summary>
        /// Distinct first segments of the fullPropertyList values, in the order they were first
        /// seen.
        /// </summary>
        private ArrayList _objectList = new ArrayList();
        private ArrayList _filterLines = new ArrayList();
        /// <summary>
        /// One link per column, read by index alongside _propertyList; the literal "None" marks a
        /// column without a hyperlink.
        /// </summary>
        private ArrayList _columnURL = new ArrayList();
        /// <summary>
        /// Filter names. Each one other than grp01 and grp02 becomes both a report parameter and a
        /// table filter, so it has to match a dataset field name.
        /// </summary>
        private ArrayList _filterList = new ArrayList();
        /// <summary>
        /// Row-group descriptors split on '~'. Parts 0 and 1 are joined with an underscore into the
        /// grouped field name, and a part 3 equal to "SubTotal" adds a matrix subtotal.
        /// </summary>
        private ArrayList _reportGroup = new ArrayList();
        /// <summary>
        /// Styles for reportGroup, matched by index. Unlike the column styles these are split on
        /// '~', but they use the same eight slots.
        /// </summary>
        private ArrayList _reportGroupStyle = new ArrayList();
        /// <summary>
        /// Aggregation lists, one per column by index. Each is a comma list whose last part is
        /// dropped, as in "Sum,Average,".
        /// </summary>
        private ArrayList _aggrList = new ArrayList();
        /// <summary>
        /// Header styles, one comma-separated eight-slot string per column, in the slot order given
        /// in the styleHead summary.
        /// </summary>
        private ArrayList _styleHead = new ArrayList();
        /// <summary>
        /// Body styles per column, in the same layout as the header styles; they are used by table
        /// detail cells and matrix data cells.
        /// </summary>
        private ArrayList _styleBody = new ArrayList();
        private ArrayList _paramList = new ArrayList();
        /// <summary>
        /// Footer styles for the aggregation rows; the heading cells always read entry 0.
        /// </summary>
        private ArrayList _styleFooter = new ArrayList();
        /// <summary>
        /// Matrix column-group descriptors, in the same '~' layout as reportGroup.
        /// </summary>
        private ArrayList _reportColumnGroup = new ArrayList();
        /// <summary>
        /// Column type names, taken from the third '~' part of each propertyList value; "Number"
        /// switches a matrix cell from Min to a rounded Sum.
        /// </summary>
        private ArrayList _columnType = new ArrayList();
        private ArrayList _reportColumnGroupStyle = new ArrayList();
        private string _reportType = "";
        /// <summary>
        /// Shared output buffer. Every create* method wraps it in its own XmlTextWriter, and
        /// getReportDefinition and publishReport read its whole text.
        /// </summary>
        private TextWriter _currentRDL = new StringWriter();
        /// <summary>
        /// Set true by createAggregation when at least one aggregate name was found. The header,
        /// details and column writers then add a leading column for the aggregation headings, so
        /// createAggregation must run before them.
        /// </summary>
        private bool allowAggr = false;
        /// <summary>
        /// Published query text from the three-argument getReportDefinition. It is kept after that
        /// call, so later builds on the same instance keep using it.
        /// </summary>
        private string _QString = "";
        /// <summary>
        /// Name of the last row Grouping written by createMatrixRowGroup. createMatrixData uses it
        /// in InScope tests, so the row groups must be written first; _colGroupName plays the same
        /// role for column groups.
        /// </summary>
        private string _rowGroupName = "";
        private string _colGroupName = "";
        #endregion Variables

        /// <summary>
        /// Reporting-services SOAP proxy. publishReport sets its Url and credentials before use,
        /// and CheckExist relies on them already being set.
        /// </summary>
        rptService.ReportingService2005 rs = new ReportingService2005();

        public RDLBuilder()
        {
        }


        #region Public Property Definition

        /// <summary>
        /// Provider name, with a fixed fallback when unset. The same value is written as the
        /// DataSource Name, as its DataProvider and as the DataSet's DataSourceName, which is what
        /// ties the data set to that source.
        /// </summary>
        public string dataProvider
        {
            set
            {
                // Calling ToString on a null value throws NullReferenceException; the same holds
                // for every setter in the class.
                _dataProvider = value.ToString();
            }
            get
            {
                if (_dataProvider == "")
                    return "SOURCECODE";
                else
                    return _dataProvider;
            }
        }

        public string connectionString
        {
            get
            {
                // Built on each read while unset: settings HostingService=srv and
                // HostingServicePort=5555 give "Server=srv;Port=5555;AutoAlias=True;". A missing
                // setting makes ToString throw NullReferenceException.
                if (_connectionString == "")
                    return "Server=" + (System.Configuration.ConfigurationManager.AppSettings["HostingService"]).ToString() + ";Port=" + (System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]).ToString() + ";AutoAlias=True;";
                else
                    return _connectionString;
            }

            set
            {
                _connectionString = value.ToString();
            }
        }

        /// <summary>
        /// Layout selector. createRDLFrame compares it with "Matrix" exactly, so the default
        /// "table" and any other value, including "matrix" in lower case, produce a Table.
        /// </summary>
        public string reportType
        {
            get
            {
                if (_reportType == "")
                    return "table";
                else
                    return _reportType.ToString();
            }

            set
            {
                _reportType = value.ToString();
            }
        }

        #endregion Public Property Definition


        #region Public Read Only Property Definition

        /// <summary>
        /// These read-only properties return the live lists, not copies, so items a caller adds or
        /// removes through them change the next build.
        /// </summary>
        public ArrayList fieldList
        {
            get
            {
                return _fieldList;
            }
        }

        public ArrayList paramList
        {
            get
            {
                return _paramList;
            }
        }

        public ArrayList reportGroup
        {
            get
            {
                return _reportGroup;
            }
        }

        public ArrayList reportGroupStyle
        {
            get
            {
                return _reportGroupStyle;
            }
        }

        public ArrayList aggrList
        {
            get
            {
                return _aggrList;
            }
        }

        public ArrayList reportColumnGroup
        {
            get
            {
                return _reportColumnGroup;
            }
        }

        public ArrayList reportColumnGroupStyle
        {
            get
            {
                return _reportColumnGroupStyle;
            }
        }

        public ArrayList reportProperties
        {
            get
            {
                return _propertyList;
            }
        }

        public ArrayList headStyle
        {
            get
            {
                return _styleHead;
            }
        }

        public ArrayList bodyStyle
        {
            get
            {
                return _styleBody;
            }
        }

        public ArrayList footStyle
        {
            get
            {
                return _styleFooter;
            }
        }

        public ArrayList filterReportList
        {
            get
            {
                return _filterList;
            }
        }

        public ArrayList fullReportProperties
        {
            get
            {
                return _fullPropertyList;
            }
        }

        public ArrayList columnURLList
        {
            get
            {
                return _columnURL;
            }
        }


        public ArrayList columnType
        {
            get
            {
                return _columnType;
            }
        }

        #endregion Public Read Only Property Definition

        #region Public Write Only Property Definition

        /// <summary>
        /// Appends one column from a '~' string: "Order.Amount~Amount~Number" adds "Amount" to
        /// fieldList, "Order_Amount" to reportProperties and "Number" to columnType. All three
        /// lists grow together, which keeps header cells, detail cells and column types aligned by
        /// index.
        /// </summary>
        public string propertyList
        {
            set
            {
                char[] delimiterChars = { '~' };
                string[] linebyline = value.ToString().Split(delimiterChars);
                // A value with only one part throws IndexOutOfRangeException here before anything
                // is appended. A value with two parts adds to _fieldList and _propertyList and
                // then throws on the third, leaving columnType one entry short.
                _fieldList.Add(linebyline[1].ToString());
                // Replace turns every dot into an underscore, so "Order.Amount" becomes
                // "Order_Amount". That is the same form fullPropertyList produces, so Fields!
                // references built from this list can resolve against DataSet1.
                _propertyList.Add(linebyline[0].ToString().Replace(".", "_"));
                _columnType.Add(linebyline[2].ToString());
            }
        }

        /// <summary>
        /// Each call adds one filter name; duplicates are kept and produce duplicate parameters and
        /// filters.
        /// </summary>
        public string filterList
        {
            set
            {
                _filterList.Add(value.ToString());
            }
        }

        public string rptParam
        {
            set { _paramList.Add(value.ToString()); }
        }

        /// <summary>
        /// style format
        /// 0 - fontWeight
        /// 1 - fontStyle
        /// 2 - TextDecoration
        /// 3 - FontSize
        /// 4 - Color
        /// 5 - FontFamily
        /// 6 - TextAlign
        /// 7 - BackgroundColor
        /// </summary>
        public string styleHead
        {
            // Each call adds one column's header style, e.g.
            // "Bold,normal,none,10pt,Black,,Left,transparent". The writers index slots 0 to 7
            // directly, so a string with fewer than eight comma parts throws
            // IndexOutOfRangeException.
            set
            {
                _styleHead.Add(value.ToString());
            }
        }

        /// <summary>
        /// Body style per column, in the same eight-slot comma layout. createReportDetails and
        /// createMatrixData read entry i for column i, so there must be at least as many entries as
        /// reportProperties.
        /// </summary>
        public string styleBody
        {
            set
            {
                _styleBody.Add(value.ToString());
            }
        }

        /// <summary>
        /// Footer style entries in the same comma layout, read by createAggregation; at least one
        /// is required once any aggregation is listed.
        /// </summary>
        public string styleFoot
        {
            set
            {
                _styleFooter.Add(value.ToString());
            }
        }

        /// <summary>
        /// Adds a row group as a '~' string. For example, "Order~Region~x~SubTotal" groups on the
        /// field Order_Region and, in a matrix, adds a subtotal. The matrix path reads part 3, so
        /// there the descriptor needs at least four parts.
        /// </summary>
        public string rptGroup
        {
            set { _reportGroup.Add(value.ToString()); }
        }

        /// <summary>
        /// Style for the group at the same index. It is split on '~' rather than ',', with the
        /// eight slots still in styleHead order.
        /// </summary>
        public string rptGroupStyle
        {
            set { _reportGroupStyle.Add(value.ToString()); }
        }

        /// <summary>
        /// Style for the matrix column group at the same index, '~'-delimited like rptGroupStyle.
        /// </summary>
        public string rptColumnGroupStyle
        {
            set { _reportColumnGroupStyle.Add(value.ToString()); }
        }

        /// <summary>
        /// Adds a matrix column group in the same '~' layout as rptGroup.
        /// </summary>
        public string rptGroupColumn
        {
            set { _reportColumnGroup.Add(value.ToString()); }
        }

        /// <summary>
        /// Adds the aggregation list for the next column, e.g. "Sum,Average,". The part after the
        /// last comma is ignored, so a list without a trailing comma loses its last name; an empty
        /// string marks a column with no aggregate.
        /// </summary>
        public string rptAggregation
        {
            set { _aggrList.Add(value.ToString()); }
        }

        /// <summary>
        /// Adds the link for the next column, with "None" meaning no link. For matrix cells inside
        /// groups, createMatrixData cuts off the link's first two characters.
        /// </summary>
        public string columnURL
        {
            set
            {
                _columnURL.Add(value.ToString());
            }
        }

        /// <summary>
        /// Registers a dataset field as object.property: "Order.Amount" adds "Order" to objectList
        /// once and "Order_Amount" to fullReportProperties. Only the first two dot segments are
        /// used, and a value without a dot throws IndexOutOfRangeException.
        /// </summary>
        public string fullPropertyList
        {
            set
            {
                char[] delimiterChars = { '.' };
                string[] linebyline = value.ToString().Split(delimiterChars);
                // Contains keeps objectList free of duplicates, while fullPropertyList still
                // records every call.
                if (!_objectList.Contains(linebyline[0].ToString()))
                {
                    _objectList.Add(linebyline[0].ToString());
                }
                _fullPropertyList.Add(linebyline[0].ToString() + "_" + linebyline[1].ToString());
            }
        }
        #endregion Public Property Definition

        #region Public Read Only Array Definition
        /// <summary>
        /// Distinct object names, in first-seen order.
        /// </summary>
        public ArrayList objectList
        {
            get
            {
                return _objectList;
            }
        }
        #endregion Public Read Only Array Definition

        #region RDL xml creator
        /// <summary>
        /// Maps a column type name to a report data type. "Number" and "Autonumber" give "Integer"
        /// and "DateTime" stays as it is; every other name, null included, falls back to "String".
        /// </summary>
        private string rptdataType(string fieldObj)
        {
            string ret = "String";
            switch (fieldObj)
            {
                case "Number":
                    ret = "Integer";
                    break;
                case "Autonumber":
                    ret = "Integer";
                    break;
                case "DateTime":
                    ret = "DateTime";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Creates the part of the RDL for the datasource
        /// </summary>
        private void createDataSource()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);
            createdRDL.WriteStartElement("DataSources");
            createdRDL.WriteStartElement("DataSource");
            // The DataSource takes the provider name as its Name, and createDataSet refers to the
            // source by the same dataProvider value, so the two always match.
            createdRDL.WriteAttributeString("Name", null, dataProvider);

            createdRDL.WriteStartElement("ConnectionProperties");
            createdRDL.WriteElementString("DataProvider", dataProvider);
            createdRDL.WriteElementString("ConnectString", connectionString);
            // IntegratedSecurity and Prompt are fixed values; the connection string itself carries
            // only the server, port and alias settings.
            createdRDL.WriteElementString("IntegratedSecurity", "true");
            createdRDL.WriteElementString("Prompt", "true");
            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Creates the part of the RDL for the datasets
        /// </summary>
        /// <param name="qString">Query designed on frame</param>
        private void createDataSet(string qString)
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            createdRDL.WriteStartElement("DataSets");
            createdRDL.WriteStartElement("DataSet");
            // Every other section refers to this data set as "DataSet1": the table and matrix
            // DataSetName and the aggregate scopes. Renaming it here alone would break those
            // references.
            createdRDL.WriteAttributeString("Name", null, "DataSet1");

            createdRDL.WriteStartElement("Query");
            createdRDL.WriteElementString("DataSourceName", dataProvider);
            createdRDL.WriteElementString("CommandType", "Text");
            // A non-empty _QString takes priority over qString as the CommandText.
            if (_QString == "")
                createdRDL.WriteElementString("CommandText", qString);
            else
                createdRDL.WriteElementString("CommandText", _QString);

            // Fixed query timeout, in seconds.
            createdRDL.WriteElementString("Timeout", "30");
            createdRDL.WriteEndElement();
            createdRDL.WriteStartElement("Fields");

            // Writes one Field per fullReportProperties entry with identical Name and DataField,
            // e.g. Order_Amount; every Fields!X expression in the report resolves against these
            // names.
            foreach (string strEntry in fullReportProperties)
            {
                createdRDL.WriteStartElement("Field");
                createdRDL.WriteAttributeString("Name", null, strEntry);
                createdRDL.WriteElementString("DataField", null, strEntry);
                createdRDL.WriteEndElement();
            }
            createdRDL.WriteEndElement();


            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Builds a SELECT from fieldList: "Order.Amount" and "Order.Qty" give "SELECT
        /// [Order].[Amount],[Order].[Qty] FROM Product". The table name is fixed.
        /// </summary>
        private string buildQueryDefinition()
        {
            StringBuilder sortedQString = new StringBuilder();

            sortedQString.Append("SELECT ");

            foreach (string strEntry in fieldList)
            {
                sortedQString.Append("[" + strEntry.Replace(".", "].[") + "],");
            }
            // Drops the trailing comma. With an empty fieldList it removes the space after SELECT
            // instead, giving "SELECT FROM Product".
            sortedQString.Remove(sortedQString.Length - 1, 1);
            sortedQString.Append(" FROM Product");
            return sortedQString.ToString();
        }

        /// <summary>
        /// Writes one 4cm TableColumn per report column, plus a leading one when allowAggr is set.
        /// The count has to match the number of cells per row that the header, details and footer
        /// writers produce.
        /// </summary>
        private void createReportColumns()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            createdRDL.WriteStartElement("TableColumns");

            // This leading column holds the footer's aggregation headings; the header and details
            // write an empty cell for it.
            if (allowAggr)
            {
                createdRDL.WriteStartElement("TableColumn");
                createdRDL.WriteElementString("Width", "4cm");
                createdRDL.WriteEndElement();
            }

            foreach (string strEntry in reportProperties)
            {
                createdRDL.WriteStartElement("TableColumn");
                createdRDL.WriteElementString("Width", "4cm");
                createdRDL.WriteEndElement();
            }
            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes the header row, which repeats on each new page. It has an empty HeaderAggr cell
        /// when allowAggr is set, then one cell per fieldList label, styled by the headStyle entry
        /// with the same index.
        /// </summary>
        private void createReportHeader()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);
            int x = 0;
            //style holder
            string[] linebyline;

            //style delimiter
            char[] delimiterChars;
            delimiterChars = new char[] { ',' };

            createdRDL.WriteStartElement("Header");
            createdRDL.WriteElementString("RepeatOnNewPage", "true");
            createdRDL.WriteStartElement("TableRows");
            createdRDL.WriteStartElement("TableRow");
            createdRDL.WriteElementString("Height", "0.25cm");
            createdRDL.WriteStartElement("TableCells");

            if (allowAggr)
            {
                createdRDL.WriteStartElement("TableCell");

                createdRDL.WriteStartElement("ReportItems");

                createdRDL.WriteStartElement("Textbox");
                createdRDL.WriteAttributeString("Name", null, "HeaderAggr");

                createdRDL.WriteElementString("Height", ".25cm");
                createdRDL.WriteElementString("CanGrow", "true");
                createdRDL.WriteElementString("Value", "");
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();
            }

            foreach (string strEntry in fieldList)
            {
                createdRDL.WriteStartElement("TableCell");

                createdRDL.WriteStartElement("ReportItems");

                createdRDL.WriteStartElement("Textbox");
                createdRDL.WriteAttributeString("Name", null, "Header" + x.ToString());

                // x runs in step with fieldList, so headStyle needs at least as many entries as
                // there are labels.
                linebyline = headStyle[x].ToString().Split(delimiterChars);

                createdRDL.WriteElementString("Height", ".25cm");

                createdRDL.WriteStartElement("Style");

                #region Report Head Style Definition
                // Slot 7 is the background: "transparent" is turned into white, and any other
                // value is written as given.
                if (linebyline[7] == "transparent")
                    createdRDL.WriteElementString("BackgroundColor", "white");
                else
                    createdRDL.WriteElementString("BackgroundColor", linebyline[7]);

                createdRDL.WriteElementString("FontSize", linebyline[3]);
                createdRDL.WriteElementString("FontWeight", linebyline[0]);
                createdRDL.WriteElementString("Color", linebyline[4]);
                // Header cells omit FontStyle for "normal" and TextDecoration for "none", whereas
                // the detail writer always writes both slots.
                if (linebyline[1] != "normal")
                    createdRDL.WriteElementString("FontStyle", linebyline[1]);
                if (linebyline[2] != "none")
                    createdRDL.WriteElementString("TextDecoration", linebyline[2]);
                if (linebyline[5] == "")
                    createdRDL.WriteElementString("FontFamily", "Arial");
                else
                    createdRDL.WriteElementString("FontFamily", linebyline[5]);
                // Header text is always centred; slot 6 (TextAlign) of headStyle is not used here.
                createdRDL.WriteElementString("TextAlign", "Center");
                createdRDL.WriteStartElement("BorderStyle");
                createdRDL.WriteElementString("Default", "Solid");
                createdRDL.WriteEndElement();
                createdRDL.WriteStartElement("BorderColor");
                createdRDL.WriteElementString("Default", "#b3b3b3");
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("PaddingLeft", "1pt");
                createdRDL.WriteElementString("PaddingRight", "1pt");
                createdRDL.WriteElementString("PaddingTop", "2pt");
                createdRDL.WriteElementString("PaddingBottom", "1pt");
                #endregion Report Head Style Definition

                createdRDL.WriteEndElement();

                x = x + 1;

                createdRDL.WriteElementString("CanGrow", "true");
                // The label is written as literal text, not as an expression, so the header shows
                // the fieldList value itself.
                createdRDL.WriteElementString("Value", strEntry.ToString());
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();
            }
            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes the single details row. It has an empty AggrCol cell when allowAggr is set, then
        /// one cell per reportProperties entry showing =Fields!name.Value, with the link and style
        /// taken from columnURLList and bodyStyle at the same index.
        /// </summary>
        private void createReportDetails()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            //style holder
            string[] textStyle;

            //style delimiter
            char[] delimiterChars;
            delimiterChars = new char[] { ',' };

            // i indexes columnURLList and bodyStyle in step with reportProperties, so both lists
            // need at least as many entries.
            int i = 0;
            bool isURL = false;
            createdRDL.WriteStartElement("Details");

            createdRDL.WriteStartElement("TableRows");

            createdRDL.WriteStartElement("TableRow");
            createdRDL.WriteElementString("Height", ".25cm");
            createdRDL.WriteStartElement("TableCells");

            if (allowAggr)
            {
                createdRDL.WriteStartElement("TableCell");

                createdRDL.WriteStartElement("ReportItems");

                createdRDL.WriteStartElement("Textbox");
                createdRDL.WriteAttributeString("Name", null, "AggrCol");

                createdRDL.WriteElementString("Height", ".5cm");
                createdRDL.WriteElementString("Value", "");
                createdRDL.WriteElementString("CanGrow", "true");
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();
            }

            foreach (string strEntry in reportProperties)
            {
                // Reset for each column so that a linked column does not change the colouring of
                // the next one.
                isURL = false;
                createdRDL.WriteStartElement("TableCell");

                createdRDL.WriteStartElement("ReportItems");

                createdRDL.WriteStartElement("Textbox");
                createdRDL.WriteAttributeString("Name", null, strEntry.ToString());
                // Any value other than "None" is written verbatim as the Hyperlink, so it can be
                // plain text or an expression starting with '='.
                if (columnURLList[i].ToString() != "None")
                {
                    isURL = true;
                    createdRDL.WriteStartElement("Action");
                    createdRDL.WriteElementString("Hyperlink", columnURLList[i].ToString());
                    createdRDL.WriteEndElement();
                }

                createdRDL.WriteElementString("Height", ".5cm");
                textStyle = bodyStyle[i].ToString().Split(delimiterChars);


                createdRDL.WriteStartElement("Style");

                #region Data Style Definition
                if ( textStyle[7]== "transparent")
                    createdRDL.WriteElementString("BackgroundColor", "white");
                else
                    createdRDL.WriteElementString("BackgroundColor", textStyle[7]);

                createdRDL.WriteElementString("FontSize", textStyle[3]);
                createdRDL.WriteElementString("FontWeight", textStyle[0]);
                createdRDL.WriteElementString("FontStyle", textStyle[1]);
                if (textStyle[5] == "")
                    createdRDL.WriteElementString("FontFamily", "Arial");
                else
                    createdRDL.WriteElementString("FontFamily", textStyle[5]); 
                // Linked cells ignore the colour and decoration slots and are always Navy and
                // underlined.
                if (isURL)
                {
                    createdRDL.WriteElementString("Color", "Navy");
                    createdRDL.WriteElementString("TextDecoration", "Underline");
                }
                else
                {
                    createdRDL.WriteElementString("Color", textStyle[4]);
                    createdRDL.WriteElementString("TextDecoration", textStyle[2]);
                }

                // Unlike the header, the details use slot 6 as TextAlign.
                createdRDL.WriteElementString("TextAlign", textStyle[6]);
                createdRDL.WriteStartElement("BorderStyle");
                createdRDL.WriteElementString("Default", "Solid");
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("PaddingLeft", "1pt");
                createdRDL.WriteElementString("PaddingBottom", "1pt");
                createdRDL.WriteElementString("PaddingRight", "1pt");
                createdRDL.WriteElementString("PaddingTop", "1pt");
                createdRDL.WriteStartElement("BorderColor");
                createdRDL.WriteElementString("Default", "#b3b3b3");
                createdRDL.WriteEndElement();
                #endregion Data Style Definition

                createdRDL.WriteEndElement();

                // For the reportProperties entry "Order_Amount" the cell value is
                // "=Fields!Order_Amount.Value", which needs a matching Field in DataSet1.
                createdRDL.WriteElementString("Value", "=Fields!" + strEntry.ToString() + ".Value");
                createdRDL.WriteElementString("CanGrow", "true");
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();
                i++;
            }
            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes ReportParameters: two fixed parameters, then one nullable, blank-allowed string
        /// parameter per filter name, prompted with the name itself.
        /// </summary>
        private void createReportParameters()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            //split default item from reportBuilderDefault.aspx
            char[] delimiterChars1 = { ':' };

            //style delimiter
            char[] delimiterChars = { '~' };

            //split parameters from reportBuilderDefault.aspx
            string[] lineToLine;

            createdRDL.WriteStartElement("ReportParameters");

            //grouping
            createdRDL.WriteStartElement("ReportParameter");
            // AllowGroup defaults to the expression ="False", which evaluates to the string False.
            createdRDL.WriteAttributeString("Name", null, "AllowGroup");
            createdRDL.WriteElementString("DataType", null, "String");
            createdRDL.WriteElementString("Nullable", null, "true");
            createdRDL.WriteElementString("AllowBlank", null, "true");
            createdRDL.WriteElementString("Prompt", null, "");
            createdRDL.WriteStartElement("DefaultValue");
            createdRDL.WriteStartElement("Values");
            createdRDL.WriteElementString("Value", "=\"False\"");
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();

            //rowItems
            createdRDL.WriteStartElement("ReportParameter");
            // RowItems is nullable, with no default value and an empty prompt.
            createdRDL.WriteAttributeString("Name", null, "RowItems");
            createdRDL.WriteElementString("DataType", null, "String");
            createdRDL.WriteElementString("Nullable", null, "true");
            createdRDL.WriteElementString("Prompt", null, "");
            createdRDL.WriteEndElement();

            //filters
            foreach (string strFilter in filterReportList)
            {
                // grp01 and grp02 are grouping keys, not filters, so they get no parameter.
                // createFilterList skips the same two names, which keeps parameters and filters
                // paired.
                if (strFilter != "grp01" && strFilter != "grp02")
                {
                    createdRDL.WriteStartElement("ReportParameter");
                    createdRDL.WriteAttributeString("Name", null, strFilter);
                    createdRDL.WriteElementString("DataType", null, "String");
                    createdRDL.WriteElementString("Nullable", null, "true");
                    createdRDL.WriteElementString("AllowBlank", null, "true");
                    createdRDL.WriteElementString("Prompt", null, strFilter);
                    createdRDL.WriteEndElement();
                }
            }
            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes the table's Filters element, with one Equal filter per filter name other than
        /// grp01 and grp02.
        /// </summary>
        private void createFilterList()
        {
            int i = 0;
            int y = 0;
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            // The first pass only counts the real filters, so that no empty Filters element is
            // written when the list is empty or holds only grp01 and grp02.
            for (i = 0; i < filterReportList.Count; i++)
            {
                if (filterReportList[i].ToString() != "grp01" && filterReportList[i].ToString() != "grp02")
                {
                    y = y + 1;
                }
            }

            if (y > 0)
            {
                createdRDL.WriteStartElement("Filters");

                for (i = 0; i < filterReportList.Count; i++)
                {
                    if (filterReportList[i].ToString() != "grp01" && filterReportList[i].ToString() != "grp02")
                    {
                        createdRDL.WriteStartElement("Filter");
                        createdRDL.WriteElementString("Operator", "Equal");
                        createdRDL.WriteStartElement("FilterValues");
                        // For the name Region, both sides become "" when Parameters!Region is
                        // Nothing, so the filter passes every row; otherwise Fields!Region must
                        // equal the parameter value. The name must therefore be both a parameter
                        // and a dataset field.
                        createdRDL.WriteElementString("FilterValue", "=IIF(isNothing(Parameters!" + filterReportList[i].ToString() + ".Value),\"\",Parameters!" + filterReportList[i].ToString() + ".Value)");
                        createdRDL.WriteEndElement();
                        createdRDL.WriteElementString("FilterExpression", "=IIF(isNothing(Parameters!" + filterReportList[i].ToString() + ".Value),\"\",Fields!" + filterReportList[i].ToString() + ".Value)");
                        createdRDL.WriteEndElement();
                    }
                }
                createdRDL.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the full report in order: the root with page sizes, then DataSources and
        /// DataSets, then a Body holding either a Matrix or a Table, and finally ReportParameters.
        /// The order of calls matters because each helper writes at the current end of the shared
        /// buffer.
        /// </summary>
        private void createRDLFrame(string qString)
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            //Create the new xml file frame
            createdRDL.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
            // The root gets the report-definition namespace as a plain xmlns attribute. Child
            // elements are written without a prefix, so they inherit that namespace.
            createdRDL.WriteStartElement("Report");
            createdRDL.WriteAttributeString("xmlns", null, "http://schemas.microsoft.com/sqlserver/reporting/2003/10/reportdefinition");
            createdRDL.WriteElementString("PageWidth", null, "21cm");
            createdRDL.WriteElementString("InteractiveWidth", null, "21cm");
            createdRDL.WriteElementString("Width", null, "1cm");
            createdRDL.WriteElementString("InteractiveHeight", null, "10cm");
            createdRDL.WriteElementString("PageHeight", null, "10cm");

            //Write the sections of the RDL
            createDataSource();
            // qString becomes the CommandText unless _QString is set.
            createDataSet(qString);

            createdRDL.WriteStartElement("Body");
            createdRDL.WriteElementString("Height", "0.5cm");
            createdRDL.WriteElementString("ColumnSpacing", "0.25cm");
            createdRDL.WriteStartElement("ReportItems");

            // The comparison is exact and case-sensitive. Because reportType defaults to "table",
            // the matrix is built only when the caller set "Matrix".
            if (reportType == "Matrix")
            {
                createdRDL.WriteStartElement("Matrix");
                createdRDL.WriteAttributeString("Name", null, "Matrix1");
                createdRDL.WriteElementString("DataSetName", "DataSet1");
                // The width is two centimetres per label, so five fields give "10cm".
                createdRDL.WriteElementString("Width", (fieldList.Count * 2).ToString() + "cm");
                createdRDL.WriteElementString("Height", "2.5cm");

                // Row and column groupings are written before createMatrixData because they set
                // _rowGroupName and _colGroupName, which the data cells' InScope expressions use.
                createMatrixColumns();
                createMatrixRowGroup();
                createMatrixColumnGroup();
                createMatrixCorner();
                createMatrixData();
                createdRDL.WriteEndElement();
            }
            else
            {
                createdRDL.WriteStartElement("Table");
                createdRDL.WriteAttributeString("Name", null, "Table1");
                createdRDL.WriteElementString("DataSetName", "DataSet1");
                createdRDL.WriteElementString("Width", (fieldList.Count * 2).ToString() + "cm");
                createdRDL.WriteElementString("Height", "2.5cm");


                #region Group Inspection
                //parse query string here to see if group is present.

                //break query string here
                string[] splitStr, splitStr1;
                char[] delimiterChars = { '|' };
                char[] delimiterChars1 = { '~' };

                int x = 0;
                string grp01 = "";
                string grp02 = "";

                // qString is read as '|'-separated key~value pieces, and the last piece is always
                // skipped. For example, "grp01~Order_Region|grp02~Order_Year|" gives grp01 =
                // Order_Region and grp02 = Order_Year. A grp01 or grp02 piece without '~' throws
                // IndexOutOfRangeException.
                splitStr = qString.Split(delimiterChars);

                //split to break into array
                for (x = 0; x < splitStr.Length - 1; x++)
                {
                    splitStr1 = splitStr[x].Split(delimiterChars1);
                    switch (splitStr1[0])
                    {
                        case "grp01":
                            grp01 = splitStr1[1];
                            break;
                        case "grp02":
                            grp02 = splitStr1[1];
                            break;
                    }
                }

                //check for the specific sections

                if (grp01 != "")
                {
                    // A grp01 found in the query string takes precedence over the rptGroup list; a
                    // grp02 without a grp01 has no effect.
                    createGrouping(grp01, grp02);
                }
                else
                    createGrouping();
                #endregion Group Inspection

                // createAggregation must run first: it sets allowAggr, which decides whether the
                // header, details and column writers add the extra leading column.
                createAggregation();
                createFilterList();
                createReportHeader();
                createReportDetails();
                createReportColumns();
                createdRDL.WriteEndElement();
            }
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            // ReportParameters is written after Body closes and before the root closes, so it
            // becomes a direct child of Report.
            createReportParameters();
            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes one MatrixRow with a cell per report column. Cells of Number columns show
        /// =Round(Sum(Fields!x.Value),2) and the others show =Min(Fields!x.Value). Links and link
        /// colours are limited to group-intersection cells through InScope tests on the last row
        /// and column group names.
        /// </summary>
        private void createMatrixData()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);



            //style holder
            string[] linebyline;

            //style delimiter
            char[] delimiterChars;
            delimiterChars = new char[] { ',' };

            int i = 0;
            bool isURL = false;
            createdRDL.WriteStartElement("MatrixRows");
            createdRDL.WriteStartElement("MatrixRow");
            createdRDL.WriteElementString("Height", "0.75cm");
            createdRDL.WriteStartElement("MatrixCells");

            for (i = 0; i < reportProperties.Count; i++)
            {
                isURL = false;
                createdRDL.WriteStartElement("MatrixCell");
                createdRDL.WriteStartElement("ReportItems");
                createdRDL.WriteStartElement("Textbox");
                // Names combine the index and the field, e.g. MatrixData_0_Order_Amount, so they
                // stay unique even if a field repeats.
                createdRDL.WriteAttributeString("Name", "MatrixData_" + i.ToString() + "_" + reportProperties[i].ToString());
                if (columnURLList[i].ToString() != "None")
                {
                    isURL = true;
                    createdRDL.WriteStartElement("Action");
                    // Take the URL ="page?id=" & Fields!Order_Id.Value. Substring(2) drops the
                    // leading = and quote, the code writes its own opening quote, and the
                    // Hyperlink becomes =IIF(InScope(row) and InScope(col),"page?id=" &
                    // Fields!Order_Id.Value,""). Subtotal cells outside the groups therefore get
                    // no link. A link shorter than two characters throws.
                    if (_rowGroupName != "" && _colGroupName != "")
                    {
                        createdRDL.WriteElementString("Hyperlink", "=IIF(InScope(\"" + _rowGroupName + "\") and InScope(\"" + _colGroupName + "\"),\"" + columnURLList[i].ToString().Substring(2) + ",\"\")");
                    }
                    else if (_rowGroupName != "" && _colGroupName == "")
                    {
                        createdRDL.WriteElementString("Hyperlink", "=IIF(InScope(\"" + _rowGroupName + "\"),\"" + columnURLList[i].ToString().Substring(2) + ",\"\")");
                    }
                    else if (_rowGroupName == "" && _colGroupName != "")
                    {
                        createdRDL.WriteElementString("Hyperlink", "=IIF(InScope(\"" + _colGroupName + "\"),\"" + columnURLList[i].ToString().Substring(2) + ",\"\")");
                    }
                    else
                    {
                        // Without any group, the link is written unchanged, as in the table
                        // details.
                        createdRDL.WriteElementString("Hyperlink", columnURLList[i].ToString());
                    }
                    createdRDL.WriteEndElement();
                }

                // Uses the same eight-slot comma layout as the table body, one entry per column.
                linebyline = bodyStyle[i].ToString().Split(delimiterChars);


                createdRDL.WriteStartElement("Style");

                #region Data Style Definition

                createdRDL.WriteStartElement("BorderStyle");
                createdRDL.WriteElementString("Default", "Solid");
                createdRDL.WriteEndElement();
                createdRDL.WriteStartElement("BorderColor");
                createdRDL.WriteElementString("Default", "Black");
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("PaddingLeft", "2pt");
                createdRDL.WriteElementString("PaddingBottom", "2pt");
                if (linebyline[7] == "transparent")
                    createdRDL.WriteElementString("BackgroundColor", "white");
                else
                    createdRDL.WriteElementString("BackgroundColor", linebyline[7]);

                createdRDL.WriteElementString("FontSize", linebyline[3]);
                createdRDL.WriteElementString("FontWeight", linebyline[0]);
                createdRDL.WriteElementString("FontStyle", linebyline[1]);
                
                if (linebyline[5] == "")
                    createdRDL.WriteElementString("FontFamily", "Arial");
                else
                    createdRDL.WriteElementString("FontFamily", linebyline[5]);

                createdRDL.WriteElementString("TextAlign", linebyline[6]);
                createdRDL.WriteElementString("PaddingRight", "2pt");
                createdRDL.WriteElementString("PaddingTop", "2pt");

                // Link colouring uses the same InScope test and falls back to the body colour and
                // decoration outside the groups. When neither group name is set, no Color or
                // TextDecoration is written for a linked cell.
                if (isURL)
                {

                    if (_rowGroupName != "" && _colGroupName != "")
                    {
                        createdRDL.WriteElementString("Color", "=IIF(InScope(\"" + _rowGroupName + "\") and InScope(\"" + _colGroupName + "\"),\"Navy\",\"" + linebyline[4] + "\")");
                        createdRDL.WriteElementString("TextDecoration", "=IIF(InScope(\"" + _rowGroupName + "\") and InScope(\"" + _colGroupName + "\"),\"Underline\",\"" + linebyline[2] + "\")");
                    }
                    else if (_rowGroupName != "" && _colGroupName == "")
                    {
                        createdRDL.WriteElementString("Color", "=IIF(InScope(\"" + _rowGroupName + "\") ,\"Navy\",\"" + linebyline[4] + "\")");
                        createdRDL.WriteElementString("TextDecoration", "=IIF(InScope(\"" + _rowGroupName + "\"),\"Underline\",\"" + linebyline[2] + "\")");
                    }
                    else if (_rowGroupName == "" && _colGroupName != "")
                    {
                        createdRDL.WriteElementString("Color", "=IIF(InScope(\"" + _colGroupName + "\"),\"Navy\",\"" + linebyline[4] + "\")");
                        createdRDL.WriteElementString("TextDecoration", "=IIF(InScope(\"" + _colGroupName + "\"),\"Underline\",\"" + linebyline[2] + "\")");
                    }

                }
                else
                {
                    createdRDL.WriteElementString("Color", linebyline[4]);
                    createdRDL.WriteElementString("TextDecoration", linebyline[2]);
                }

                #endregion Data Style Definition

                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("CanGrow", "true");
                // Only the exact type "Number" is summed; Autonumber, DateTime and all other types
                // show the smallest value in the cell's scope.
                if (columnType[i].ToString() == "Number")
                {
                    createdRDL.WriteElementString("Value", "=Round(Sum(Fields!" + reportProperties[i].ToString() + ".Value),2)");
                }
                else
                {
                    createdRDL.WriteElementString("Value", "=Min(Fields!" + reportProperties[i].ToString() + ".Value)");
                }

                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();

            }
            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes the matrix's empty top-left corner cell, with fixed padding and a solid border.
        /// </summary>
        private void createMatrixCorner()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            createdRDL.WriteStartElement("Corner");
            createdRDL.WriteStartElement("ReportItems");
            createdRDL.WriteStartElement("Textbox");
            createdRDL.WriteAttributeString("Name", "MatrixText1");

            createdRDL.WriteStartElement("Style");
            createdRDL.WriteElementString("PaddingLeft", "2pt");
            createdRDL.WriteElementString("PaddingBottom", "2pt");
            createdRDL.WriteElementString("PaddingRight", "2pt");
            createdRDL.WriteElementString("PaddingTop", "2pt");
            createdRDL.WriteStartElement("BorderStyle");
            createdRDL.WriteElementString("Default", "Solid");
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteElementString("CanGrow", "true");
            createdRDL.WriteElementString("Value", "");
            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes ColumnGroupings. Each reportColumnGroup entry gets a dynamic ColumnGrouping
        /// showing the grouped field value, with an optional Total subtotal and an optional
        /// ascending sort. A final static ColumnGrouping has columns labelled from fieldList. After
        /// the loop, _colGroupName holds the last dynamic group's name.
        /// </summary>
        private void createMatrixColumnGroup()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            int i = 0;
            //style holder
            string[] lineStyle;
            string[] linebyline;
            //style delimiter
            char[] delimiterChars;

            // '~' splits both the group descriptor and its style, while ',' (delimiterChars1) is
            // used for headStyle in the static columns.
            delimiterChars = new char[] { '~' };
            char[] delimiterChars1;
            delimiterChars1 = new char[] { ',' };

            createdRDL.WriteStartElement("ColumnGroupings");

            //create group
            for (i = 0; i < reportColumnGroup.Count; i++)
            {
                linebyline = reportColumnGroup[i].ToString().Split(delimiterChars);
                createdRDL.WriteStartElement("ColumnGrouping");
                createdRDL.WriteStartElement("DynamicColumns");
                createdRDL.WriteStartElement("ReportItems");
                createdRDL.WriteStartElement("Textbox");

                createdRDL.WriteAttributeString("Name", "ColGroup_" + linebyline[0].ToString() + "_" + linebyline[1].ToString());

                // reportColumnGroupStyle needs an entry for every column group, each with at least
                // eight '~' parts.
                lineStyle = reportColumnGroupStyle[i].ToString().Split(delimiterChars);
                createdRDL.WriteStartElement("Style");

                #region Report Head Style Definition

                createdRDL.WriteStartElement("BorderStyle");
                createdRDL.WriteElementString("Default", "Solid");
                createdRDL.WriteEndElement();
                createdRDL.WriteStartElement("BorderColor");
                createdRDL.WriteElementString("Default", "Black");
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("PaddingLeft", "2pt");
                createdRDL.WriteElementString("PaddingBottom", "2pt");
                if (lineStyle[7] == "transparent")
                    createdRDL.WriteElementString("BackgroundColor", "white");
                else
                    createdRDL.WriteElementString("BackgroundColor", lineStyle[7]);

                createdRDL.WriteElementString("FontSize", lineStyle[3]);
                createdRDL.WriteElementString("FontWeight", lineStyle[0]);
                createdRDL.WriteElementString("Color", lineStyle[4]);
                createdRDL.WriteElementString("FontStyle", lineStyle[1]);
                createdRDL.WriteElementString("TextDecoration", lineStyle[2]);
                if (lineStyle[5] == "")
                    createdRDL.WriteElementString("FontFamily", "Arial");
                else
                    createdRDL.WriteElementString("FontFamily", lineStyle[5]);
                createdRDL.WriteElementString("TextAlign", lineStyle[6]);
                createdRDL.WriteElementString("PaddingRight", "2pt");
                createdRDL.WriteElementString("PaddingTop", "2pt");
                #endregion Report Head Style Definition

                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("CanGrow", "true");
                // For the descriptor "Order~Year~x~SubTotal" the group header shows
                // =Fields!Order_Year.Value.
                createdRDL.WriteElementString("Value", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();


                // Only a part 3 equal to "SubTotal" adds the Total column; a descriptor with fewer
                // than four parts throws IndexOutOfRangeException here.
                if (linebyline[3].ToString() == "SubTotal")
                {
                    //subtotal here
                    createdRDL.WriteStartElement("Subtotal");
                    createdRDL.WriteStartElement("ReportItems");
                    createdRDL.WriteStartElement("Textbox");
                    createdRDL.WriteAttributeString("Name", "colGroupSubTotal_" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + "_" + i.ToString());
                    createdRDL.WriteStartElement("Style");
                    createdRDL.WriteElementString("TextAlign", "Right");
                    createdRDL.WriteElementString("PaddingLeft", "2pt");
                    createdRDL.WriteElementString("PaddingBottom", "2pt");
                    createdRDL.WriteElementString("PaddingRight", "2pt");
                    createdRDL.WriteElementString("PaddingTop", "2pt");
                    createdRDL.WriteElementString("BackgroundColor", "DarkSalmon");
                    createdRDL.WriteStartElement("BorderStyle");
                    createdRDL.WriteElementString("Default", "Solid");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteElementString("CanGrow", "true");
                    createdRDL.WriteElementString("Value", "Total");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                }



                createdRDL.WriteStartElement("Grouping");

                createdRDL.WriteAttributeString("Name", "MatrixColumn_" + i.ToString() + "_" + linebyline[0].ToString() + "_" + linebyline[1].ToString());
                // Overwritten on each pass, so after the loop it names the last column group; for
                // i = 1 and Order~Year it is MatrixColumn_1_Order_Year.
                _colGroupName = "MatrixColumn_" + i.ToString() + "_" + linebyline[0].ToString() + "_" + linebyline[1].ToString();
                createdRDL.WriteStartElement("GroupExpressions");
                createdRDL.WriteElementString("GroupExpression", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();
                #region ColumnGroup Sorting
                // Sorting is added only when the SortMatrixReport setting equals "true", ignoring
                // case; a missing setting gives null and no sort. The Sorting element is written
                // after Grouping closes, inside DynamicColumns.
                string strSort = System.Configuration.ConfigurationManager.AppSettings["SortMatrixReport"];
                string sort1 = "true";
                if (String.Equals(strSort, sort1, System.StringComparison.OrdinalIgnoreCase))
                {
                    createdRDL.WriteStartElement("Sorting");
                    createdRDL.WriteStartElement("SortBy");
                    createdRDL.WriteElementString("SortExpression", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");
                    createdRDL.WriteElementString("Direction", "Ascending");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                }
                #endregion ColumnGroup Sorting
                createdRDL.WriteEndElement();


                createdRDL.WriteElementString("Height", "0.75cm");
                createdRDL.WriteEndElement();
            }



            // The static grouping gives each data cell its column caption. Its StaticColumn count
            // follows fieldList, which the propertyList setter keeps the same length as the
            // reportProperties used for MatrixCells.
            createdRDL.WriteStartElement("ColumnGrouping");
            createdRDL.WriteElementString("Height", "0.75cm");
            createdRDL.WriteStartElement("StaticColumns");
            for (i = 0; i < fieldList.Count; i++)
            {
                createdRDL.WriteStartElement("StaticColumn");
                createdRDL.WriteStartElement("ReportItems");
                createdRDL.WriteStartElement("Textbox");
                createdRDL.WriteAttributeString("Name", "StatCol_" + i.ToString());

                // Static captions use headStyle with ',' as the separator, indexed like the
                // labels.
                lineStyle = headStyle[i].ToString().Split(delimiterChars1);


                createdRDL.WriteStartElement("Style");

                #region Report Head Style Definition

                createdRDL.WriteStartElement("BorderStyle");
                createdRDL.WriteElementString("Default", "Solid");
                createdRDL.WriteEndElement();
                createdRDL.WriteStartElement("BorderColor");
                createdRDL.WriteElementString("Default", "Black");
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("PaddingLeft", "2pt");
                createdRDL.WriteElementString("PaddingBottom", "2pt");
                if (lineStyle[7] == "transparent")
                    createdRDL.WriteElementString("BackgroundColor", "white");
                else
                    createdRDL.WriteElementString("BackgroundColor", lineStyle[7]);
                createdRDL.WriteElementString("FontSize", lineStyle[3]);
                createdRDL.WriteElementString("FontWeight", lineStyle[0]);
                createdRDL.WriteElementString("Color", lineStyle[4]);
                createdRDL.WriteElementString("FontStyle", lineStyle[1]);
                createdRDL.WriteElementString("TextDecoration", lineStyle[2]);
                if (lineStyle[5] == "")
                    createdRDL.WriteElementString("FontFamily", "Arial");
                else
                    createdRDL.WriteElementString("FontFamily", lineStyle[5]);
                createdRDL.WriteElementString("TextAlign", lineStyle[6]);
                createdRDL.WriteElementString("PaddingRight", "2pt");
                createdRDL.WriteElementString("PaddingTop", "2pt");
                #endregion Report Head Style Definition

                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("CanGrow", "true");
                // The caption is the label text itself, not an expression.
                createdRDL.WriteElementString("Value", fieldList[i].ToString());
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();
            }
            createdRDL.WriteEndElement();


            createdRDL.WriteEndElement();


            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes RowGroupings, one 3.5cm-wide RowGrouping per reportGroup entry. Each shows the
        /// grouped field, adds a Total subtotal when part 3 is "SubTotal", and sorts ascending when
        /// SortMatrixReport is "true". After the loop, _rowGroupName holds the last group's name.
        /// </summary>
        private void createMatrixRowGroup()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            int i = 0;
            //style holder
            string[] lineStyle;
            string[] linebyline;
            //style delimiter
            char[] delimiterChars = { '~' };

            createdRDL.WriteStartElement("RowGroupings");

            //create group
            for (i = 0; i < reportGroup.Count; i++)
            {
                linebyline = reportGroup[i].ToString().Split(delimiterChars);
                createdRDL.WriteStartElement("RowGrouping");
                // Row headers are a fixed 3.5cm wide, however many groups there are.
                createdRDL.WriteElementString("Width", "3.5cm");
                createdRDL.WriteStartElement("DynamicRows");
                createdRDL.WriteStartElement("ReportItems");
                createdRDL.WriteStartElement("Textbox");

                createdRDL.WriteAttributeString("Name", "rowGroup_" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + "_" + i.ToString());

                // reportGroupStyle is split on '~' and must have an entry for every row group.
                lineStyle = reportGroupStyle[i].ToString().Split(delimiterChars);

                createdRDL.WriteStartElement("Style");

                #region Report Head Style Definition

                createdRDL.WriteStartElement("BorderStyle");
                createdRDL.WriteElementString("Default", "Solid");
                createdRDL.WriteEndElement();
                createdRDL.WriteStartElement("BorderColor");
                createdRDL.WriteElementString("Default", "Black");
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("PaddingLeft", "2pt");
                createdRDL.WriteElementString("PaddingBottom", "2pt");
                if (lineStyle[7] == "transparent")
                    createdRDL.WriteElementString("BackgroundColor", "white");
                else
                    createdRDL.WriteElementString("BackgroundColor", lineStyle[7]);

                createdRDL.WriteElementString("FontSize", lineStyle[3]);
                createdRDL.WriteElementString("FontWeight", lineStyle[0]);
                createdRDL.WriteElementString("Color", lineStyle[4]);
                createdRDL.WriteElementString("FontStyle", lineStyle[1]);
                createdRDL.WriteElementString("TextDecoration", lineStyle[2]);
                if (lineStyle[5] == "")
                    createdRDL.WriteElementString("FontFamily", "Arial");
                else
                    createdRDL.WriteElementString("FontFamily", lineStyle[5]);
                createdRDL.WriteElementString("TextAlign", lineStyle[6]);
                createdRDL.WriteElementString("PaddingRight", "2pt");
                createdRDL.WriteElementString("PaddingTop", "2pt");
                #endregion Report Head Style Definition

                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("CanGrow", "true");
                // Shows the grouped field, e.g. =Fields!Order_Region.Value for
                // "Order~Region~x~SubTotal".
                createdRDL.WriteElementString("Value", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();

                // Same four-part requirement as in the column groups: part 3 decides whether a
                // subtotal row is added.
                if (linebyline[3].ToString() == "SubTotal")
                {
                    //subtotal here
                    createdRDL.WriteStartElement("Subtotal");
                    createdRDL.WriteStartElement("ReportItems");
                    createdRDL.WriteStartElement("Textbox");
                    createdRDL.WriteAttributeString("Name", "rowGroupSubTotal_" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + "_" + i.ToString());
                    createdRDL.WriteStartElement("Style");
                    createdRDL.WriteElementString("TextAlign", "Right");
                    createdRDL.WriteElementString("PaddingLeft", "2pt");
                    createdRDL.WriteElementString("PaddingBottom", "2pt");
                    createdRDL.WriteElementString("PaddingRight", "2pt");
                    createdRDL.WriteElementString("PaddingTop", "2pt");
                    createdRDL.WriteElementString("BackgroundColor", "DarkSalmon");
                    createdRDL.WriteStartElement("BorderStyle");
                    createdRDL.WriteElementString("Default", "Solid");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteElementString("CanGrow", "true");
                    createdRDL.WriteElementString("Value", "Total");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                }


                createdRDL.WriteStartElement("Grouping");

                createdRDL.WriteAttributeString("Name", "MatrixRow_" + i.ToString() + "_" + linebyline[0].ToString() + "_" + linebyline[1].ToString());
                // Overwritten for each group; after the loop it names the last row group, which
                // createMatrixData checks with InScope.
                _rowGroupName = "MatrixRow_" + i.ToString() + "_" + linebyline[0].ToString() + "_" + linebyline[1].ToString();

                createdRDL.WriteStartElement("GroupExpressions");
                createdRDL.WriteElementString("GroupExpression", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");
                createdRDL.WriteEndElement();

                createdRDL.WriteEndElement();
                #region RowGroup Sorting
                // Same case-insensitive SortMatrixReport check as for the column groups.
                string strSort = System.Configuration.ConfigurationManager.AppSettings["SortMatrixReport"];
                string sort1 = "true";
                if (String.Equals(strSort, sort1, System.StringComparison.OrdinalIgnoreCase))
                {
                    createdRDL.WriteStartElement("Sorting");
                    createdRDL.WriteStartElement("SortBy");
                    createdRDL.WriteElementString("SortExpression", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");
                    createdRDL.WriteElementString("Direction", "Ascending");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                }
                #endregion RowGroup Sorting
                createdRDL.WriteEndElement();



                createdRDL.WriteEndElement();
            }


            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes one 4cm MatrixColumn per report column, plus one more when allowAggr is set.
        /// createAggregation is not called on the matrix path, so allowAggr can only carry over
        /// from an earlier table build on this instance.
        /// </summary>
        private void createMatrixColumns()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            createdRDL.WriteStartElement("MatrixColumns");

            if (allowAggr)
            {
                createdRDL.WriteStartElement("MatrixColumn");
                createdRDL.WriteElementString("Width", "4cm");
                createdRDL.WriteEndElement();
            }

            foreach (string strEntry in reportProperties)
            {
                createdRDL.WriteStartElement("MatrixColumn");
                createdRDL.WriteElementString("Width", "4cm");
                createdRDL.WriteEndElement();
            }
            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes the table Footer with one row per distinct aggregate name. Each row starts with a
        /// heading cell showing the name, then has one cell per aggrList entry: an aggregate
        /// expression over DataSet1 when that column lists the name, otherwise an empty cell. It
        /// also sets allowAggr for the writers that run later.
        /// </summary>
        private void createAggregation()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);
            string[] linebyline, aggrlineByline;
            char[] delimiterChars = { ',' };
            ArrayList tempArray = new ArrayList();

            int i = 0, x = 0, y = 0, Itm = 0, z = 0;
            string aggrValue = "";


            for (i = 0; i < aggrList.Count; i++)
            {
                aggrlineByline = aggrList[i].ToString().Split(delimiterChars);
                // Length - 1 skips the part after the last comma, so "Sum,Average," yields Sum and
                // Average and an empty entry yields nothing.
                for (x = 0; x < aggrlineByline.Length - 1; x++)
                {
                    // Contains keeps each aggregate name once across all columns.
                    if (!tempArray.Contains(aggrlineByline[x].ToString()))
                    {
                        tempArray.Add(aggrlineByline[x].ToString());
                    }
                }
            }
            // Sorting makes the footer row order alphabetical and independent of column order: Sum
            // and Average lists give an Average row, then a Sum row.
            tempArray.Sort();

            // When no names are found, no Footer is written at all and allowAggr keeps its current
            // value.
            if (tempArray.Count > 0)
            {
                // Set before any XML is written, so that the later header, details and column
                // writers see it.
                allowAggr = true;
                createdRDL.WriteStartElement("Footer");
                createdRDL.WriteStartElement("TableRows");

                #region Create Heading Items
                //heading columns
                for (i = 0; i < tempArray.Count; i++)
                {
                    aggrValue = tempArray[i].ToString();
                    // Maps the listed names to report functions: Average becomes Avg, Largest
                    // becomes Max and Smallest becomes Min. Any other name is used unchanged, so
                    // Sum gives =Sum(...).
                    switch (tempArray[i].ToString())
                    {
                        case "Average":
                            aggrValue = "Avg";
                            break;

                        case "Largest":
                            aggrValue = "Max";
                            break;

                        case "Smallest":
                            aggrValue = "Min";
                            break;
                    }

                    createdRDL.WriteStartElement("TableRow");
                    createdRDL.WriteStartElement("TableCells");


                    createdRDL.WriteStartElement("TableCell");

                    createdRDL.WriteStartElement("ReportItems");

                    createdRDL.WriteStartElement("Textbox");
                    createdRDL.WriteAttributeString("Name", "AggHead" + i);


                    // Heading cells always take footStyle entry 0.
                    linebyline = footStyle[0].ToString().Split(delimiterChars);

                    createdRDL.WriteStartElement("Style");

                    #region Report Head Style Definition

                    createdRDL.WriteStartElement("BorderStyle");
                    createdRDL.WriteElementString("Default", "Solid");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteStartElement("BorderColor");
                    createdRDL.WriteElementString("Default", "Black");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteElementString("PaddingLeft", "2pt");
                    createdRDL.WriteElementString("PaddingBottom", "2pt");
                    if (linebyline[7] == "transparent")
                        createdRDL.WriteElementString("BackgroundColor", "white");
                    else
                        createdRDL.WriteElementString("BackgroundColor", linebyline[7]);

                    createdRDL.WriteElementString("FontSize", linebyline[3]);
                    createdRDL.WriteElementString("FontWeight", linebyline[0]);
                    createdRDL.WriteElementString("Color", linebyline[4]);
                    createdRDL.WriteElementString("FontStyle", linebyline[1]);
                    createdRDL.WriteElementString("TextDecoration", linebyline[2]);
                    if (linebyline[5] == "")
                        createdRDL.WriteElementString("FontFamily", "Arial");
                    else
                        createdRDL.WriteElementString("FontFamily", linebyline[5]);
                    createdRDL.WriteElementString("TextAlign", linebyline[6]);
                    createdRDL.WriteElementString("PaddingRight", "2pt");
                    createdRDL.WriteElementString("PaddingTop", "2pt");




                    #endregion Report Head Style Definition

                    createdRDL.WriteEndElement();


                    createdRDL.WriteElementString("CanGrow", "true");
                    // The heading shows the name as listed, e.g. "Average", not the mapped
                    // function name.
                    createdRDL.WriteElementString("Value", tempArray[i].ToString());
                    createdRDL.WriteEndElement();

                    createdRDL.WriteEndElement();

                    createdRDL.WriteEndElement();
                    // x walks aggrList and indexes _propertyList with the same value, so aggrList
                    // entry x must belong to column x and there must not be more entries than
                    // columns.
                    for (x = 0; x < aggrList.Count; x++)
                    {
                        linebyline = aggrList[x].ToString().Split(delimiterChars);
                        Itm = 0;
                        #region Create Aggregation Items
                        for (y = 0; y < linebyline.Length - 1; y++)
                        {
                            if (linebyline[y].ToString() == tempArray[i].ToString())
                            {
                                //create item for table.
                                createdRDL.WriteStartElement("TableCell");

                                createdRDL.WriteStartElement("ReportItems");

                                createdRDL.WriteStartElement("Textbox");
                                // z is a running counter over all footer cells and is appended to
                                // the name, so names stay unique even when the same column and
                                // aggregate meet again.
                                createdRDL.WriteAttributeString("Name", "AggItm" + tempArray[i].ToString() + "_" + _propertyList[x].ToString() + z);
                                z++;
                                linebyline = footStyle[Itm].ToString().Split(delimiterChars);

                                createdRDL.WriteStartElement("Style");

                                #region Report Head Style Definition

                                createdRDL.WriteStartElement("BorderStyle");
                                createdRDL.WriteElementString("Default", "Solid");
                                createdRDL.WriteEndElement();
                                createdRDL.WriteElementString("PaddingLeft", "2pt");
                                createdRDL.WriteElementString("PaddingBottom", "2pt");
                                if (linebyline[7] == "transparent")
                                    createdRDL.WriteElementString("BackgroundColor", "white");
                                else
                                    createdRDL.WriteElementString("BackgroundColor", linebyline[7]);

                                createdRDL.WriteElementString("FontSize", linebyline[3]);
                                createdRDL.WriteElementString("FontWeight", linebyline[0]);
                                createdRDL.WriteElementString("Color", linebyline[4]);
                                createdRDL.WriteElementString("FontStyle", linebyline[1]);
                                createdRDL.WriteElementString("TextDecoration", linebyline[2]);
                                if (linebyline[5] == "")
                                    createdRDL.WriteElementString("FontFamily", "Arial");
                                else
                                    createdRDL.WriteElementString("FontFamily", linebyline[5]);
                                createdRDL.WriteElementString("TextAlign", linebyline[6]);
                                createdRDL.WriteElementString("PaddingRight", "2pt");
                                createdRDL.WriteElementString("PaddingTop", "2pt");




                                #endregion Report Head Style Definition

                                createdRDL.WriteEndElement();


                                createdRDL.WriteElementString("CanGrow", "true");
                                // For Average on the column Order_Amount this writes
                                // =Avg(Fields!Order_Amount.Value, "DataSet1"), which is computed
                                // over the whole data set rather than the current group.
                                createdRDL.WriteElementString("Value", "="+aggrValue+"(Fields!" + _propertyList[x].ToString() + ".Value, \"DataSet1\")");
                                createdRDL.WriteEndElement();

                                createdRDL.WriteEndElement();

                                createdRDL.WriteEndElement();
                                Itm = Itm + 1;
                            }
                        }
                        #endregion Create Aggregation Items
                        #region Create Empty Items
                        //if we have no items add empty cell for positioning
                        if (Itm == 0)
                        {
                            // The column does not list this aggregate, so an empty cell keeps the
                            // following cells under their own columns.
                            createdRDL.WriteStartElement("TableCell");

                            createdRDL.WriteStartElement("ReportItems");

                            createdRDL.WriteStartElement("Textbox");
                            linebyline = footStyle[Itm].ToString().Split(delimiterChars);
                            createdRDL.WriteAttributeString("Name", "AggItm" + tempArray[i].ToString() + "_" + _propertyList[x].ToString() + z);
                            z++;
                            createdRDL.WriteStartElement("Style");

                            #region Report Head Style Definition

                            createdRDL.WriteStartElement("BorderStyle");
                            createdRDL.WriteElementString("Default", "Solid");
                            createdRDL.WriteEndElement();
                            createdRDL.WriteElementString("PaddingLeft", "2pt");
                            createdRDL.WriteElementString("PaddingBottom", "2pt");
                            if (linebyline[7] == "transparent")
                                createdRDL.WriteElementString("BackgroundColor", "white");
                            else
                                createdRDL.WriteElementString("BackgroundColor", linebyline[7]);

                            createdRDL.WriteElementString("FontSize", linebyline[3]);
                            createdRDL.WriteElementString("FontWeight", linebyline[0]);
                            createdRDL.WriteElementString("Color", linebyline[4]);
                            createdRDL.WriteElementString("FontStyle", linebyline[1]);
                            createdRDL.WriteElementString("TextDecoration", linebyline[2]);
                            if (linebyline[5] == "")
                                createdRDL.WriteElementString("FontFamily", "Arial");
                            else
                                createdRDL.WriteElementString("FontFamily", linebyline[5]);
                            createdRDL.WriteElementString("TextAlign", linebyline[6]);
                            createdRDL.WriteElementString("PaddingRight", "2pt");
                            createdRDL.WriteElementString("PaddingTop", "2pt");




                            #endregion Report Head Style Definition

                            createdRDL.WriteEndElement();


                            createdRDL.WriteElementString("CanGrow", "true");
                            createdRDL.WriteElementString("Value", "");
                            createdRDL.WriteEndElement();

                            createdRDL.WriteEndElement();

                            createdRDL.WriteEndElement();
                        }
                        #endregion Create Empty Items
                    }



                    createdRDL.WriteEndElement();
                    // Each footer row has a fixed height.
                    createdRDL.WriteElementString("Height", "0.55cm");
                    createdRDL.WriteEndElement();

                }
                #endregion Create Heading Items



                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();

            }
        }

        /// <summary>
        /// Writes TableGroups from the rptGroup list when the query string named no grp01. Each
        /// entry gets a TableGroup with a header row whose single cell spans all fieldList columns
        /// and shows the grouped field, and the group is formed on that same field.
        /// </summary>
        private void createGrouping()
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            if (reportGroup.Count > 0)
            {

                createdRDL.WriteStartElement("TableGroups");
                int i = 0;
                //style holder
                string[] linebyline;
                string[] lineStyle;
                //style delimiter
                char[] delimiterChars = { '~' };
                bool aggrTest = false;

                // aggrTest is true when any aggrList entry is non-empty. It then adds an empty
                // leading cell, so the group header lines up with the aggregation column that the
                // other rows get.
                for (i = 0; i < aggrList.Count; i++)
                {
                    if (aggrList[i].ToString() != "")
                    {
                        aggrTest = true;
                    }
                }

                for (i = 0; i < reportGroup.Count; i++)
                {
                    //split this into array
                    //    create groups here with formatting
                    linebyline = reportGroup[i].ToString().Split(delimiterChars);
                    createdRDL.WriteStartElement("TableGroup");
                    createdRDL.WriteStartElement("Header");
                    createdRDL.WriteStartElement("TableRows");
                    createdRDL.WriteStartElement("TableRow");
                    createdRDL.WriteStartElement("TableCells");
                    if (aggrTest)
                    {
                        createdRDL.WriteStartElement("TableCell");

                        createdRDL.WriteStartElement("ReportItems");

                        createdRDL.WriteStartElement("Textbox");
                        createdRDL.WriteAttributeString("Name", "GroupEmpty" + i.ToString());
                        createdRDL.WriteElementString("Value", "");
                        createdRDL.WriteEndElement();

                        createdRDL.WriteEndElement();

                        createdRDL.WriteEndElement();
                    }

                    createdRDL.WriteStartElement("TableCell");
                    // ColSpan equals the label count, so one cell covers every data column; four
                    // fields give ColSpan 4.
                    createdRDL.WriteElementString("ColSpan", fieldList.Count.ToString());
                    createdRDL.WriteStartElement("ReportItems");

                    createdRDL.WriteStartElement("Textbox");
                    createdRDL.WriteAttributeString("Name", "GroupHeadingGrp" + i.ToString());
                    // reportGroupStyle is split on '~', with the same eight slots.
                    lineStyle = reportGroupStyle[i].ToString().Split(delimiterChars);

                    createdRDL.WriteStartElement("Style");

                    if (lineStyle[7] == "transparent")
                        createdRDL.WriteElementString("BackgroundColor", "white");
                    else
                        createdRDL.WriteElementString("BackgroundColor", lineStyle[7]);

                    createdRDL.WriteElementString("FontSize", lineStyle[3]);
                    createdRDL.WriteElementString("FontWeight", lineStyle[0]);
                    createdRDL.WriteElementString("Color", lineStyle[4]);
                    createdRDL.WriteElementString("FontStyle", lineStyle[1]);
                    createdRDL.WriteElementString("TextDecoration", lineStyle[2]);
                    if (lineStyle[5] == "")
                        createdRDL.WriteElementString("FontFamily", "Arial");
                    else
                        createdRDL.WriteElementString("FontFamily", lineStyle[5]);
                    createdRDL.WriteElementString("TextAlign", lineStyle[6]);

                    createdRDL.WriteStartElement("BorderStyle");
                    createdRDL.WriteElementString("Default", "Solid");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteElementString("PaddingLeft", "1pt");
                    createdRDL.WriteElementString("PaddingBottom", "1pt");
                    createdRDL.WriteElementString("PaddingRight", "1pt");
                    createdRDL.WriteElementString("PaddingTop", "1pt");
                    createdRDL.WriteStartElement("BorderColor");
                    createdRDL.WriteElementString("Default", "#b3b3b3");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteElementString("CanGrow", "true");

                    // For "Order~Region~x~SubTotal" the heading shows =Fields!Order_Region.Value,
                    // and the grouping expression below uses the same field.
                    createdRDL.WriteElementString("Value", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");

                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteElementString("Height", "0.25cm");
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteStartElement("Grouping");
                    // Groups are named TableGroupGrp0, TableGroupGrp1 and so on, by index.
                    createdRDL.WriteAttributeString("Name", "TableGroupGrp" + i.ToString());
                    createdRDL.WriteStartElement("GroupExpressions");
                    createdRDL.WriteElementString("GroupExpression", "=Fields!" + linebyline[0].ToString() + "_" + linebyline[1].ToString() + ".Value");

                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();
                    createdRDL.WriteEndElement();

                }
                createdRDL.WriteEndElement();
            }
        }

        private void createGrouping(XmlNodeList groupings)
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            createdRDL.WriteStartElement("TableGroups");
            createdRDL.WriteStartElement("TableGroup");
            createdRDL.WriteStartElement("Header");
            createdRDL.WriteStartElement("TableRows");
            createdRDL.WriteStartElement("TableRow");
            createdRDL.WriteStartElement("TableCells");
            createdRDL.WriteStartElement("TableCell");
            createdRDL.WriteElementString("ColSpan", fieldList.Count.ToString());
            createdRDL.WriteStartElement("ReportItems");

            createdRDL.WriteStartElement("Textbox");
            createdRDL.WriteAttributeString("Name", "GroupHeadingGrp01");
            createdRDL.WriteStartElement("Style");
            createdRDL.WriteStartElement("BorderStyle");
            createdRDL.WriteElementString("Default", "Solid");
            createdRDL.WriteEndElement();
            createdRDL.WriteElementString("PaddingLeft", "2pt");
            createdRDL.WriteElementString("PaddingBottom", "2pt");
            createdRDL.WriteElementString("BackgroundColor", "WhiteSmoke");
            createdRDL.WriteElementString("PaddingRight", "2pt");
            createdRDL.WriteElementString("PaddingTop", "2pt");
            createdRDL.WriteStartElement("BorderColor");
            createdRDL.WriteElementString("Default", "Gray");
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteElementString("CanGrow", "true");

            createdRDL.WriteElementString("Value", "=Fields!a.Value");

            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteElementString("Height", "0.25cm");
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteStartElement("Grouping");
            createdRDL.WriteAttributeString("Name", "TableGroupGrp01");
            createdRDL.WriteStartElement("GroupExpressions");
            createdRDL.WriteElementString("GroupExpression", "=Fields!A.Value");

            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();

            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Writes TableGroups for grouping keys taken from the query string: a TableGroup on grp01
        /// and, when grp02 is non-empty, a second TableGroup on grp02 after it. Both headings use
        /// fixed WhiteSmoke/Gray styling and span all fieldList columns.
        /// </summary>
        private void createGrouping(string grp01, string grp02)
        {
            XmlTextWriter createdRDL = new XmlTextWriter(_currentRDL);

            createdRDL.WriteStartElement("TableGroups");
            createdRDL.WriteStartElement("TableGroup");
            createdRDL.WriteStartElement("Header");
            createdRDL.WriteStartElement("TableRows");
            createdRDL.WriteStartElement("TableRow");
            createdRDL.WriteStartElement("TableCells");
            createdRDL.WriteStartElement("TableCell");
            createdRDL.WriteElementString("ColSpan", fieldList.Count.ToString());
            createdRDL.WriteStartElement("ReportItems");

            createdRDL.WriteStartElement("Textbox");
            createdRDL.WriteAttributeString("Name", "GroupHeadingGrp01");
            createdRDL.WriteStartElement("Style");
            createdRDL.WriteStartElement("BorderStyle");
            createdRDL.WriteElementString("Default", "Solid");
            createdRDL.WriteEndElement();
            createdRDL.WriteElementString("PaddingLeft", "2pt");
            createdRDL.WriteElementString("PaddingBottom", "2pt");
            createdRDL.WriteElementString("BackgroundColor", "WhiteSmoke");
            createdRDL.WriteElementString("PaddingRight", "2pt");
            createdRDL.WriteElementString("PaddingTop", "2pt");
            createdRDL.WriteStartElement("BorderColor");
            createdRDL.WriteElementString("Default", "Gray");
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteElementString("CanGrow", "true");

            // grp01 is used directly as a field name, so it must already be in dataset form, such
            // as Order_Region.
            createdRDL.WriteElementString("Value", "=Fields!" + grp01 + ".Value");

            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteElementString("Height", "0.25cm");
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteStartElement("Grouping");
            createdRDL.WriteAttributeString("Name", "TableGroupGrp01");
            createdRDL.WriteStartElement("GroupExpressions");
            createdRDL.WriteElementString("GroupExpression", "=Fields!" + grp01 + ".Value");

            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            createdRDL.WriteEndElement();
            // An empty grp02 leaves a single group level.
            if (grp02 != "")
            {
                createdRDL.WriteStartElement("TableGroup");
                createdRDL.WriteStartElement("Header");
                createdRDL.WriteStartElement("TableRows");
                createdRDL.WriteStartElement("TableRow");
                createdRDL.WriteStartElement("TableCells");
                createdRDL.WriteStartElement("TableCell");
                createdRDL.WriteElementString("ColSpan", fieldList.Count.ToString());
                createdRDL.WriteStartElement("ReportItems");

                createdRDL.WriteStartElement("Textbox");
                createdRDL.WriteAttributeString("Name", "GroupHeadingGrp02");
                createdRDL.WriteStartElement("Style");
                createdRDL.WriteStartElement("BorderStyle");
                createdRDL.WriteElementString("Default", "Solid");
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("PaddingLeft", "2pt");
                createdRDL.WriteElementString("PaddingBottom", "2pt");
                createdRDL.WriteElementString("BackgroundColor", "WhiteSmoke");
                createdRDL.WriteElementString("PaddingRight", "2pt");
                createdRDL.WriteElementString("PaddingTop", "2pt");
                createdRDL.WriteStartElement("BorderColor");
                createdRDL.WriteElementString("Default", "Gray");
                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("CanGrow", "true");

                createdRDL.WriteElementString("Value", "=Fields!" + grp02 + ".Value");

                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
                createdRDL.WriteElementString("Height", "0.25cm");
                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
                createdRDL.WriteStartElement("Grouping");
                createdRDL.WriteAttributeString("Name", "TableGroupGrp02");
                createdRDL.WriteStartElement("GroupExpressions");
                createdRDL.WriteElementString("GroupExpression", "=Fields!" + grp02 + ".Value");

                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
                createdRDL.WriteEndElement();
            }

            createdRDL.WriteEndElement();
        }

        /// <summary>
        /// Creates an RDL File
        /// </summary>
        /// <param name="qString">This is the query driving the report</param>
        /// <returns></returns>
        public XmlDocument getReportDefinition(string qString)
        {
            XmlDocument createdRDL = new XmlDocument();
            // Builds the definition into _currentRDL and then parses it. LoadXml throws
            // XmlException unless _currentRDL holds exactly one well-formed document.
            createRDLFrame(qString);
            createdRDL.LoadXml(_currentRDL.ToString());
            return createdRDL;
        }

        /// <summary>
        /// Creates an RDL File
        /// </summary>
        /// <param name="qString">This is the query driving the report</param>
        /// <param name="rptQuery">this is the publised query</param>
        /// <param name="ReportName">this is the report name</param>
        /// <returns></returns>
        public XmlDocument getReportDefinition(string qString, string rptQuery, string ReportName)
        {
            XmlDocument createdRDL = new XmlDocument();

            // Storing rptQuery first makes createDataSet use it as the CommandText, while qString
            // is still parsed for grp01 and grp02.
            _QString = rptQuery.ToString();
            createRDLFrame(qString);
            // Publishing reads _currentRDL, so it must follow createRDLFrame; if publishing
            // throws, no document is returned.
            publishReport(ReportName);
            createdRDL.LoadXml(_currentRDL.ToString());
            return createdRDL;
        }

        /// <summary>
        /// Uploads _currentRDL to the report server as reportName, in the Reporting folder under
        /// the root. It creates the folder first when it is missing and overwrites any report with
        /// the same name.
        /// </summary>
        private void publishReport(string reportName)
        {
            XmlDocument xDoc = new XmlDocument();
            // The service address comes from the ReportServer application setting with the service
            // path appended; a missing setting throws NullReferenceException.
            rs.Url = System.Configuration.ConfigurationManager.AppSettings["ReportServer"].ToString() + "/ReportService2005.asmx?wsdl";
            // Calls run under the default network credentials of the current process.
            rs.Credentials = System.Net.CredentialCache.DefaultCredentials;
            Warning[] warnings = null;
            StringBuilder sb = new StringBuilder();
            xDoc.LoadXml(_currentRDL.ToString());
            // Round-trips the text through XmlDocument, so a malformed definition fails with
            // XmlException before any service call. It then uploads the UTF-8 bytes of OuterXml
            // with a trailing CRLF.
            byte[] definition = System.Text.Encoding.UTF8.GetBytes(xDoc.OuterXml + "\r\n");

            try
            {

                rptService.Property desc = new rptService.Property();

                desc.Name = "BlackBox";
                desc.Value = "Reports";
                rptService.Property[] props = new rptService.Property[1];

                // The folder is created with this single catalog property.
                props[0] = desc;
                //Check if reports folder exists
                if (!CheckExist(ItemTypeEnum.Folder, "/", "Reporting"))
                {
                    //Create the folder if it doesn't exist already
                    rs.CreateFolder("Reporting", "/", props);
                }
            }
            catch (Exception e)
            {
                throw e;
            }


            // Overwrite is true, so publishing the same name replaces the earlier report; errors
            // from CreateReport propagate to the caller.
            warnings = rs.CreateReport(reportName.ToString(), "/Reporting", true, definition, null);
        }

        /// <summary>
        /// Returns whether an item of the given type exists at path + folderName; "/" and
        /// "Reporting" give "/Reporting". It lists the items under path with FindItems and compares
        /// each item's Type and full Path.
        /// </summary>
        private bool CheckExist(ItemTypeEnum type, string path, string folderName)
        {

            string fPath = path + folderName;

            SearchCondition sValue = new SearchCondition();
            sValue.Condition = ConditionEnum.Contains;
            sValue.ConditionSpecified = true;
            sValue.Name = "Name";
            sValue.Value = "";

            SearchCondition[] sFilter = new SearchCondition[1];
            sFilter[0] = sValue;
            // With a single search condition, the Or operator simply applies that one condition.
            CatalogItem[] list1 = rs.FindItems(path, BooleanOperatorEnum.Or, sFilter);

            foreach (CatalogItem catalogItem in list1)
            {
                //if the name and type of item exists
                if (catalogItem.Type == type)
                {

                    // The path comparison is exact, case-sensitive string equality, so it depends
                    // on the service returning the path in exactly that form.
                    if (catalogItem.Path == fPath)
                        return true;

                }
            }
            return false;

        }

        public void saveReport() {
        }
        #endregion RDL Xml creator
    }
}
