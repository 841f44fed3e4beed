using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Controls.Web.Support;
using SourceCode.Forms.Controls.Web.Shared.RenderSupportControls;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.AttachmentPostBack.Support;

namespace SourceCode.Forms.Controls.Web
{
    public class ImagePostBack : FilePostBack
    {
        private Unit _width = Unit.Percentage(100);
        /// <summary>
        /// Both custom sizes start at zero through Unit's implicit int conversion, and the
        /// constructor then sets each to 32.
        /// </summary>
        private Unit _customThumbnailWidth = 0;
        private Unit _customThumbnailHeight = 0;
        private string _watermarkText = Properties.FileAttachmentResources.AttachAImage;

        public ImagePostBack() : base()
        {
            this.StyleSheetName = "Image";
            this.FilesInputAccepts = "image/*";
            this._customThumbnailWidth = 32;
            this._customThumbnailHeight = 32;
        }
        public Unit CustomThumbnailWidth
        {
            get
            {
                return _customThumbnailWidth;
            }
            set
            {
                _customThumbnailWidth = value;
            }
        }
        public Unit CustomThumbnailHeight
        {
            get
            {
                return _customThumbnailHeight;
            }
            set
            {
                _customThumbnailHeight = value;
            }
        }

        /// <summary>
        /// Reads truncate the Unit's numeric value to int; writes store the int as a pixel Unit.
        /// </summary>
        public int CustomThumbnailIntWidth
        {
            get { return (int)_customThumbnailWidth.Value; }
            set { _customThumbnailWidth = value; }
        }
        public int CustomThumbnailIntHeight
        {
            get { return (int)_customThumbnailHeight.Value; }
            set { _customThumbnailHeight = value; }
        }
        public override string ControlIDString
        {
            // Suffix matching the TargetControlID built in AddExtender.
            get { return "_ImagePanel"; }
        }

        public override string RemoveToolTip
        {
            get { return Properties.FileAttachmentResources.RemoveImage; }
        }
        public override string FileTypeToolTip
        {
            get { return Properties.FileAttachmentResources.ImageTypeAlternateText; }
        }

        public override string WatermarkText
        {
            get { return _watermarkText; }
            set { _watermarkText = value; }
        }

        public override Unit GetThumbnailWidth()
        {
            int size = GetDimensionForThumbnailSize(ThumbnailSize, CustomThumbnailIntWidth);
            return Unit.Pixel(size);
        }

        public override Unit GetThumbnailHeight()
        {
            int size = GetDimensionForThumbnailSize(ThumbnailSize, CustomThumbnailIntHeight);
            return Unit.Pixel(size);
        }

        /// <summary>
        /// Named sizes map to pixels: verysmall 16, small 32, medium 48, large 64, verylarge 128;
        /// "custom" returns customValue, and any other name, including null, gives 32. Matching is
        /// case-sensitive.
        /// </summary>
        private int GetDimensionForThumbnailSize(string thumbnailSize, int customValue)
        {
            int size = 32;
            switch (thumbnailSize)
            {
                case "verysmall":
                    size = 16;
                    break;
                case "small":
                    size = 32;
                    break;
                case "medium":
                    size = 48;
                    break;
                case "large":
                    size = 64;
                    break;
                case "verylarge":
                    size = 128;
                    break;
                case "custom":
                    size = customValue;
                    break;
                default:
                    size = 32;
                    break;
            }
            return size;
        }

