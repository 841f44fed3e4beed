/*
 * Runs the configuration step of setup and shows its progress. When the panel is activated it
 * locks the host wizard's buttons and starts a ConfigurationWorker. It then reflects the worker's
 * events in a three-column grid, two progress bars and a status label. Worker events may come from
 * another thread, so the handlers hand control-touching work to the UI thread through Invoke. Load
 * localizes the text and builds the grid columns. The worker adds one row per component, then
 * updates that row's icon and status by index. On completion both bars are filled, and Next either
 * shows a configuration check dialog or advances the wizard.
 */
#region Using directives

using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.Panels;
using SourceCode.SetupManager.Properties;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

#endregion

namespace SourceCode.SetupManager.UI.Panels
{
    public partial class ConfigProgressPanel : ContentBasePanel
    {
        /// <summary>
        /// Grid font created in LocalizePanel and read by PrepareListView, so it must exist before
        /// the columns are built.
        /// </summary>
        private Font _fnt;
        /// <summary>
        /// Created once in the constructor; all its events are subscribed before ActivatePanel
        /// starts it.
        /// </summary>
        private ConfigurationWorker _worker;

        #region Constructor, Dispose

        public ConfigProgressPanel()
        {
            InitializeComponent();
            // Wiring the worker at construction guarantees every handler is attached before DoWork
            // can raise events.
            InitializeWorker();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose( );
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clears the host's cancel, back and next flags and disables the matching buttons, so the
        /// user cannot leave while configuration runs.
        /// </summary>
        public override void ActivatePanel()
        {
            (ParentForm as Main).CanCancelApp = false;
            (ParentForm as Main).CanNavigateBack = false;
            (ParentForm as Main).CanNavigateNext = false;

            (ParentForm as Main).btnNext.Enabled = false;
            (ParentForm as Main).btnCancel.Enabled = false;
            (ParentForm as Main).btnBack.Enabled = false;

            base.ActivatePanel( );

            // The tooltip is emptied and switched off until the first progress message; ShowInfo
            // turns it back on.
            _toolTipCompInfo.SetToolTip( lblComponentInfo, string.Empty );
            _toolTipCompInfo.Active = false;

            // Starting the worker is the last step, after the panel and tooltip are reset.
            _worker.DoWork( );
        }

        /// <summary>
        /// Only the cancel flag is restored here; the navigation flags set in ActivatePanel are not
        /// touched.
        /// </summary>
        public override void PanelDeActivate()
        {
            (ParentForm as Main).CanCancelApp = true;
            base.PanelDeActivate( );
        }

        private delegate void UpdateMsgDelegate( string message );
        /// <summary>
        /// Writes the message to the trace before checking the thread. A message that arrives off
        /// the UI thread is therefore traced once there and again after marshalling.
        /// </summary>
        private void ShowInfo( string message )
        {
            SC_Trace.Write( "Update progress: {0}", message );
            if ( lblComponentInfo.InvokeRequired )
            {
                lblComponentInfo.Invoke( new UpdateMsgDelegate( ShowInfo ), new object[] { message } );
                return;
            }

            if ( !_toolTipCompInfo.Active )
            {
                _toolTipCompInfo.Active = true;
            }

            // The label trims the text and cuts it with an ellipsis. The tooltip keeps the full
            // untrimmed message, so long text can still be read on hover.
            lblComponentInfo.Text = message.Trim( );
            lblComponent.Refresh( );
            _toolTipCompInfo.SetToolTip( lblComponentInfo, message );

        }

        /// <summary>
        /// A negative iProg resets the component bar to the range 0..iTotal. Any other value sets
        /// the position to iTick, capped at PositionMax. For example, with iTotal 50 and iTick 70
        /// the bar shows 50. Apart from its sign, iProg is not used.
        /// </summary>
        private void UpdateProg( int iProg, int iTotal, int iTick )
        {
            if (iProg < 0)
            {
                ComponentProgress.PositionMin = 0;
                ComponentProgress.PositionMax = iTotal;
                ComponentProgress.Position = 0;
            }
            else
            {
                ComponentProgress.Position = iTick <= ComponentProgress.PositionMax ? iTick : ComponentProgress.PositionMax;
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Applies the FONTTYPE family to the labels while keeping each label's own size and style.
        /// It also sets the help fields and builds the 9.75 point grid font.
        /// </summary>
        protected override void LocalizePanel()
        {
            string fontType = Global.GetString( "FONTTYPE" );
            lblInfo.Font = new Font( fontType, lblInfo.Font.Size, lblInfo.Font.Style );
            lblInfo.Text = Global.GetString( "PROGRESS_INFO" );
            lblHeading.Font = new Font( fontType, lblHeading.Font.Size, lblHeading.Font.Style );
            lblHeading.Text = Global.GetString( "PROGRESS_HEADING" );

            lblStatus.Text = Global.GetString( "PROGRESS_STATUS" );
            lblComponent.Text = Global.GetString( "PROGRESS_COMPONENT_PROGRESS" );
            lblOverall.Text = Global.GetString( "PROGRESS_TOTAL_PROGRESS" );

            _helpIndex = "0715";
            _helpTopic = Global.GetString( "PROGRESS_CONFIG_HELP" );
            _fnt = new Font( fontType, 9.75f );

            // Normally does nothing, because the designer already creates TotalProgress.
            EnsureProgressBars( );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// On the UI thread the row is added and the grid refreshed. From another thread only
        /// AddLine is invoked, without the extra Refresh.
        /// </summary>
        private void _worker_AddComponentEvent( string sName, string sValue, int iRef )
        {
            if ( InvokeRequired )
            {
                Invoke( new AddComponentEventHandler( AddLine ), new object[] { sName, sValue, iRef } );
            }
            else
            {
                AddLine( sName, sValue, iRef );
                lstInfo.Refresh( );
            }
        }

        /// <summary>
        /// Started and finished events share UpdateListView; args.Started decides whether the row
        /// shows the in-progress icon.
        /// </summary>
        private void _worker_ComponentProcessingFinished( ConfigComponentEventHandlerArgs args )
        {
            if ( InvokeRequired )
            {
                Invoke( new UpdateListViewDelegate( UpdateListView ), new object[] { args.Index, args.Action, args.Started, args.Successful, args.HasWarning, args.HasError } );
            }
            else
            {
                UpdateListView( args.Index, args.Action, args.Started, args.Successful, args.HasWarning, args.HasError );
            }
        }

        /// <summary>
        /// Same marshalling as the finished handler; the argument values alone tell the two cases
        /// apart.
        /// </summary>
        private void _worker_ComponentProcessingStarted( ConfigComponentEventHandlerArgs args )
        {
            if ( InvokeRequired )
            {
                Invoke( new UpdateListViewDelegate( UpdateListView ), new object[] { args.Index, args.Action, args.Started, args.Successful, args.HasWarning, args.HasError } );
            }
            else
            {
                UpdateListView( args.Index, args.Action, args.Started, args.Successful, args.HasWarning, args.HasError );
            }
        }

        /// <summary>
        /// ShowInfo does its own thread marshalling, so no check is needed here.
        /// </summary>
        private void _worker_ProgressMessageUpdateEvent( string message )
        {
            ShowInfo( message );
        }

        /// <summary>
        /// The range ends one step past max. For example, max 10 gives 0..11, so increments adding
        /// up to 10 leave the bar one step short until the finish handler fills it.
        /// </summary>
        private void _worker_TotalProgressSetEvent( int max )
        {
            if ( InvokeRequired )
            {
                Invoke( new ProgressSetEventHandler( _worker_TotalProgressSetEvent ), new object[] { max } );
                return;
            }
            TotalProgress.PositionMin = 0;
            TotalProgress.PositionMax = max + 1;
            TotalProgress.Position = 0;
        }

        /// <summary>
        /// Adds the increment to the current position with no cap in this method.
        /// </summary>
        private void _worker_TotalProgressUpdateEvent( ProgressUpdateEventHandlerArgs args )
        {
            if ( InvokeRequired )
            {
                Invoke( new ProgressUpdateEventHandler( _worker_TotalProgressUpdateEvent ), new object[] { args } );
                return;
            }
            TotalProgress.Position += args.Increment;
        }

        private void _worker_UpdateComponentProgressEvent( int iProg, int iTotal, int iTick )
        {
            if ( InvokeRequired )
            {
                Invoke( new UpdateComponentProgressEventHandler( _worker_UpdateComponentProgressEvent ), new object[] { iProg, iTotal, iTick } );
                return;
            }
            UpdateProg( iProg, iTotal, iTick );
        }

        /// <summary>
        /// Always calls Invoke, even without an InvokeRequired check, to fill both bars. The
        /// half-second sleep then runs on the calling thread, so the full bars stay visible before
        /// Next switches panels.
        /// </summary>
        private void _worker_WorkerProcessFinishedEvent()
        {
            Invoke( new MethodInvoker( delegate
            {
                TotalProgress.Position = TotalProgress.PositionMax;
                ComponentProgress.Position = ComponentProgress.PositionMax;
            } ) );

            Thread.Sleep( 500 );
            
            Next( );
        }

        /// <summary>
        /// Appends a row holding a wait icon, the name and the value, then embeds a PictureBox and
        /// two Labels into cells 0, 1 and 2 of that row. The row index is Rows.Count - 1 right
        /// after the add. UpdateListView later finds rows by position, so rows must be added in the
        /// order the worker numbers them.
        /// </summary>
        private void AddLine( string sName, string sValue, int iRef )
        {
            Font fnt;
            DataGridViewRow dRow = new DataGridViewRow( );
            PictureBox pictBox = new PictureBox( );
            Label nameLab = new Label( );
            Label valueLab = new Label( );

            // Builds a new font per row with the same family and size as _fnt.
            fnt = new Font( Global.GetString( "FONTTYPE" ), 9.75f );
            nameLab.Font = fnt;
            valueLab.Font = fnt;

            nameLab.Text = sName;
            valueLab.Text = sValue;
            Image pic = Resources.waitCircle;
            pictBox.Image = pic;

            dRow.CreateCells( lstInfo, pic, nameLab.Text, valueLab.Text );
            dRow.Height = 18;
            lstInfo.Rows.Add( dRow );

            // iRef is passed only for the picture cell; the label cells pass 0.
            lstInfo.AddEmbeddedControl( pictBox, 0, lstInfo.Rows.Count - 1, iRef, nameLab, null, null, null, false );
            lstInfo.AddEmbeddedControl( nameLab, 1, lstInfo.Rows.Count - 1, 0, nameLab, null, null, null, false );
            lstInfo.AddEmbeddedControl( valueLab, 2, lstInfo.Rows.Count - 1, 0, valueLab, null, null, null, false );
        }

        private void BuildListView()
        {
            PrepareListView( );
        }

        /// <summary>
        /// Recreates the total bar with its own colours and layout only when the field is null,
        /// then brings it to the front of the z-order.
        /// </summary>
        private void EnsureProgressBars()
        {
            if ( TotalProgress == null )
            {
                TotalProgress = new XpProgressBar
				{
					ColorBackGround = Color.White,
					ColorBarBorder = Color.FromArgb( 100, 170, 100 ),
					ColorBarCenter = Color.DarkGreen,
					ColorText = Color.Black,
					Location = new Point( 136, 288 ),
					Margin = new Padding( 0 ),
					Name = "TotalProgress",
					Position = 0,
					PositionMax = 100,
					PositionMin = 0,
					ShadowColor = Color.Black,
					ShadowX = 0,
					ShadowY = 0,
					Size = new Size( 390, 19 ),
					SteepDistance = 0,
					SteepWidth = 1,
					TabIndex = 38
				};
                Controls.Add( TotalProgress);
                Controls.SetChildIndex( TotalProgress, 0 );
            }
        }

        /// <summary>
        /// The worker takes its execution path from the scenario handler. RunningProcsDelegate lets
        /// the worker ask this panel to show a message box.
        /// </summary>
        private void InitializeWorker()
        {
            _worker = new ConfigurationWorker(Global.ScenarioHandler.ExecutionPath);
            _worker.ComponentProcessingStarted += new ConfigComponentEventHandler( _worker_ComponentProcessingStarted );
            _worker.ComponentProcessingFinished += new ConfigComponentEventHandler( _worker_ComponentProcessingFinished );
            _worker.AddComponentEvent += new AddComponentEventHandler( _worker_AddComponentEvent );
            _worker.WorkerProcessFinishedEvent += new WorkerProcessFinishedEventHandler( _worker_WorkerProcessFinishedEvent );
            _worker.UpdateComponentProgressEvent += new UpdateComponentProgressEventHandler( _worker_UpdateComponentProgressEvent );
            _worker.TotalProgressSetEvent += new ProgressSetEventHandler( _worker_TotalProgressSetEvent );
            _worker.TotalProgressUpdateEvent += new ProgressUpdateEventHandler( _worker_TotalProgressUpdateEvent );
            _worker.ProgressMessageUpdateEvent += new ProgressMessageUpdateEventHandler( _worker_ProgressMessageUpdateEvent );

            _worker.RunningProcsDelegate = new RunningProcsDelegate(ShowMessageBox);
        }

        private delegate void NextPanelDelegate();
        /// <summary>
        /// Marshals itself to the UI thread. If configuration checks have not passed, it looks for
        /// any installed component flagged ShowTool. AutoUI overrides that and skips the tool. The
        /// ConfigCheck dialog opens only when the database connection check succeeds.
        /// </summary>
        private void Next()
        {
            if ( InvokeRequired )
            {
                Invoke( new NextPanelDelegate( Next ) );
            }
            else
            {
                bool bShowTool = false;
                if (!Global.bConfigChekPass)
                {
                    bool bSF = false;
                    foreach (SC_Component comp in Global.ProductConfig.Components)
                    {
                        if (comp.ComponentInstalled && comp.ShowTool)
                        {
                            bSF = true;
                            break;
                        }
                    }
                    if (Global.AutoUI)
                    {
                        bSF = false;
                    }
                    if (bSF)
                    {
                        if (Config.CheckDBConnection())
                        {
                            bShowTool = true;
                            ConfigCheck dlgTool = new ConfigCheck(false);
                            dlgTool.Top = Top;
                            dlgTool.Left = dlgTool.Left;
                            // The panel is deactivated and the host hidden and moved to the next
                            // panel before the modal dialog opens.
                            this.PanelDeActivate();
                            (ParentForm as Main).Hide();
                            (ParentForm as Main).JumpToPanel((ParentForm as Main)._activePanelIndex, (ParentForm as Main)._activePanelIndex + 1);
                            // ShowDialog blocks until the dialog closes. The pass flag is then set
                            // and the host is shown again at the dialog's position.
                            dlgTool.ShowDialog();

                            Global.bConfigChekPass = true;

                            (ParentForm as Main).Show();
                            (ParentForm as Main).Top = dlgTool.Top;
                            (ParentForm as Main).Left = dlgTool.Left;
                        }
                        else
                        {
                            SC_Trace.Write("Unable to connect to database, skipping tool.");
                        }
                    }
                    else
                    {
                        SC_Trace.Write("No component flagged to show tool.");
                    }
                }
                else
                {
                    SC_Trace.Write("All config checks passed, skipping analysis tool.");
                }

                // Reached whenever the tool was not shown, including after a failed database
                // check; the wizard advances directly.
                if (!bShowTool)
                {
                    (ParentForm as Main).JumpToPanel((ParentForm as Main)._activePanelIndex, (ParentForm as Main)._activePanelIndex + 1);
                    (ParentForm as Main).Show();
                    this.PanelDeActivate();
                }
            }
        }

        /// <summary>
        /// Clears existing columns first, so a repeated call does not duplicate them. The column
        /// order (image 20 wide, name 289, status 180) must match the cell order used in AddLine
        /// and the cell casts in UpdateListView.
        /// </summary>
        private void PrepareListView()
        {
            lstInfo.Columns.Clear( );
            lstInfo.Font = _fnt;

            var col1 = DetailList.CreateFixedWidthColumn(
                string.Empty,
                DetailList.DataGridViewColumnTypes.Image,
                20 );

            var col2 = DetailList.CreateColumn(
                Global.GetString("PROGRESS_COL_NAME"),
                DetailList.DataGridViewColumnTypes.Text,
                289,
                false,
                false,
                false );

            var col3 = DetailList.CreateLastColumn(
                Global.GetString("PROGRESS_COL_STATUS"),
                DetailList.DataGridViewColumnTypes.Text,
                180 );

            lstInfo.Columns.AddRange( new DataGridViewColumn[] { col1, col2, col3 } );

        }

        private void ProgressPanel_Load( object sender, EventArgs e )
        {
            // LocalizePanel must run before BuildListView because it creates _fnt, the font
            // PrepareListView assigns. DoEvents lets pending messages run in between.
            LocalizePanel( );
            Application.DoEvents( );

            BuildListView( );
        }

        /// <summary>
        /// Shows a modal OK box whose text is the localized running-service message followed by the
        /// process text from the worker.
        /// </summary>
        private void ShowMessageBox(string sProcessMessage)
        {
            if ( InvokeRequired )
            {
                Invoke(new RunningProcsDelegate(ShowMessageBox), new object[] { sProcessMessage });
                return;
            }
            Global.MsgBox(ParentForm, Global.Language.GetVariable("CONFIG_SERVICERUNNING_HEADING"), 
                                    Global.Language.GetVariable("CONFIG_SERVICERUNNING") + " " + sProcessMessage, System.Windows.Forms.MessageBoxButtons.OK);
        }

        private delegate void UpdateListViewDelegate( int iItem, string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError );
        /// <summary>
        /// Chooses the icon by priority: started, then success, then error, otherwise warning. For
        /// example, Started false, Successful false and HasError false shows the warning icon.
        /// </summary>
        private void UpdateListView( int iItem, string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError )
        {
            Image pic;
            if ( bCfg )
            {
                pic = Resources.Config16;
            }
            else if ( bSuccess )
            {
                pic = Resources.Approvesmall;
            }
            else if ( bError )
            {
                pic = Resources.Error16;
            }
            else
            {
                pic = Resources.Warning16;
            }


            // These casts depend on column 0 being an image column and column 2 a text column, as
            // PrepareListView creates them.
            DataGridViewImageCell imgCell = ( DataGridViewImageCell ) lstInfo.Rows[ iItem ].Cells[ 0 ];
            DataGridViewTextBoxCell txt1Cell = ( DataGridViewTextBoxCell ) lstInfo.Rows[ iItem ].Cells[ 2 ];

            // Scrolls so the updated row appears fifth from the top. For example, iItem 6 makes
            // row 2 the first visible row; rows 0 to 3 do not scroll.
            if ( iItem >= 4 )
            {
                lstInfo.FirstDisplayedScrollingRowIndex = iItem - 4;
            }

            txt1Cell.Style.ForeColor = Color.Black;
            txt1Cell.Value = sItem;

            imgCell.Value = pic;

            lstInfo.Refresh();
        }
        #endregion
    }
}
