/*
 * Describes the quick access buttons for save, deploy, undo and redo, and routes their clicks to
 * the application manager. QAButton only carries each button's command string, label, tooltip,
 * image and enabled flag. ApplicationQAButtons fills its list once in the constructor. HandleEvent
 * then receives the clicked object, reads its CommandID and parses it into
 * ApplicationQAButtonsEnums to choose which manager method runs. The manager passed in must be set
 * before any click arrives, since each case calls it directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SourceCode.MelneLin
{
    public class QAButton
    {
        private string _text;
        private string _commandID;
        private Image _image;
        private string _toolTipBody;
        private string _toolTipTitle;
        private bool _enabled;

        /// <summary>
        /// The parameter order differs from the field order: command string first, then label,
        /// tooltip body, tooltip title, image and enabled flag.
        /// </summary>
        public QAButton(string CommandID, string Text, string ToolTipBody, string ToolTipTitle, Image Image,bool Enable)
        {
            _commandID = CommandID;
            _image = Image;
            _toolTipBody = ToolTipBody;
            _toolTipTitle = ToolTipTitle;
            _enabled = Enable;
            _text = Text;
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        
        
        public string CommandID
        {
            get { return _commandID; }
            set { _commandID = value; }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public string ToolTipBody
        {
            get { return _toolTipBody; }
            set { _toolTipBody = value; }
        }

        public string ToolTipTitle
        {
            get { return _toolTipTitle; }
            set { _toolTipTitle = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }

    public class ApplicationQAButtons
    {
        /// <summary>
        /// Member names must equal the buttons' CommandID strings, because HandleButtonEvent maps a
        /// command to a member with Enum.Parse; the values run from 0 to 3.
        /// </summary>
        public enum ApplicationQAButtonsEnums:int { QA_SAVE, QA_DEPLOY, QA_UNDO, QA_REDO };
        private List<QAButton> _qaButtons;
        private K2ApplicationManager _applicationManager;
        
        public ApplicationQAButtons(K2ApplicationManager AppManager)
        {
            this.ApplicationManager = AppManager;
            // Buttons are added in the order save, deploy, undo, redo. Undo and redo start
            // disabled, and every tooltip title is empty.
            QaButtons = new List<QAButton>();
            QAButton save = new QAButton(Resources.Resource2.String_Enviroment_QASAVE, Resources.Resource2.String_Enviroment_SaveText, Resources.Resource2.String_Enviroment_SaveToolTip, string.Empty, Resources.Resource2.Image_Save_16x16, true);
            QaButtons.Add(save);
            QAButton deploy = new QAButton(Resources.Resource2.String_Enviroment_QADEPLOY, Resources.Resource2.String_Enviroment_DeployText, Resources.Resource2.String_Enviroment_DeployToolTip, string.Empty, Resources.Resource2.Image_Deploy_16x16, true);
            QaButtons.Add(deploy);
            QAButton undo = new QAButton(Resources.Resource2.String_Envirmonet_QAUNDO, Resources.Resource2.String_Enviroment_UndoText, Resources.Resource2.String_Enviroment_UndoToolTip, string.Empty, Resources.Resource2.Image_Undo_16x16, false);
            QaButtons.Add(undo);
            QAButton redo=new QAButton(Resources.Resource2.String_Enviroment_QAREDO,Resources.Resource2.String_Enviroment_RedoText,Resources.Resource2.String_Enviroment_RedoToolTip,string.Empty,Resources.Resource2.Image_Redo_16x16, false);
            QaButtons.Add(redo);
        }

        public List<QAButton> QaButtons
        {
            get { return _qaButtons; }
            set { _qaButtons = value; }
        }

        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationManager; }
            set { _applicationManager = value; }
        }

        /// <summary>
        /// Anything other than a QAButton, null included, is ignored without error.
        /// </summary>
        public void HandleEvent(object obj)
        {
            if (obj is QAButton)
            {
                this.HandleButtonEvent(((QAButton)obj).CommandID);
            }
        }

        private void HandleButtonEvent(string CommandId)
        {
            // Enum.Parse is case-sensitive and throws for a name that is not a member. It also
            // accepts a numeric string, so "1" parses to QA_DEPLOY, while "7" parses but matches
            // no case, so nothing runs.
            switch ((ApplicationQAButtons.ApplicationQAButtonsEnums)Enum.Parse(typeof(ApplicationQAButtons.ApplicationQAButtonsEnums), CommandId))
            {
                case ApplicationQAButtonsEnums.QA_SAVE:
                    this.ApplicationManager.Save();
                    break;
                case ApplicationQAButtonsEnums.QA_DEPLOY:
                    this.ApplicationManager.Deploy();
                    break;
                case ApplicationQAButtonsEnums.QA_UNDO:
                    this.ApplicationManager.Undo();
                    break;
                case ApplicationQAButtonsEnums.QA_REDO:
                    this.ApplicationManager.Redo();
                    break;
            }
        }
    }
}