        public override void AddExtender(ControlCollection controls)
        {
            ImagePostBackExtender panExtender = new ImagePostBackExtender();
            panExtender.ControlID = this.ControlID;
            panExtender.IsEnabled = this.IsEnabled;
            panExtender.IsVisible = this.IsVisible;
            panExtender.IsParentVisible = this.IsParentVisible;
            panExtender.IsParentReadOnly = this.IsParentReadOnly;
            panExtender.IsReadOnly = this.IsReadOnly;
            panExtender.TargetControlID = this.ControlID + "_ImagePanel";
            // WrapperWidth is the raw width text, while Width falls back to "100%" when empty.
            panExtender.WrapperWidth = this.Width.ToString();
            panExtender.Width = (!this.Width.IsEmpty ? this.Width.ToString() : "100%");
            panExtender.IsParentEnabled = this.IsParentEnabled;
            panExtender.ShowInformation = this.ShowInformation;
            panExtender.IsBorderless = this.IsBorderless;
            panExtender.Tooltip = Tooltip;
            panExtender.CustomThumbnailWidth = CustomThumbnailIntWidth;
            panExtender.ThumbnailSize = ThumbnailSize;
            panExtender.CustomThumbnailHeight = CustomThumbnailIntHeight;
            panExtender.TabIndex = this.TabIndex;
            panExtender.MaxFileSize = AttachmentPostBackSettings.GetMaxRequestLength();
            panExtender.UploadPollInterval = AttachmentPostBackSettings.GetInterval();
            panExtender.BlackList = AttachmentPostBackSettings.GetBlacklist();
            panExtender.AllowedTypes = AllowedTypes;

            if(AllowedTypes.Length>0)
            {
                FilesInputAccepts = string.Empty;
            }

            panExtender.FileInputAccepts = GetFileInputAccepts(FilesInputAccepts, AllowedTypes);

            // The configured MaxSize is converted, passed through the settings' size calculation,
            // then formatted as text for the extender.
            int actualFileSize = GetActualFileSize(MaxSize);
            int finalMaxSize = AttachmentPostBackSettings.CalculateMaxSize(actualFileSize);
            panExtender.MaxSize = GetFileSizeString(finalMaxSize);
            panExtender.ErrorState = this.ErrorState;
            controls.Add(panExtender);
        }

        public override ImageInternal BuildThumbNail(bool isRunTime)
        {
            ImageInternal iiCurrent = base.BuildThumbNail(isRunTime);

            // Exposes the size name on the thumbnail as a data attribute.
            iiCurrent.Attributes.Add("data-thumbnailsize", ThumbnailSize);

            return iiCurrent;
        }

        public override ImageInternal BuildErrorIcon()
        {
            ImageInternal iiCurrent = base.BuildErrorIcon();

            var thumbnailWidth = GetThumbnailWidth().Value;
            var thumbnailHeight = GetThumbnailHeight().Value;

            // The larger side decides the icon: custom 40 by 20 gives 40 and the 64 pixel icon,
            // while 40 by 100 gives 100 and the 128 pixel icon.
            var thumbnailSize = thumbnailWidth;
            if (thumbnailHeight > thumbnailWidth)
            {
                thumbnailSize = thumbnailHeight;
            }

            if (thumbnailSize <= 32)
            {
                iiCurrent.ImageUrl = ScriptManager.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.AttachmentPostBack.Resources.Error32.png");
            }
            else if (thumbnailSize <= 64)
            {
                iiCurrent.ImageUrl = ScriptManager.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.AttachmentPostBack.Resources.Error64.png");

            }
            else
            {
                iiCurrent.ImageUrl = ScriptManager.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.AttachmentPostBack.Resources.Error128.png");
            }

            return iiCurrent;
        }

        public override string GetFileInfoClass()
        {
            // Tiny thumbnails are "verysmall" or "custom" with a height of at most 16 pixels;
            // custom width is not checked. Example: custom height 16 adds the class, 17 does not.
            if (ThumbnailSize.ToLower().Equals("verysmall") ||
                (ThumbnailSize.ToLower().Equals("custom") &&
                  CustomThumbnailHeight.Value <= GetDimensionForThumbnailSize("verysmall", 0)))
            {
                return "file-info-cell file-ellipsis verysmall";
            }
            else
                return "file-info-cell file-ellipsis";
        }

        /// <summary>
        /// Outside run time the thumbnail cell also gets the "dt" class.
        /// </summary>
        public override string GetFileThumbNailCellClass(bool isRunTime)
        {
            if (isRunTime)
            {
                return "file-tn-cell";
            }
            else
            {
                return "file-tn-cell dt";
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #region Protected Methods
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);
        }
        #endregion
    }
}
