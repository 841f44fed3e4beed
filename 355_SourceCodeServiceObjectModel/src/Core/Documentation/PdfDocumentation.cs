/*
 * Renders a component's documentation metadata to an A4 PDF file using the dbAutoTrack PDFWriter
 * library. CreateDocumentation builds a cover page with a logo and a summary table, then a short
 * overview of each module, then detail pages for each module covering its query, custom and
 * reflected functions, structures and selection fields. Every block is placed through
 * DrawTextAreas or DrawTables. These pass along a running vertical position and a by-reference
 * page, so content that does not fit continues on newly added pages. AddFunctionToList calls
 * itself for the internal functions of custom functions. Headers and footers are stamped only
 * after all pages exist, because the footer needs the final page count.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

using dbAutoTrack.PDFWriter;
using dbAutoTrack.PDFWriter.Graphics;

using DrawingFont = System.Drawing.Font;

using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Runtime;

namespace SourceCode.ServiceObjectModel.Core.Documentation
{
	/// <summary>
	/// Fonts, text styles and table styles live in instance fields. They are set by
	/// initStylesAndFonts, which CreateDocumentation calls first, so every drawing helper relies on
	/// that call having run.
	/// </summary>
	public class PdfDocumentation
	{
		/// <summary>
		/// Total horizontal margin. Text areas are made this much narrower than the page and drawn
		/// at half of it from the left edge. On an A4 page of about 595 points, a text area is
		/// about 555 wide and starts at x=20.
		/// </summary>
		private float _LeftRightBorderWidth = 40;
        private System.Drawing.Font _font1;
        private System.Drawing.Font _font2;
        private System.Drawing.Font _font3;
        private dbAutoTrack.PDFWriter.PDFFont _pdfFont1;
        private dbAutoTrack.PDFWriter.PDFFont _pdfFont2;
        private dbAutoTrack.PDFWriter.PDFFont _pdfFont3;
        private dbAutoTrack.PDFWriter.PDFFont _pdfFont4;
        private dbAutoTrack.PDFWriter.PDFFont _pdfFont5;
        private dbAutoTrack.PDFWriter.PDFFont _pdfFont6;
        private dbAutoTrack.PDFWriter.Border border1;
        private dbAutoTrack.PDFWriter.Graphics.TextStyle txtstyle1;
        private dbAutoTrack.PDFWriter.Graphics.TextStyle txtstyle2;
        private dbAutoTrack.PDFWriter.Graphics.TextStyle txtstyle3;
        private dbAutoTrack.PDFWriter.Graphics.TextStyle txtstyle4;
        private dbAutoTrack.PDFWriter.Graphics.TextStyle txtstyle5;
        private dbAutoTrack.PDFWriter.Graphics.TextStyle txtstyle6;
        private dbAutoTrack.PDFWriter.Graphics.TextStyle txtstyle7;
        private dbAutoTrack.PDFWriter.Graphics.TableStyle tbstyle1;
        private dbAutoTrack.PDFWriter.Graphics.TableStyle tbstyle2;
        private dbAutoTrack.PDFWriter.Graphics.TableStyle tbstyle3;
        private dbAutoTrack.PDFWriter.Graphics.TableStyle tbstyle4;
        private dbAutoTrack.PDFWriter.Graphics.TableStyle tbstyle5;

        /// <summary>
        /// Returns a new instance on every call, so each caller gets its own set of style fields.
        /// </summary>
        public static PdfDocumentation GetInstance()
		{
			return new PdfDocumentation();
		}

        /// <summary>
        /// Initialize the styles and fonts
        /// </summary>
        private void initStylesAndFonts()
        {
            // Called at the start of every CreateDocumentation, so the style fields are rebuilt
            // for each document. All of the styles below are built on the three Times Roman
            // standard fonts created just after these.
            _font1= new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Regular);
            _font2= new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
            _font3 = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Italic);

            _pdfFont1 = new dbAutoTrack.PDFWriter.PDFFont(_font1, false);
            _pdfFont2 = new dbAutoTrack.PDFWriter.PDFFont(_font2, false);
            _pdfFont3 = new dbAutoTrack.PDFWriter.PDFFont(_font3, false);

            _pdfFont4 = new dbAutoTrack.PDFWriter.PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Bold);
            _pdfFont5 = new dbAutoTrack.PDFWriter.PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Italic);
            _pdfFont6 = new dbAutoTrack.PDFWriter.PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Regular);

            border1 = new dbAutoTrack.PDFWriter.Border(1, PDFColor.Black, dbAutoTrack.PDFWriter.LineStyle.Solid);
            // txtstyle1 and txtstyle7 are dark-blue bold headings at 14 and 12 points. txtstyle2,
            // txtstyle4 and txtstyle5 are 10-point black bold, regular and italic body text, and
            // txtstyle6 is a 12-point black bold subheading. The table styles pair the same fonts
            // with the shared one-point solid black border1.
            txtstyle1 = new dbAutoTrack.PDFWriter.Graphics.TextStyle(_pdfFont4, 14, PDFColor.DarkBlue);
            txtstyle2 = new dbAutoTrack.PDFWriter.Graphics.TextStyle(_pdfFont4, 10, PDFColor.Black);
            txtstyle3 = new dbAutoTrack.PDFWriter.Graphics.TextStyle(_pdfFont6, 10, PDFColor.DarkBlue);
            txtstyle4 = new dbAutoTrack.PDFWriter.Graphics.TextStyle(_pdfFont6, 10, PDFColor.Black);
            txtstyle5 = new dbAutoTrack.PDFWriter.Graphics.TextStyle(_pdfFont5, 10, PDFColor.Black);
            txtstyle6 = new dbAutoTrack.PDFWriter.Graphics.TextStyle(_pdfFont4, 12, PDFColor.Black);
            txtstyle7 = new dbAutoTrack.PDFWriter.Graphics.TextStyle(_pdfFont4, 12, PDFColor.DarkBlue);
            tbstyle1 = new dbAutoTrack.PDFWriter.Graphics.TableStyle(_pdfFont4, 12, border1);
            tbstyle2 = new dbAutoTrack.PDFWriter.Graphics.TableStyle(_pdfFont6, 12, border1);
            tbstyle3 = new dbAutoTrack.PDFWriter.Graphics.TableStyle(_pdfFont4, 10, border1);
            tbstyle4 = new dbAutoTrack.PDFWriter.Graphics.TableStyle(_pdfFont6, 10, border1);
            tbstyle5 = new dbAutoTrack.PDFWriter.Graphics.TableStyle(_pdfFont5, 10, border1);
        }

       /// <summary>
        /// Creates the documentation output for the component
        /// </summary>
        /// <param name="ComponentInfo">Component Information with the Documentation Information</param>
        /// <param name="Filepath">Optional Path where the created Documentation should be saved.</param>
        public void CreateDocumentation(Metadata.ComponentInformation ComponentInfo, ref string Filepath)
        {
            // When no path is given, the file goes to repository/parent GUID/generator
            // GUID/Documentation.pdf. Because Filepath is passed by reference, the caller receives
            // the path that was actually used.
            if ((Filepath == null) || (Filepath == string.Empty))
            {
                 Filepath = System.IO.Path.Combine(Registry.ComponentRepository(), ComponentInfo.ParentGuid.ToString());
                 Filepath = System.IO.Path.Combine(Filepath, ComponentInfo.GeneratorInformation.Guid.ToString());
                 Filepath = System.IO.Path.Combine(Filepath, "Documentation.pdf");
            }
            // The target folder is created when it is missing, so that the FileStream opened at
            // the end can create the file inside it.
            string dir = System.IO.Path.GetDirectoryName(Filepath);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            // Must run before any style field is read below; until then those fields are null and
            // would be handed to the Table, Row and TextArea constructors.
            initStylesAndFonts();

            Document _document = new Document();
            _document.Title = "K2 connect";
            _document.Creator = "K2 connect";
            Page _page = null;
            PDFGraphics _graphics = null;
            // Running top edge, in points from the top of the page, for the next block; each draw
            // helper returns the updated value. A value of 70 places content just below the header
            // rule drawn at y=50.
            float startY = 70; //mesers startpoint y
                //add header
            _page = new Page(dbAutoTrack.PDFWriter.PageSize.A4);
            _graphics = _page.Graphics;
            // Cover page: the logo image is loaded from the component repository folder. It is
            // centred horizontally, with its centre at a quarter of the page height, and drawn in
            // downsize mode.
            System.Drawing.Image logo = System.Drawing.Image.FromFile(System.IO.Path.Combine(SourceCode.ServiceObjectModel.Core.Configuration.Registry.ComponentRepository(), "iNetLogo.jpg"));
            _graphics.DrawImage(logo, _page.Width / 2F - logo.Width / 2, _page.Height / 2F / 2F - logo.Height / 2, logo.Width, logo.Height, PictureAlignment.Center, SizeMode.Downsize);

            // Summary table of five label/value rows with columns 80 and 135 points wide, each row
            // 24 points high. Labels use the bold tbstyle1 and values the regular tbstyle2.
            Table _table = new Table(tbstyle1);
            _table.CellPadding = 4;

			// Title / Author / Version
			_table.Columns.Add( 80 );
			_table.Columns.Add( 135 );

            Row _row = new Row(_table , tbstyle1);
            _row.Height = 24;
			_row.Cells.Add( "Name" , tbstyle1 );
            _row.Cells.Add(ComponentInfo.GeneratorInformation.Name , tbstyle2 );
            _table.Rows.Add(_row);

            _row = new Row(_table , tbstyle1);
            _row.Height = 24;
			_row.Cells.Add( "Author" , tbstyle1 );
            _row.Cells.Add(ComponentInfo.ComponentDocumentation.Author , tbstyle2 );
            _table.Rows.Add(_row);

            _row = new Row(_table , tbstyle1);
            _row.Height = 24;
			_row.Cells.Add( "Version" , tbstyle1 );
            _row.Cells.Add(ComponentInfo.ComponentDocumentation.Version , tbstyle2 );
            _table.Rows.Add(_row);

            _row = new Row(_table , tbstyle1);
            _row.Height = 24;
			_row.Cells.Add( "Created" , tbstyle1 );
            _row.Cells.Add(ComponentInfo.ComponentDocumentation.CreatedDate.ToString() , tbstyle2 );
            _table.Rows.Add(_row);

            _row = new Row(_table , tbstyle1);
            _row.Height = 24;
			_row.Cells.Add( "Modified" , tbstyle1 );
            _row.Cells.Add(ComponentInfo.ComponentDocumentation.ModifiedDate.ToString() , tbstyle2 );
            _table.Rows.Add(_row);

            _row = new Row(_table , tbstyle1);
            _row.Height = 24;
            // Centres the table horizontally, with its centre at three quarters of the page
            // height, below the logo. For example, a 215-point-wide table on a 595-point page
            // starts at x = 297.5 - 107.5 = 190.
            _graphics.DrawTable(_page.Width / 2F - _table.Width / 2F , _page.Height / 2F / 2F *3F  - _table.Height / 2F , _table);
            
            // The cover is added directly rather than through createNewPage. createNewPage then
            // starts the second page, which the flowing content below is written onto.
            _document.Pages.Add( _page );
            createNewPage(_document , ref _page , ref _graphics);

            // Title block for the component, 50 points tall to begin with. It holds the centred
            // name in the 14-point heading style, a blank spacer paragraph, then the documentation
            // text, which DrawTextAreas may split across pages.
            TextArea _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 50);
            _textArea.NewPara(TextAlignment.Center);
            _textArea.AddContent(ComponentInfo.GeneratorInformation.Name , txtstyle1);
            _textArea.NewPara();
            _textArea.AddContent(" " , txtstyle1);
            _textArea.NewPara();
            _textArea.AddContent(ComponentInfo.ComponentDocumentation.Documentation, txtstyle2);
            startY = DrawTextAreas(_document , ref _page , _textArea , startY);
            // First pass: one short overview per module, with its name, its documentation and a
            // two-column table. The table lists all custom functions followed by all reflected
            // functions, each row giving the friendly name and its documentation in italics.
            if (ComponentInfo.ReflectedModules.Count > 0)
            {
                foreach(ReflectedModule Module in ComponentInfo.ReflectedModules)
                {
                    _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 40);
                    _textArea.NewPara(TextAlignment.Center);
                    // The module headings here use inline Times Roman styles rather than the
                    // shared style fields: 12-point dark blue regular for the name and 10-point
                    // black italic for the documentation.
                    _textArea.AddContent(Module.GeneratorInformation.Name , new TextStyle( new dbAutoTrack.PDFWriter.PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Regular), 12, PDFColor.DarkBlue));
                    _textArea.NewPara();
                    _textArea.AddContent(Module.Documentation, new TextStyle(new dbAutoTrack.PDFWriter.PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Italic), 10, PDFColor.Black));
                    startY = DrawTextAreas(_document , ref _page , _textArea , startY);

                    Table _itemTable = new Table(tbstyle3);
                    _itemTable.CellPadding = 4;
                    // Two equal columns of half the page minus 20 each. On a page about 595 wide
                    // that is about 277 each and about 555 together, which fits between x=20,
                    // where DrawTables starts, and the right edge.
                    _itemTable.Columns.Add(_page.Width/2F - 20);
                    _itemTable.Columns.Add(_page.Width/2F - 20);

                    foreach(CustomFunction cf in Module.CustomFunctions)
                    {
                        _row = new Row(_itemTable , tbstyle3);
                        _row.Height=24;
                        _row.Cells.Add(cf.FriendlyName , tbstyle3);
                        _row.Cells.Add(cf.Documentation , tbstyle5);
                        _itemTable.Rows.Add(_row);
                    }

                    foreach(ReflectedFunction rm in Module.ReflectedFunctions)
                    {
                        _row = new Row(_itemTable , tbstyle3);
                        _row.Height=24;
                        _row.Cells.Add(rm.FriendlyName , tbstyle3);
                        _row.Cells.Add(rm.Documentation, tbstyle5);
                        _itemTable.Rows.Add(_row);
                    }
                    
                    // When the module has no functions the table has no rows, so DrawTables draws
                    // nothing and leaves startY unchanged.
                    startY = DrawTables(_document , ref _page , _itemTable , startY);

                    // A 20-point blank area separates consecutive module overviews.
                    _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                    _textArea.NewPara(TextAlignment.Center);
                    _textArea.AddContent(" " , txtstyle5);
                    startY = DrawTextAreas(_document , ref _page , _textArea , startY);

                    if (_page == null)
                    {
                        _page = new Page(dbAutoTrack.PDFWriter.PageSize.A4);
                        startY= 70;
                    }
                }
            }
            startY = 40;
            // Second pass: every module gets its own detail section, which always starts on a new
            // page at y=70, whatever room the previous page had left.
            foreach(ReflectedModule Module in ComponentInfo.ReflectedModules)
            {
		        createNewPage(_document , ref _page , ref _graphics);
                startY= 70;

                _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 50);
                _textArea.NewPara(TextAlignment.Center);
                _textArea.AddContent(Module.GeneratorInformation.Name , new TextStyle( new dbAutoTrack.PDFWriter.PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Regular), 14, PDFColor.DarkBlue));
                _textArea.NewPara();
                _textArea.AddContent(" " , txtstyle2);
                _textArea.NewPara();
                _textArea.AddContent(Module.Documentation, new TextStyle(new dbAutoTrack.PDFWriter.PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Italic), 12, PDFColor.Black));
                _textArea.NewPara();
                _textArea.AddContent(" " , txtstyle2);
                startY = DrawTextAreas(_document , ref _page , _textArea , startY);

                // Only the first entry of ReflectedQueries is described here, with its name,
                // variant and user group, in italic body text between blank lines.
                if (Module.ReflectedQueries.Count > 0)
                {
                    ReflectedQuery query = Module.ReflectedQueries[0] as ReflectedQuery;
                    _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 70);
                    _textArea.NewPara();
                    _textArea.AddContent(" " , txtstyle5);
                    _textArea.NewPara();
                    _textArea.AddContent("Name: " + query.Name , txtstyle5);
                    _textArea.NewPara();
                    _textArea.AddContent("Variant: " + query.Variant , txtstyle5);
                    _textArea.NewPara();
                    _textArea.AddContent("Usergroup: " + query.Usergroup , txtstyle5);
                    _textArea.NewPara();
                    _textArea.AddContent(" " , txtstyle5);
                    startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                }

                // Custom functions are listed under a centred heading. Each one goes to
                // AddFunctionToList as a ReflectedFunction, which adds its internal functions and
                // mappings, and is followed by a 20-point gap; one more gap closes the section.
                if (Module.CustomFunctions.Count > 0)
                {
		            _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 40);
		            _textArea.NewPara(TextAlignment.Center);
		            _textArea.AddContent("Custom Functions" , txtstyle7);
		            _textArea.NewPara(TextAlignment.Center);
		            _textArea.AddContent(" " , txtstyle2);
		            startY = DrawTextAreas(_document , ref _page , _textArea , startY);

                    foreach (CustomFunction dm  in Module.CustomFunctions)			    
                    {
                        startY = AddFunctionToList (_document , ref _page , _textArea , Module , dm , false/*IsInternal*/, startY);
                        _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                        _textArea.NewPara(TextAlignment.Center);
                        _textArea.AddContent(" " , txtstyle2);
                        startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                    }
                    _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                    _textArea.NewPara(TextAlignment.Center);
                    _textArea.AddContent(" " , txtstyle2);
                    startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                }

                if (Module.ReflectedFunctions.Count > 0)
                {
			        _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 40);
			        _textArea.NewPara(TextAlignment.Center);
			        _textArea.AddContent("Functions" , txtstyle7);
			        _textArea.NewPara(TextAlignment.Center);
			        _textArea.AddContent(" " , txtstyle2);
			        startY = DrawTextAreas(_document , ref _page , _textArea , startY);

                    foreach (ReflectedFunction rm  in Module.ReflectedFunctions)			    
                    {
                        startY = AddFunctionToList (_document , ref _page , _textArea , Module , rm , false/*IsInternal*/, startY);
                        _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                        _textArea.NewPara(TextAlignment.Center);
                        _textArea.AddContent(" " , txtstyle2);
                        startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                    }
                    _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                    _textArea.NewPara(TextAlignment.Center);
                    _textArea.AddContent(" " , txtstyle2);
                    startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                }

                // Structures begin on a new page. Each gets its name and documentation and, when
                // it has selected fields, a three-column table of name, type and documentation.
                if (Module.Structures.Count > 0)
                {
                    createNewPage(_document , ref _page , ref _graphics);
                    startY= 70;
		            _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 40);
		            _textArea.NewPara(TextAlignment.Center);
		            _textArea.AddContent("Structures" , txtstyle1);
		            _textArea.NewPara(TextAlignment.Center);
		            _textArea.AddContent(" " , txtstyle5);
		            startY = DrawTextAreas(_document , ref _page , _textArea , startY);


                    foreach (ReflectedStructure structure in Module.Structures)
                    {
                        _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 50);
                        _textArea.NewPara();
                        _textArea.AddContent(structure.FriendlyName , txtstyle6);
                        _textArea.NewPara();
                        _textArea.AddContent(structure.Documentation, txtstyle4);
                        _textArea.NewPara(TextAlignment.Center);
                        _textArea.AddContent(" " , txtstyle5);
                        startY = DrawTextAreas(_document , ref _page , _textArea , startY);

                        if (structure.Fields.Count > 0)
                        {
                            Table fieldsTable = new Table();
                            fieldsTable.Columns.Add(_page.Width / 3F - 13);
                            fieldsTable.Columns.Add(_page.Width / 3F - 13);
                            fieldsTable.Columns.Add(_page.Width / 3F - 13);

                            foreach (ReflectedParameter field in structure.Fields)
                            {
                                if (field.IsSelected)
                                {
                                    _row = new Row(fieldsTable , tbstyle4);
                                    _row.Cells.Add(field.FriendlyName);
                                    // The type column shows the structure identifier when the
                                    // field refers to a structure. Otherwise it shows the datatype
                                    // turned into text by Converter.ServiceObjectModelTypeToStr.
                                    _row.Cells.Add((field.StructureIdentifier == null)? Converter.ServiceObjectModelTypeToStr(field.Datatype) : field.StructureIdentifier);
                                    _row.Cells.Add(field.Documentation);
                                    fieldsTable.Rows.Add(_row);
                                }
                            }

                            // Only fields marked IsSelected become rows, so a structure whose
                            // fields are all deselected gets no table at all.
                            if (fieldsTable.Rows.Count > 0)
                            {
                              startY = DrawTables(_document  ,
                                                    ref _page  ,
                                                    fieldsTable,
                                                    startY);
                            }
                        }

                        _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                        _textArea.NewPara(TextAlignment.Center);
                        _textArea.AddContent(" " , txtstyle5);
                        startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                    }
                    _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                    _textArea.NewPara(TextAlignment.Center);
                    _textArea.AddContent(" " , txtstyle5);
                    startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                }

                // The selection fields of the first query get their own new page. They use the
                // same name/type/documentation layout and the same IsSelected filter as structure
                // fields.
                if (Module.ReflectedQueries.Count > 0)
                {
		            createNewPage(_document , ref _page , ref _graphics);
        		    startY= 70;
		            _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 40);
            		_textArea.NewPara(TextAlignment.Center);
		            _textArea.AddContent("Selection Fields" , txtstyle1);
		            _textArea.NewPara(TextAlignment.Center);
		            _textArea.AddContent(" " , txtstyle5);
		            startY = DrawTextAreas(_document , ref _page , _textArea , startY);


                    ReflectedQuery query = Module.ReflectedQueries[0] as ReflectedQuery;

                    Table fieldsTable = new Table();
                    fieldsTable.Columns.Add(_page.Width / 3F - 13);
                    fieldsTable.Columns.Add(_page.Width / 3F - 13);
                    fieldsTable.Columns.Add(_page.Width / 3F - 13);

                    foreach (ReflectedSelectionField field in query.SelectionFields)
                    {
                        if (field.IsSelected)
                        {
                            _row = new Row(fieldsTable , tbstyle4);
                            _row.Cells.Add(field.FriendlyName);
                            _row.Cells.Add((field.StructureIdentifier == null)? Converter.ServiceObjectModelTypeToStr(field.Datatype) : field.StructureIdentifier);
                            _row.Cells.Add(field.Documentation);
                            fieldsTable.Rows.Add(_row);
                        }
                    }
                    if (fieldsTable.Rows.Count > 0)
                    {
                        startY = DrawTables(_document  ,
                                                ref _page  ,
                                                fieldsTable,
                                                startY);
                    }

                    _textArea = new TextArea(_page.Width - _LeftRightBorderWidth , 20);
                    _textArea.NewPara(TextAlignment.Center);
                    _textArea.AddContent(" " , txtstyle5);
                    startY = DrawTextAreas(_document , ref _page , _textArea , startY);
                }
            }

			// Must run after every page has been added, because each footer prints the final page
			// count.
			this.SetHeaderFooter(_document);

            // FileMode.Create replaces any existing file at the path. The finally block flushes
            // and closes the stream whether or not Generate throws.
            System.IO.FileStream fs = new System.IO.FileStream(Filepath , System.IO.FileMode.Create , System.IO.FileAccess.Write);
			try
            {
				_document.Generate(fs);
            }
			finally

			{
				fs.Flush();
				fs.Close();
			}
		}


        /// <summary>
        /// Appends a fresh A4 page and returns both the page and its graphics through the ref
        /// parameters, so later drawing goes onto the new page. Callers reset their own y position
        /// where they need to.
        /// </summary>
        private void createNewPage(Document _document , ref Page _page , ref PDFGraphics _graphics)
        {
            _page = new Page(dbAutoTrack.PDFWriter.PageSize.A4);
            _document.Pages.Add(_page);
            _graphics = _page.Graphics;
        }

		/// <summary>
		/// Draws one function: its name, with a bullet prefix when it is an internal function, and
		/// its documentation. Then comes a parameter table grouped by direction, and for custom
		/// functions their internal functions, drawn by calling this method again, plus a mapping
		/// table. Returns the y position after the last block drawn.
		/// </summary>
		private float AddFunctionToList ( Document		 _document      ,
                                          ref Page		 page           ,
                                            TextArea		 _textArea      ,
                                            ReflectedModule  Module         ,
                                            ReflectedFunction Function      ,
                                            bool			 IsInteralFunction ,
                                            float currentY)
		{
			Table functionTable	= null;

			_textArea = new TextArea	( page.Width - _LeftRightBorderWidth , 40		);
			_textArea.NewPara			(									);
			_textArea.AddContent		( (IsInteralFunction) ? "• " + Function.FriendlyName : Function.FriendlyName  , txtstyle2);
			_textArea.NewPara			(									);
			_textArea.AddContent		(Function.Documentation	, txtstyle5					);
			_textArea.NewPara			(									);
			_textArea.AddContent		( " "	, txtstyle5					);
            currentY = DrawTextAreas    (_document      , 
                                            ref page        ,
                                            _textArea       , 
                                            currentY				);

			// List the parameters
			if ( Function.Parameters.Count > 0 )
			{
				// Each list is created only when a selected parameter of that direction appears. A
				// null list therefore means no header row is drawn for that direction.
				List<FunctionParams> inParams	 = null;
				List<FunctionParams> outParams	 = null;
				List<FunctionParams> inoutParams = null;

				foreach ( ReflectedParameter parameter in Function.Parameters)
				{
					if (parameter.IsSelected)
					{
						string structure_friendlyname = String.Empty;
						// A structure-typed parameter shows the friendly name of the structure
						// found in the module. When the declarer is TableStructure, "Collection"
						// is prefixed without a space, so a structure named Order shows as
						// CollectionOrder. If the lookup returns null, the name stays empty and
						// the plain datatype text is used instead.
						if (parameter.StructureIdentifier != null)
						{
							ReflectedStructure structure	= Module.Structures[parameter.StructureIdentifier];
							if (structure != null)	structure_friendlyname	= 	(parameter.TypeDeclarer == Types.TableStructure) ? 
																				"Collection" + structure.FriendlyName : 
																				structure.FriendlyName;
						}
						string		friendlyname			=		parameter.FriendlyName;
						string		datatype				=		Converter.ServiceObjectModelTypeToStr(parameter.Datatype);
						string		documentation			=		parameter.Documentation;

						// A direction other than In, Out or InOut matches no case, so the
						// parameter is not listed.
						switch (parameter.Direction)
						{
							case Direction.In :
								if (inParams == null)	inParams = new List<FunctionParams>();
								inParams.Add( new FunctionParams(friendlyname  , (structure_friendlyname == string.Empty) ? datatype: structure_friendlyname , documentation) );
								break;
							case Direction.Out :
								if (outParams == null)	outParams = new List<FunctionParams>();
								outParams.Add( new FunctionParams(friendlyname  , (structure_friendlyname == string.Empty) ? datatype: structure_friendlyname , documentation) );
								break;
							case Direction.InOut :
								if (inoutParams == null)	inoutParams = new List<FunctionParams>();
								inoutParams.Add( new FunctionParams(friendlyname  , (structure_friendlyname == string.Empty) ? datatype: structure_friendlyname , documentation) );
								break;
						}
					}
				}

				// Three equal columns of a third of the page minus 13 each. On a page about 595
				// wide, each is about 185 and together they are about 556, starting at x=20.
				functionTable					=	new Table	(tbstyle3);
				functionTable.CellPadding		=	4;
				
				functionTable.Columns.Add		(page.Width/3F - 13);
				functionTable.Columns.Add		(page.Width/3F - 13);
				functionTable.Columns.Add		(page.Width/3F - 13);

				Row	row							=	null;
				if (inParams != null)
				{//InParams
					// Direction header row: its single cell spans all three columns through the
					// span argument 3. It is followed by one row per parameter with a span of 1
					// for each cell.
					row						=	new Row	(functionTable , tbstyle3);
					row.Cells.Add			("In" , 3 , tbstyle3);
					functionTable.Rows.Add	(row);			
					foreach (FunctionParams inParam in inParams)
					{
						row						=	new Row	(functionTable , tbstyle3);
						row.Cells.Add			( inParam.FriendlyName , 1 , tbstyle4);
						row.Cells.Add			( inParam.DataType , 1 , tbstyle4);
						row.Cells.Add			( inParam.Documentation , 1 , tbstyle4);
						functionTable.Rows.Add	(row);			
					}
				}
				if (outParams != null)
				{//OutParams
					row						=	new Row	(functionTable , tbstyle3);
					row.Cells.Add			("Out" , 3 , tbstyle3);
					functionTable.Rows.Add	(row);			
					foreach (FunctionParams outParam in outParams)
					{
						row						=	new Row	(functionTable , tbstyle3);
						row.Cells.Add			( outParam.FriendlyName , 1 , tbstyle4);
						row.Cells.Add			( outParam.DataType , 1 , tbstyle4);
						row.Cells.Add			( outParam.Documentation , 1 , tbstyle4);
						functionTable.Rows.Add	(row);			
					}
				}
				if (inoutParams  != null)
				{//InOutParams
					row						=	new Row	(functionTable , tbstyle3);
					row.Cells.Add			("InOut" , 3 , tbstyle3);
					functionTable.Rows.Add	(row);			
					foreach (FunctionParams inoutparam in inoutParams)
					{
						row						=	new Row	(functionTable , tbstyle3);
						row.Cells.Add			( inoutparam.FriendlyName  , 1 , tbstyle4);
						row.Cells.Add			( inoutparam.DataType , 1 , tbstyle4);
						row.Cells.Add			( inoutparam.Documentation , 1 , tbstyle4);
						functionTable.Rows.Add	(row);			
					}
				}
				// If every parameter was deselected, the table has no rows and DrawTables draws
				// nothing.
				currentY				= DrawTables    (    _document						,   
                                                              ref page						,			
                                                                functionTable					, 
                                                                currentY						);
			}

			// Only custom functions have internal functions and mappings; a plain reflected
			// function returns right after its parameter table.
			if (Function is CustomFunction)
			{
				CustomFunction customFunction	=	Function as CustomFunction;

				// Internal Functions
				if (customFunction.ReflectedFunctions.Count > 0)
				{
					_textArea = new TextArea	( page.Width - _LeftRightBorderWidth , 60		);
					_textArea.NewPara			(	TextAlignment.Center					);
					_textArea.AddContent		( " "				, txtstyle2					);
					_textArea.NewPara			(	TextAlignment.Center					);
					_textArea.AddContent		( " "				, txtstyle2					);
					_textArea.NewPara			(	TextAlignment.Center					);
					_textArea.AddContent		( "Internal Functions"	, txtstyle6					);
					_textArea.NewPara			(	TextAlignment.Center					);
					_textArea.AddContent		( " "					, txtstyle5					);
                    currentY = DrawTextAreas    (_document          , 
                                                ref page            ,
                                                _textArea           , 
                                                currentY                                        );

					// Each internal function is drawn recursively with IsInteralFunction set to
					// true, which adds the bullet prefix. It shares currentY and the page
					// reference, so the flow continues where the previous block ended.
					foreach ( ReflectedFunction reflectedFunction in customFunction.ReflectedFunctions)
					{
						currentY = AddFunctionToList(_document, ref page, _textArea, Module, reflectedFunction, true /*IsInternalFunction*/ , currentY); // Function Name , Description 
						_textArea = new TextArea	( page.Width - _LeftRightBorderWidth		, 20						);
						_textArea.NewPara			(							TextAlignment.Center);
						_textArea.AddContent		( " " , txtstyle2												);
                        currentY = DrawTextAreas    (_document          ,
                                                    ref page            ,
                                                    _textArea           , 
                                                    currentY                                                             );
					}
				}				

				// Maping items
				if ( customFunction.Mappings.Count > 0 )
				{
					_textArea = new TextArea	( page.Width - _LeftRightBorderWidth		, 40					);
					_textArea.NewPara			(								TextAlignment.Center			);
					_textArea.AddContent		(	" "						, txtstyle2							);
					_textArea.NewPara			(								TextAlignment.Center			);
					_textArea.AddContent		(	"Mappings"				, txtstyle6							);
					_textArea.NewPara			(								TextAlignment.Center			);
					_textArea.AddContent		(	" "						, txtstyle5							);
                    currentY = DrawTextAreas    (_document          ,
                                                ref page            ,
                                                _textArea           , 
                                                currentY                                                        );

					// Mapping table of four columns, each a quarter of the page minus 10. The
					// first row is a header, so the Rows.Count > 1 check below draws the table
					// only when at least one mapping row follows it.
					functionTable						=	new Table	(tbstyle3);
					functionTable.CellPadding			=	4;
					functionTable.Columns.Add			(page.Width/4F - 10);
					functionTable.Columns.Add			(page.Width/4F - 10);					
					functionTable.Columns.Add			(page.Width/4F - 10);					
					functionTable.Columns.Add			(page.Width/4F - 10);					
				
					Row row								=	new Row	(functionTable , tbstyle1);
					row.Cells.Add						("Function");
					row.Cells.Add						("Parameter");
					row.Cells.Add						("To Function");
					row.Cells.Add						("To Parameter");
					functionTable.Rows.Add				(row);			
				
					foreach (Mapping mapping in customFunction.Mappings)
					{
						row								=	new Row	(functionTable , tbstyle4);
						row.Cells.Add					(mapping.FromFunction.FunctionName);
						// A mapping end that names a field inside a parameter is shown as
						// Parameter.Field; otherwise only the parameter name is shown.
						row.Cells.Add					((mapping.FromFunction.FieldName == null) ? 
														mapping.FromFunction.ParameterName : 
														mapping.FromFunction.ParameterName + "." + mapping.FromFunction.FieldName);
						row.Cells.Add					(mapping.ToFunction.FunctionName);
						row.Cells.Add					((mapping.ToFunction.FieldName == null) ? 
														mapping.ToFunction.ParameterName : 
														mapping.ToFunction.ParameterName + "." + mapping.ToFunction.FieldName);
						functionTable.Rows.Add			(row);			
					}

					if (functionTable.Rows.Count > 1)	currentY	= DrawTables	                ( _document					    , 
                                                                                                    ref page                        ,
                                                                                                    functionTable				    ,
                                                                                                    currentY							);
				}
			}
			return currentY;
		}

        /// <summary>
        /// Draws a text area from currentY down to a fixed bottom limit of 775 and returns the next
        /// y. A null return from DrawTextArea counts as fully drawn and advances y by the area's
        /// height. Otherwise the returned remainder moves to a newly added page starting at y=75.
        /// For example, at currentY 700 only 75 points remain: a 50-point area ends at 750, while a
        /// 120-point area is split and its remainder continues on the next page.
        /// </summary>
        private float DrawTextAreas(Document _document , ref Page page , TextArea _textarea , float currentY)
        {
            if (_textarea != null)
            {
                float height = _textarea.Height;
                float rest		= 775F - currentY;
                while (_textarea != null)
                {
                    // The page is null either because the caller passed null or because the
                    // previous iteration overflowed. The new page is appended so that it is
                    // written out and counted in the footers.
                    if (page == null)
                    {
                        page = new Page(dbAutoTrack.PDFWriter.PageSize.A4);
                        _document.Pages.Add(page);
                    }
                    PDFGraphics g		=	page.Graphics;
                    // The height is read again before each draw, so after a split it is the
                    // remaining part's height that gets added to the restart position of 75.
                    height		=	_textarea.Height;
                    rest		=	775F - currentY;
                    _textarea	=	g.DrawTextArea(_LeftRightBorderWidth /2F , currentY , rest , _textarea);
                    if (_textarea == null)
                    {
                        currentY	=		currentY + height;
                    }
                    else
                    {
                        currentY	=		75;
                        // Setting the page to null makes the next iteration add a page. Because
                        // the parameter is by reference, the caller carries on from the last page
                        // used when the loop ends.
                        page		=		null;
                    }
                }
            }			
            return currentY;
        }
        
        /// <summary>
        /// Same paging scheme as DrawTextAreas, but for tables drawn at x=20, with the same bottom
        /// limit of 775 and restart at 75. It also sets cell padding to 4 on every table it
        /// receives, and skips a table with no rows without changing y.
        /// </summary>
        private float DrawTables(Document _document , ref Page page , Table tbl , float currentY)
        {
            tbl.CellPadding	=		4;
            if (tbl.Rows.Count > 0)
            {
                float height = tbl.Height;
                float rest		=		775F - currentY;
                while (tbl != null)
                {
                    if (page == null)
                    {
                        page = new Page(dbAutoTrack.PDFWriter.PageSize.A4);
                        _document.Pages.Add(page);
                    }
                    PDFGraphics g = page.Graphics;
                    height		=		tbl.Height;
                    rest		=		775F - currentY;
                    tbl			=		g.DrawTable(20   , currentY , rest , tbl		);
                    if (tbl == null)
                    {
                        currentY	=		currentY + height;
                    }
                    else
                    {
                        currentY	=		75;
                        page		=		null;
                    }
                }
            }
            return currentY;
        }

        private void SetHeaderFooter(Document _document)
        {
            int pagecount = _document.Pages.Count;
            PDFGraphics g = null;
            Page p = null;
            // Starts at index 1, so the cover page gets no header or footer, while page numbers
            // stay 1-based. With five pages, pages two to five read Page 2 of 5 through Page 5 of
            // 5.
            for (int c = 1; c < pagecount; c++)
            {
                //Go and get the graphics for the page
                p = _document.Pages[c];
                g = p.Graphics;
                //Add header and footer
                this.AddPageHeader(g, p.Width);
                this.AddPageFooter(g, c + 1, pagecount, p.Width);
            }
        }

        /// <summary>
        /// Draws a rule along y=50 from x=25 to 570. Above it, at y=40, a 9-point bold title is
        /// centred on the page width using the text width measured with its font.
        /// </summary>
        private void AddPageHeader(PDFGraphics graphics , float pageWidth)
        {
            //Build up the page header.
            PDFFont headerFont = new PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Bold);		
            string headerString = "K2 connect";
            float headerSize = 9;
            float stringWidth = headerFont.GetTextWidth(headerString, headerSize);
            graphics.DrawLine(25F, 50F, 570F, 50F, 1F, LineStyle.Solid, PDFColor.Black);
            graphics.DrawString(pageWidth/2F - stringWidth/2F, 40F, headerString, PDFColor.Black, headerFont, headerSize);
        }
        /// <summary>
        /// Draws a rule at y=792 with two centred 8-point italic lines below it: a notice carrying
        /// the current year at y=817 and the page counter at y=832. Content placed by the draw
        /// helpers stops at 775, above this rule.
        /// </summary>
        private void AddPageFooter(PDFGraphics graphics , int pageno , int pagecount , float pageWidth)
        {
            //Build up the page footer
            float _footerFontSize = 8;
            string _footerString = "Page " + pageno.ToString() + " of " + pagecount.ToString();
            string _footerString1 = string.Format("This Document was created by K2 connect (c) {0}" , DateTime.Now.Year);
            PDFFont _footerFont = new PDFFont(StandardFonts.Times_Roman, System.Drawing.FontStyle.Italic);
            graphics.DrawLine(25F, 792F, 570F, 792F, 1F, LineStyle.Solid, PDFColor.Black);
            graphics.DrawString(	pageWidth/2F - _footerFont.GetTextWidth(_footerString1, _footerFontSize)	/2F, 
                                    817F																		, 
                                    _footerString1																, 
                                    PDFColor.Black													,	 
                                    _footerFont																, 
                                    _footerFontSize																);
            graphics.DrawString(	pageWidth/2F - _footerFont.GetTextWidth(_footerString, _footerFontSize)	/2F, 
                                    832F																		, 
                                    _footerString																, 
                                    PDFColor.Black													,	 
                                    _footerFont																, 
                                    _footerFontSize																);
            
        }
	}
}
