/*
 * Shows a fixed-size, styled modal dialog in place of the Windows Forms message box and returns a
 * DialogResult. A constructor loads a Language object, either from Language.config with a language
 * code or from a named resource set of the entry assembly, and records the icon type. Show builds
 * the header, footer, separator lines, icon, title, message and buttons onto the instance's form,
 * then runs it with ShowDialog. A button click matches the button's caption against the localized
 * captions to set dRes and disposes the form, which ends ShowDialog so Show can return dRes.
 * Button painting reads one hover flag kept by the mouse enter and leave handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Reflection;

namespace SourceCode.Install.Common
{
    public class Message_Box
    {
        /// <summary>
        /// Static, so a language code set by any instance is seen by all of them; 1033 is the
        /// starting value.
        /// </summary>
        private static int iLanguage = 1033;
        /// <summary>
        /// Static and shared by every instance. Each Load call appends the seven button captions,
        /// so the list grows with every dialog built through those constructors.
        /// </summary>
        private static List<string> btnList = new List<string>();
        #region Enumeration
        public enum MB_TYPE
        {
            WARNING,
            QUESTION,
            ERROR,
            INFORMATION,
            CORRECT,
            SUCCESS
        }
        #endregion
        #region Mambers
        /// <summary>
        /// Caption source both for labelling buttons and, in MessageBoxButton_Click, for mapping a
        /// clicked caption back to a DialogResult. Both uses go through this same object.
        /// </summary>
        private Language _language;
        /// <summary>
        /// Starts as DialogResult.None, is set only by MessageBoxButton_Click, and is what Show
        /// returns.
        /// </summary>
        private DialogResult dRes;
        
        /// <summary>
        /// Created once per instance, filled by Show and disposed by the click handler.
        /// </summary>
        private Form fMsg = new Form();
        private Panel pHeader = new Panel();
        private Panel pFooter = new Panel();
        /// <summary>
        /// Caption colours that paint_Text uses for enabled and disabled buttons.
        /// </summary>
        private Color _enabledFontForeColor = Color.FromArgb(51, 63, 76);
        private Color _disabledFontForeColor = Color.Gray;
        private Image _buttonFocusImage;
        /// <summary>
        /// One flag for all buttons of the dialog. It is true while the pointer is over any of
        /// them, and the paint handler reads it to choose the hover look.
        /// </summary>
        private bool _onButton;
        private bool _focusButton;
        /// <summary>
        /// Icon choice. Constructors set it, and the Show overload that takes MB_TYPE overwrites it
        /// for this call and any later calls on the instance.
        /// </summary>
        private MB_TYPE mType = MB_TYPE.INFORMATION;
        #endregion

        #region Constructors

        /// <summary>
        /// Loads Language.config with code 1033 and leaves mType at INFORMATION. Unlike the other
        /// constructors, it adds nothing to btnList.
        /// </summary>
        public Message_Box()
        {
            Message_Box.iLanguage = 1033;
            _language = new Language("Language.config", iLanguage);
        }

        /// <summary>
        /// Reads captions from the named resource set instead of Language.config, and leaves the
        /// static language code unchanged.
        /// </summary>
        public Message_Box(string ResourceString)
        {
            Load(ResourceString, MB_TYPE.INFORMATION);
        }
        
        public Message_Box(int iLanguageCode)
        {
            Load(iLanguageCode, SourceCode.Install.Common.Message_Box.MB_TYPE.INFORMATION);
        }

        public Message_Box(int iLanguageCode, MB_TYPE mbType)
        {
            Load(iLanguageCode, mbType);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Overwrites the static code shared with other instances before building the Language
        /// object from Language.config.
        /// </summary>
        private void Load(int iLanguageCode, MB_TYPE mbType)
        {
            // Load language from file
            Message_Box.iLanguage = iLanguageCode;
            // Create new instance of Language Class
            _language = new Language("Language.config",iLanguage);
            // Set Message Type
            mType = mbType;

            btnList.Add(_language.GetVariable("BTN_ABORT"));
            btnList.Add(_language.GetVariable("BTN_CANCEL"));
            btnList.Add(_language.GetVariable("BTN_IGNORE"));
            btnList.Add(_language.GetVariable("BTN_NO"));
            btnList.Add(_language.GetVariable("BTN_OK"));
            btnList.Add(_language.GetVariable("BTN_RETRY"));
            btnList.Add(_language.GetVariable("BTN_YES"));
        }

        /// <summary>
        /// The resource base name is looked up in the entry assembly, so it must name a resource
        /// set built into the running executable.
        /// </summary>
        private void Load(string ResourceString, MB_TYPE mbType)
        {
#pragma warning disable 618
            // Used to load language file through user supplied resource name
            System.Resources.ResourceManager res = new System.Resources.ResourceManager(ResourceString, Assembly.GetEntryAssembly());
#pragma warning restore 618
            _language = new Language(res);

            mType = mbType;

            btnList.Add(_language.GetVariable("BTN_ABORT"));
            btnList.Add(_language.GetVariable("BTN_CANCEL"));
            btnList.Add(_language.GetVariable("BTN_IGNORE"));
            btnList.Add(_language.GetVariable("BTN_NO"));
            btnList.Add(_language.GetVariable("BTN_OK"));
            btnList.Add(_language.GetVariable("BTN_RETRY"));
            btnList.Add(_language.GetVariable("BTN_YES"));
        }

        /// <summary>
        /// Single OK button with an empty title.
        /// </summary>
        public System.Windows.Forms.DialogResult Show(string sMessage)
        {
            return Show(sMessage, string.Empty, MessageBoxButtons.OK);
        }

        public System.Windows.Forms.DialogResult Show(string sMessage, string sTitle)
        {
            return Show(sMessage, sTitle, MessageBoxButtons.OK);
        }

        public System.Windows.Forms.DialogResult Show(string sMessage, string sTitle, MessageBoxButtons mbButtons)
        {
            return Show(sMessage, sTitle, mbButtons, "Verdana");
        }

        public System.Windows.Forms.DialogResult Show(string sMessage, string sTitle, MessageBoxButtons mbButtons, string sFontFamily)
        {
            return Show(sMessage, sTitle, mbButtons, "Verdana", 1033);
        }

        /// <summary>
        /// Stores the type on the instance before showing, so it also applies to later Show calls
        /// that take no type.
        /// </summary>
        public System.Windows.Forms.DialogResult Show(string sMessage, string sTitle, MB_TYPE mbType)
        {
            mType = mbType;
            return Show(sMessage, sTitle, MessageBoxButtons.OK, "Verdana", 1033);
        }

        /// <summary>
        /// Controls are added to the instance's form on each call. The layout uses fixed pixel
        /// positions that assume the 351 by 215 client area set below.
        /// </summary>
        public System.Windows.Forms.DialogResult Show(string sMessage, string sTitle, MessageBoxButtons mbButtons, string sFontFamily, int iLanguageCode)
        {
          
            ImageList iList = new ImageList();
            // Picks the icon by mType. CORRECT and SUCCESS share one image, and a value with no
            // case adds no icon.
            switch (mType)
            {
                case MB_TYPE.CORRECT:
                    fMsg.Controls.Add(LoadPic(Properties.resources.Approve64));
                    break;

                case MB_TYPE.ERROR:
                    fMsg.Controls.Add(LoadPic(Properties.resources.Error64));
                    break;

                case MB_TYPE.INFORMATION:
                    fMsg.Controls.Add(LoadPic(Properties.resources.Info64));
                    break;

                case MB_TYPE.QUESTION:
                    fMsg.Controls.Add(LoadPic(Properties.resources.InfoQuestion64));
                    break;

                case MB_TYPE.WARNING:
                    fMsg.Controls.Add(LoadPic(Properties.resources.Warning64x64));
                    break;

                case MB_TYPE.SUCCESS:
                    fMsg.Controls.Add(LoadPic(Properties.resources.Approve64));
                    break;

                default:
                    break;
            }

            fMsg.Width = 353;
            fMsg.Height = 217;
            fMsg.BackgroundImage = null;
            fMsg.BackColor = Color.FromArgb(249, 250, 248);
            fMsg.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            fMsg.StartPosition = FormStartPosition.CenterScreen;
            fMsg.ControlBox = false;

            fMsg.AutoSizeMode = AutoSizeMode.GrowOnly;
           
            // With AutoScaleMode None the fixed pixel layout is not rescaled. Minimum and maximum
            // size are equal, so the sizable tool window cannot actually be resized.
            fMsg.AutoScaleMode = AutoScaleMode.None;
            fMsg.ClientSize = new Size(351, 215);
            fMsg.MaximumSize = new Size(369, 233);
            fMsg.MinimumSize = new Size(369, 233);
            fMsg.SizeGripStyle = SizeGripStyle.Hide;

            pHeader.BackColor = Color.FromArgb(232, 239, 229);
            pHeader.MaximumSize = new Size(386, 56);
            pHeader.MinimumSize = new Size(386, 56);
            // Placed at -17, -16 so its 386-pixel width covers the 369-pixel form, with the edges
            // clipped. Being 56 high from -16, its visible part ends at y 40, exactly where the
            // first separator line is drawn.
            pHeader.Location = new Point(-17, -16);
            fMsg.Controls.Add(pHeader);

            pFooter.BackColor = Color.FromArgb(232, 239, 229);
            pFooter.MaximumSize = new Size(386, 45);
            pFooter.MinimumSize = new Size(386, 45);
            // The footer starts at y 175, one pixel below the second separator at 174, and holds
            // every button.
            pFooter.Location = new Point(0, 175);
            pFooter.SendToBack();
            fMsg.Controls.Add(pFooter);

            Panel bottom = new Panel();
            bottom.BackColor = Color.FromArgb(108, 125, 142);
            bottom.MaximumSize = new Size(597, 1);
            bottom.MinimumSize = new Size(597, 1);
            bottom.Location = new Point(0, 40);
            fMsg.Controls.Add(bottom);

            Panel bottom1 = new Panel();
            bottom1.BackColor = Color.FromArgb(108, 125, 142);
            bottom1.MaximumSize = new Size(597, 1);
            bottom1.MinimumSize = new Size(597, 1);
            bottom1.Location = new Point(0, 174);
            fMsg.Controls.Add(bottom1);

            Label lbl = new Label();
            lbl.BackColor = Color.Transparent;
            lbl.ForeColor = Color.FromArgb(51, 63, 76);
            lbl.Font = new Font("Verdana", 9, FontStyle.Bold);
            // These coordinates are relative to the header panel, whose origin sits at -17, -16 on
            // the form. The title therefore appears at about x 3, y 9 on the form.
            lbl.Top = 25;
            lbl.Left = 20;
            lbl.MaximumSize = new Size(330, 22);
            lbl.MinimumSize = new Size(330, 22);
            lbl.Text = sTitle;
            pHeader.Controls.Add(lbl);

            Label lblMessage = new Label();
            lblMessage.BackColor = Color.Transparent;
            lblMessage.Font = new Font("Verdana", 9.25f, FontStyle.Regular);
            lblMessage.Top = 45;
            // Starts at x 78, right of the icon that spans x 16 to 64. Its fixed 265 by 120 box
            // wraps long text and clips whatever does not fit.
            lblMessage.Left = 78;
            lblMessage.MaximumSize = new Size(265, 120);
            lblMessage.MinimumSize = new Size(265, 120);
            lblMessage.Text = sMessage;
            fMsg.Controls.Add(lblMessage);

            // Button positions are relative to the footer, and the third argument to _button is
            // the top. Two-button layouts put 76-pixel buttons at 191 and 272, which leaves a
            // 5-pixel gap and ends at x 348 inside the 351-pixel client width. sType is null in
            // every case, so no position-based hover images are attached.
            switch (mbButtons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    Button nABRIbut = _button(76, 29, 5, 117, null, sFontFamily);//Abort
                    nABRIbut.Text = _language.GetVariable("BTN_ABORT");
                    pFooter.Controls.Add(nABRIbut);

                    Button nABRIbut1 = _button(73, 29, 5, 194, null, sFontFamily);//Retry
                    nABRIbut1.Text = _language.GetVariable("BTN_RETRY");
                    pFooter.Controls.Add(nABRIbut1);

                    Button nABRIbut2 = _button(76, 29, 5, 269, null, sFontFamily);//Ignore
                    nABRIbut2.Text = _language.GetVariable("BTN_IGNORE");
                    pFooter.Controls.Add(nABRIbut2);
                    break;

                case MessageBoxButtons.OK:
                    Button nOKbut = _button(79, 29, 5, 264, null, sFontFamily);//OKbtn
                    nOKbut.Text = _language.GetVariable("BTN_OK");
                    pFooter.Controls.Add(nOKbut);
                    break;

                case MessageBoxButtons.OKCancel:
                    Button nOKCancelbut = _button(76, 29, 5, 191, null, sFontFamily);//OK
                    nOKCancelbut.Text = _language.GetVariable("BTN_OK");
                    pFooter.Controls.Add(nOKCancelbut);

                    Button nOKCancelbut1 = _button(76, 29, 5, 272, null, sFontFamily);//Cancel
                    nOKCancelbut1.Text = _language.GetVariable("BTN_CANCEL");
                    pFooter.Controls.Add(nOKCancelbut1);
                    break;

                case MessageBoxButtons.RetryCancel:
                    Button nRetryOKbut = _button(76, 29, 5, 191, null, sFontFamily);//Retry
                    nRetryOKbut.Text = _language.GetVariable("BTN_RETRY");
                    pFooter.Controls.Add(nRetryOKbut);

                    Button nRetryOKbut1 = _button(76, 29, 5, 272, null, sFontFamily);//Cancel
                    nRetryOKbut1.Text = _language.GetVariable("BTN_CANCEL");
                    pFooter.Controls.Add(nRetryOKbut1);
                    break;

                case MessageBoxButtons.YesNo:
                    Button nyesnobut = _button(76, 29, 5, 191, null, sFontFamily);//Yes
                    nyesnobut.Text = _language.GetVariable("BTN_YES");
                    pFooter.Controls.Add(nyesnobut);

                    Button nyesnobut1 = _button(76, 29, 5, 272, null, sFontFamily);//No
                    nyesnobut1.Text = _language.GetVariable("BTN_NO");
                    pFooter.Controls.Add(nyesnobut1);
                    break;

                case MessageBoxButtons.YesNoCancel:
                    Button nYesNoCanceButtonAyes = _button(76, 29, 7,119, null, sFontFamily);//Yes
                    nYesNoCanceButtonAyes.Text = _language.GetVariable("BTN_YES");
                    pFooter.Controls.Add(nYesNoCanceButtonAyes);
                    
                    Button nYesNoCanceButtonAno = _button(73, 29, 7, 196, null, sFontFamily);//No
                    nYesNoCanceButtonAno.Text = _language.GetVariable("BTN_NO");
                    pFooter.Controls.Add(nYesNoCanceButtonAno);

                    Button nYesNoCanceButtonAc = _button(76, 29, 7, 270, null, sFontFamily);//Cancel
                    nYesNoCanceButtonAc.Text = _language.GetVariable("BTN_CANCEL");
                    pFooter.Controls.Add(nYesNoCanceButtonAc);
                    break;

            }
            
            // Keeps the dialog off the taskbar and above other windows while it is shown.
            fMsg.ShowInTaskbar = false;
            fMsg.BringToFront();
            fMsg.TopMost = true;
            // Blocks until the form goes away. If a button click closed it, the captured result is
            // returned; if it closes any other way, dRes keeps its previous value, which is None
            // on first use.
            fMsg.ShowDialog(); 
            return dRes;
        }

        /// <summary>
        /// Compares the clicked caption with each localized caption in turn, and every check runs,
        /// so if two captions were identical the last match wins. Example: a button showing the
        /// BTN_OK text sets DialogResult.OK. A caption that matches none leaves dRes unchanged.
        /// </summary>
        private void MessageBoxButton_Click(Object sender, EventArgs e)
        {
            //Get Object data
            Button b = (Button)sender;

            if (b.Text == _language.GetVariable("BTN_ABORT"))
            {
                dRes = DialogResult.Abort;
            }
            if (b.Text == _language.GetVariable("BTN_CANCEL"))
            {
                dRes = DialogResult.Cancel;
            }
            if (b.Text == _language.GetVariable("BTN_IGNORE"))
            {
                dRes = DialogResult.Ignore;
            }
            if (b.Text == _language.GetVariable("BTN_NO"))
            {
                dRes = DialogResult.No;
            }
            if (b.Text == _language.GetVariable("BTN_OK"))
            {
                dRes = DialogResult.OK;
            }
            if (b.Text == _language.GetVariable("BTN_RETRY"))
            {
                dRes = DialogResult.Retry;
            }
            if (b.Text == _language.GetVariable("BTN_YES"))
            {
                dRes = DialogResult.Yes;
            }
            //End now
            if (dRes != DialogResult.None)
            {
                // Disposing the modal form ends ShowDialog, which lets Show return the result.
                fMsg.Dispose();
            }
        }

        /// <summary>
        /// Shows the bitmap stretched into a 48 by 48 box at 16, 49, left of the message label.
        /// </summary>
        private PictureBox LoadPic(Bitmap str)
        {
            PictureBox pictureBox = new PictureBox();

            pictureBox.BackgroundImage = str;
            pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            pictureBox.BackColor = System.Drawing.Color.Transparent;
            pictureBox.Height = 48;
            pictureBox.Width = 48;
            pictureBox.Top = 49;
            pictureBox.Left = 16;
            pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;

            return pictureBox;
        }

        /// <summary>
        /// Builds a flat white button, wires the click, paint and hover-flag handlers, and adds it
        /// to the footer. The caller then sets the caption, which the click handler later relies on
        /// to identify the button.
        /// </summary>
        private System.Windows.Forms.Button _button(int iWidth, int iHeight, int iTop, int iLeft, string sType, string sFontFamily)
        {
            Button nOKbut = new Button();
            nOKbut.Width = iWidth;
            nOKbut.Height = 33;
            nOKbut.Top = iTop;
            nOKbut.Left = iLeft;
            nOKbut.Click += new EventHandler(MessageBoxButton_Click);
            nOKbut.Paint += new PaintEventHandler(_scButton_Paint);

            nOKbut.Font = new Font("Verdana", 10.00f, FontStyle.Regular);
            nOKbut.FlatStyle = FlatStyle.Flat;
            nOKbut.BackColor = Color.White;

            nOKbut.MouseEnter += new EventHandler(_Button_MouseEnter);
            nOKbut.MouseLeave += new EventHandler(_Button_MouseLeave);
            nOKbut.ForeColor = Color.FromArgb(51, 63, 76);
            nOKbut.Cursor = System.Windows.Forms.Cursors.Hand;
            _buttonFocusImage = null;

            // Transparent press and hover colours plus a zero border size leave the visible look
            // to the custom paint handler.
            nOKbut.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            nOKbut.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            nOKbut.FlatAppearance.BorderSize = 0;
            nOKbut.UseVisualStyleBackColor = false;
            nOKbut.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);

            pFooter.Controls.Add(nOKbut);
            // sType selects hover images by button position. Null or any other unlisted value
            // attaches none.
            switch (sType)
            {
                case "LEFT":
                    nOKbut.MouseEnter += new EventHandler(LeftButtomMouseIn);
                    nOKbut.MouseLeave += new EventHandler(LeftButtomMouseOut);
                    break;
                case "MIDDLE":
                    nOKbut.MouseEnter += new EventHandler(MiddleButtomMouseIn);
                    nOKbut.MouseLeave += new EventHandler(MiddletButtomMouseOut);
                    break;
                case "RIGHT":
                    nOKbut.MouseEnter += new EventHandler(RighttButtomMouseIn);
                    nOKbut.MouseLeave += new EventHandler(RightButtomMouseOut);
                    break;
                case "WHOLE":
                    nOKbut.MouseEnter += new EventHandler(WholeButtomMouseIn);
                    nOKbut.MouseLeave += new EventHandler(WholeButtomMouseOut);
                    break;
            }

            return nOKbut;
        }
        #region "Mouse Hover Events"

        private void LeftButtomMouseIn(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.left_but_high;
        }

        private void LeftButtomMouseOut(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.left_but;
        }

        private void RighttButtomMouseIn(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.right_but_high;
        }

        private void RightButtomMouseOut(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.right_but;
        }

        private void MiddleButtomMouseIn(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.middle_but_high;
        }

        private void MiddletButtomMouseOut(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.middle_but;
        }

        private void WholeButtomMouseIn(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.whole_but_high;
        }

        private void WholeButtomMouseOut(Object sender, EventArgs e)
        {
            ((Button)sender).BackgroundImage = Properties.resources.whole_but;
        }
        #endregion

        /// <summary>
        /// Draws a one-pixel grey-blue outline around the client area on every paint.
        /// </summary>
        private void paint_Border(PaintEventArgs e, Control c)
        {
            ControlPaint.DrawBorder(e.Graphics, c.ClientRectangle, System.Drawing.Color.FromArgb(108, 125, 142),
                              ButtonBorderStyle.Solid);
        }

        private void paint_HoverBorder(PaintEventArgs e, Control c)
        {
            ControlPaint.DrawBorder(e.Graphics, c.ClientRectangle, System.Drawing.Color.FromArgb(0, 113, 198),
                              ButtonBorderStyle.Solid);
        }

        private void _Button_MouseEnter(object sender, EventArgs e)
        {
            this._onButton = true;
        }

        private void _Button_MouseLeave(object sender, EventArgs e)
        {
            this._onButton = false;
        }

        /// <summary>
        /// Redraws the caption centred over the hover background, removing '&amp;' and drawing an
        /// underscore under the character that follows it. Any exception, or a failure to create a
        /// Graphics object, ends painting silently.
        /// </summary>
        private void paint_Text(PaintEventArgs e, Control c)
        {
            try
            {
                if (e == null)
                    return;
                if (e.Graphics == null)
                    return;
                Rectangle ClientRectangle = e.ClipRectangle;
                SizeF size = (SizeF)e.ClipRectangle.Size;
                Graphics newGraphics = null;
                try
                {
                    newGraphics = c.CreateGraphics();
                }
                catch
                {
                    return;
                }
                int Width = (int)newGraphics.MeasureString(c.Text, c.Font).Width;
                int Height = (int)newGraphics.MeasureString(c.Text, c.Font).Height;
                // Centres the measured text with small fixed nudges. For a 79 by 33 button with
                // text measuring 23 by 16, X is (79 - 23) / 2 + 3 = 31 and Y is (33 - 16) / 2 - 1
                // = 7.
                Point Position = new Point((c.Width - Width) / 2 + 3, (c.Height - Height) / 2 - 1);
                // The width of one space is the correction step used in the character walk below.
                int extraSpaces = (int)newGraphics.MeasureString(" ", c.Font).Width;
                Point underScoreLocation = new Point(Position.X, Position.Y);
                bool acceleratorFound = false;
                if (c.Text.Contains("&"))
                {
                    // Walks the caption up to the first '&'. Each non-space character advances the
                    // underscore by its measured width minus one space width; a space advances it
                    // by its full width. At '&', both the text and the underscore shift right by
                    // one space width and the walk stops. Example: for "&OK" the loop stops at
                    // once, and the underscore starts at the shifted text start, under the O.
                    foreach (char a in c.Text.ToCharArray())
                    {
                        Control newControl = new System.Windows.Forms.Control();
                        newControl.Font = c.Font;
                        newControl.Text = a.ToString();
                        Graphics gr = newControl.CreateGraphics();
                        int wid = (int)gr.MeasureString(newControl.Text, newControl.Font).Width;


                        if (a.Equals('&'))
                        {
                            Position.X = Position.X + extraSpaces;
                            underScoreLocation = new Point(underScoreLocation.X + extraSpaces, Position.Y);
                            acceleratorFound = true;
                            break;
                        }
                        if (newControl.Text != " ")
                        {
                            underScoreLocation.X = underScoreLocation.X + (int)gr.MeasureString(newControl.Text, newControl.Font).Width - extraSpaces;
                        }
                        else
                        {
                            underScoreLocation.X = underScoreLocation.X + (int)gr.MeasureString(newControl.Text, newControl.Font).Width;
                        }
                    }
                }

                // Text is drawn with every '&' removed; the enabled and disabled states differ
                // only in brush colour.
                if (c.Enabled)
                {
                    e.Graphics.DrawString(c.Text.Replace("&", string.Empty), c.Font, new SolidBrush(this._enabledFontForeColor), Position.X, Position.Y);
                    if (acceleratorFound)
                        e.Graphics.DrawString("_", c.Font, new SolidBrush(this._enabledFontForeColor), underScoreLocation);
                }
                else
                {
                    e.Graphics.DrawString(c.Text.Replace("&", string.Empty), c.Font, new SolidBrush(this._disabledFontForeColor), Position.X, Position.Y);
                    if (acceleratorFound)
                        e.Graphics.DrawString("_", c.Font, new SolidBrush(this._disabledFontForeColor), underScoreLocation);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills the whole button with light blue. It must run before the hover border and text
        /// because it covers whatever was drawn there earlier.
        /// </summary>
        private void paint_HoverBack(PaintEventArgs e, Control c)
        {
            Graphics graphics = e.Graphics;
            Rectangle rectangle = new Rectangle(0, 0, c.Width, c.Height);
            Brush brush = new SolidBrush(Color.FromArgb(206, 231, 247));
            graphics.FillRectangle(brush, rectangle);
            brush.Dispose();
        }
        #endregion

        #region "Paint Event"
        public Image ButtonFocusImage
        {
            get { return _buttonFocusImage; }
            set { _buttonFocusImage = value; }
        }

        /// <summary>
        /// Button has already drawn its own face and caption when Paint fires, so this handler
        /// draws on top. The normal border is drawn always. While the hover flag is set, the
        /// background, border and caption follow in that order, and the caption is redrawn because
        /// the fill hides the original.
        /// </summary>
        private void _scButton_Paint(object sender, PaintEventArgs e)
        {
            paint_Border(e, sender as Control);

            if (this._onButton)
            {
                paint_HoverBack(e, sender as Control);
                paint_HoverBorder(e, sender as Control);
                paint_Text(e, sender as Control);
            }

            if (this._focusButton)
            {
                paint_HoverBorder(e, sender as Control);
            }
        }
        #endregion

    }
}
