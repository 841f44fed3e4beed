/*
 * Holds the design-time settings for a client event that can be routed to SmartForm, internet,
 * mobile and Exchange channels, each switched on by its own flag. Every setting is a property that
 * raises change notification through OnNotifyPropertyChanged. OnSave and OnLoad persist only
 * non-default values, and Clone copies them onto a new item. PrepareConfigurationForBuild turns
 * them into Extender.Configuration entries for a build. GetPlaceHolders and SetPlaceHolders expose
 * only the enabled channels, and Dispose releases the K2Field values the item holds.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    public class ClientEventItem : SourceCode.Workflow.Authoring.EventItem
    {
        /// <summary>
        /// Each channel keeps a flag, a K2Field address and a platform name; the Exchange channel
        /// keeps a form type and a profile name instead of an address and a platform.
        /// </summary>
        private bool _sendToSmartForm;
        private K2Field _smartFormURL;
        private string _smartFormPlatform;

        private bool _sendToInternet;
        private K2Field _internetUrl;
        private string _internetPlatform;

        private bool _sendToMobile;
        private K2Field _mobileUrl;
        private string _mobilePlatform;

        private bool _sendToExchange;
        private K2Field _exchangeFormType;
        private K2Field _exchangeProfileName;

        /// <summary>
        /// Only ASP is read in this class: its name is the fallback stored when a platform property
        /// is set to null or empty.
        /// </summary>
        public enum WorklistPlatform
        {
            ASP,
            SPS,
            BTS
        }

        public ClientEventItem()
            : base()
        {
            // Every new item builds its code through a WindowsWorkflowExtender, which
            // PrepareCodeFiles and PrepareConfigurationForBuild later fill with code files and
            // configuration.
            Extender = new WindowsWorkflowExtender();
        }

        #region Public Properties

        public bool SendToSmartForm
        {
            get { return _sendToSmartForm; }
            set { OnNotifyPropertyChanged<bool>("SendToSmartForm", ref _sendToSmartForm, value); }
        }

        /// <summary>
        /// Reading a never-set address creates an empty K2Field through the setter. The getter
        /// therefore never returns null, and the first read raises a SmartFormURL change
        /// notification. The other K2Field properties follow the same pattern.
        /// </summary>
        public K2Field SmartFormURL
        {
            get
            {
                if (_smartFormURL == null)
                    SmartFormURL = new K2Field();
                return _smartFormURL;
            }
            set { OnNotifyPropertyChanged<K2Field>("SmartFormURL", ref _smartFormURL, value); }
        }

        /// <summary>
        /// Designers that read attributes through TypeDescriptor use WorklistAspPlatformConverter
        /// to convert this value.
        /// </summary>
        [TypeConverter(typeof(WorklistAspPlatformConverter))]
        public string SmartFormPlatform
        {
            get { return _smartFormPlatform; }
            set
            {
                // Null or empty falls back to the ASP name, so assigning "" stores "ASP". The
                // getter still returns null until the first assignment.
                if (string.IsNullOrEmpty(value))
                    OnNotifyPropertyChanged<string>("SmartFormPlatform", ref _smartFormPlatform, WorklistPlatform.ASP.ToString());
                else
                    OnNotifyPropertyChanged<string>("SmartFormPlatform", ref _smartFormPlatform, value);
            }
        }

        public bool SendToInternet
        {
            get { return _sendToInternet; }
            set { OnNotifyPropertyChanged<bool>("SendToInternet", ref _sendToInternet, value); }
        }

        public K2Field InternetUrl
        {
            get
            {
                if (_internetUrl == null)
                    InternetUrl = new K2Field();
                return _internetUrl;
            }
            set { OnNotifyPropertyChanged<K2Field>("InternetUrl", ref _internetUrl, value); }
        }

        [TypeConverter(typeof(WorklistAspPlatformConverter))]
        public string InternetPlatform
        {
            get { return _internetPlatform; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    OnNotifyPropertyChanged<string>("InternetPlatform", ref _internetPlatform, WorklistPlatform.ASP.ToString());
                else
                    OnNotifyPropertyChanged<string>("InternetPlatform", ref _internetPlatform, value);
            }
        }

        public bool SendToMobile
        {
            get { return _sendToMobile; }
            set { OnNotifyPropertyChanged<bool>("SendToMobile", ref _sendToMobile, value); }
        }

        public K2Field MobileUrl
        {
            get
            {
                if (_mobileUrl == null)
                    MobileUrl = new K2Field();
                return _mobileUrl;
            }
            set { OnNotifyPropertyChanged<K2Field>("MobileUrl", ref _mobileUrl, value); }
        }

        [TypeConverter(typeof(WorklistAspPlatformConverter))]
        public string MobilePlatform
        {
            get { return _mobilePlatform; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    OnNotifyPropertyChanged<string>("MobilePlatform", ref _mobilePlatform, WorklistPlatform.ASP.ToString());
                else
                    OnNotifyPropertyChanged<string>("MobilePlatform", ref _mobilePlatform, value);
            }
        }

        public bool SendToExchange
        {
            get { return _sendToExchange; }
            set { OnNotifyPropertyChanged<bool>("SendToExchange", ref _sendToExchange, value); }
        }

        public K2Field ExchangeFormType
        {
            get
            {
                if (_exchangeFormType == null)
                    ExchangeFormType = new K2Field();
                return _exchangeFormType;
            }
            set { OnNotifyPropertyChanged<K2Field>("ExchangeFormType", ref _exchangeFormType, value); }
        }

        public K2Field ExchangeProfileName
        {
            get
            {
                if (_exchangeProfileName == null)
                    ExchangeProfileName = new K2Field();
                return _exchangeProfileName;
            }
            set { OnNotifyPropertyChanged<K2Field>("ExchangeProfileName", ref _exchangeProfileName, value); }
        }
        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// Base state loads first, and each key is optional. An absent key leaves the current
        /// value, which matches OnSave skipping defaults. Values go through the property setters,
        /// so notifications fire and an empty stored platform becomes "ASP".
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("SendToSmartForm"))
                SendToSmartForm = content.GetPropertyAsBoolean("SendToSmartForm");
            if (content.HasProperty("SmartFormURL"))
                SmartFormURL = (K2Field)content.GetPropertyAsPersistableObject("SmartFormURL");
            if (content.HasProperty("SmartFormPlatform"))
                SmartFormPlatform = content.GetPropertyAsString("SmartFormPlatform");

            if (content.HasProperty("SendToInternet"))
                SendToInternet = content.GetPropertyAsBoolean("SendToInternet");
            if (content.HasProperty("InternetUrl"))
                InternetUrl = (K2Field)content.GetPropertyAsPersistableObject("InternetUrl");
            if (content.HasProperty("InternetPlatform"))
                InternetPlatform = content.GetPropertyAsString("InternetPlatform");

            if (content.HasProperty("SendToMobile"))
                SendToMobile = content.GetPropertyAsBoolean("SendToMobile");
            if (content.HasProperty("MobileUrl"))
                MobileUrl = (K2Field)content.GetPropertyAsPersistableObject("MobileUrl");
            if (content.HasProperty("MobilePlatform"))
                MobilePlatform = content.GetPropertyAsString("MobilePlatform");

            if (content.HasProperty("SendToExchange"))
                SendToExchange = content.GetPropertyAsBoolean("SendToExchange");
            if (content.HasProperty("ExchangeFormType"))
                ExchangeFormType = (K2Field)content.GetPropertyAsPersistableObject("ExchangeFormType");
            if (content.HasProperty("ExchangeProfileName"))
                ExchangeProfileName = (K2Field)content.GetPropertyAsPersistableObject("ExchangeProfileName");
        }

        /// <summary>
        /// Only values that differ from their defaults are written: true flags, non-empty platform
        /// names and K2Fields that are not empty by K2Field.IsNullOrEmpty. That test also skips the
        /// empty fields the getters create on first read. A false flag is therefore absent and
        /// loads back as false.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_sendToSmartForm)
                content.SetProperty("SendToSmartForm", _sendToSmartForm);
            if (!K2Field.IsNullOrEmpty(_smartFormURL))
                content.SetProperty("SmartFormURL", _smartFormURL);
            if (!string.IsNullOrEmpty(_smartFormPlatform))
                content.SetProperty("SmartFormPlatform", _smartFormPlatform);

            if (_sendToInternet)
                content.SetProperty("SendToInternet", _sendToInternet);
            if (!K2Field.IsNullOrEmpty(_internetUrl))
                content.SetProperty("InternetUrl", _internetUrl);
            if (!string.IsNullOrEmpty(_internetPlatform))
                content.SetProperty("InternetPlatform", _internetPlatform);

            if (_sendToMobile)
                content.SetProperty("SendToMobile", _sendToMobile);
            if (!K2Field.IsNullOrEmpty(_mobileUrl))
                content.SetProperty("MobileUrl", _mobileUrl);
            if (!string.IsNullOrEmpty(_mobilePlatform))
                content.SetProperty("MobilePlatform", _mobilePlatform);

            if (_sendToExchange)
                content.SetProperty("SendToExchange", _sendToExchange);
            if (!K2Field.IsNullOrEmpty(_exchangeFormType))
                content.SetProperty("ExchangeFormType", _exchangeFormType);
            if (!K2Field.IsNullOrEmpty(_exchangeProfileName))
                content.SetProperty("ExchangeProfileName", _exchangeProfileName);
        }

        /// <summary>
        /// base.Clone produces the copy. K2Field values are copied through K2Field.Clone instead of
        /// sharing the reference. Empty fields and platforms are skipped, leaving whatever
        /// base.Clone set on the copy.
        /// </summary>
        public override T Clone<T>()
        {
            ClientEventItem clone = base.Clone<ClientEventItem>();

            // The SmartForm and mobile flags are assigned to fields directly and raise no
            // notification on the clone; the internet and Exchange flags go through their setters.
            clone._sendToSmartForm = _sendToSmartForm;
            if (!K2Field.IsNullOrEmpty(_smartFormURL))
                clone.SmartFormURL = _smartFormURL.Clone<K2Field>();
            if (!string.IsNullOrEmpty(_smartFormPlatform))
                clone.SmartFormPlatform = _smartFormPlatform;

            clone.SendToInternet = _sendToInternet;
            if (!K2Field.IsNullOrEmpty(_internetUrl))
                clone.InternetUrl = _internetUrl.Clone<K2Field>();
            if (!string.IsNullOrEmpty(_internetPlatform))
                clone.InternetPlatform = _internetPlatform;

            clone._sendToMobile = _sendToMobile;
            if (!K2Field.IsNullOrEmpty(_mobileUrl))
                clone.MobileUrl = _mobileUrl.Clone<K2Field>();
            // This copy has no emptiness check, so a null or empty source platform becomes "ASP"
            // on the clone through the setter.
            clone.MobilePlatform = _mobilePlatform;

            clone.SendToExchange = _sendToExchange;
            if (!K2Field.IsNullOrEmpty(_exchangeFormType))
                clone.ExchangeFormType = _exchangeFormType.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_exchangeProfileName))
                clone.ExchangeProfileName = _exchangeProfileName.Clone<K2Field>();

            return clone as T;
        }

        /// <summary>
        /// Code files are loaded from disk only when the extender is attached to a process and
        /// holds none yet. Files already present are never replaced, and a repeated call adds no
        /// duplicates.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            if ((Extender != null && Extender.Process != null) && Extender.CodeFiles.Count == 0)
            {
                CodeFileResolver codeResolver = new CodeFileResolver(this.Extender, "Design.ClientEventItem\\EventItem");
                foreach (CodeFile item in codeResolver.GetCodeFilesFromDisk())
                    Extender.CodeFiles.Add(item);
            }
        }

        /// <summary>
        /// Runs after the base preparation and writes every key on each build, overwriting earlier
        /// values. Flags go in as lower-case text, so true becomes "true". An empty address is
        /// replaced with a new empty K2Field so the key is always present. Configuration keys are
        /// separate from the serialization names, for example "SmartFormUrl" here against
        /// "SmartFormURL" in OnSave.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            if (Extender != null)
            {
                Extender.Configuration["SendToSmartForm"] = new K2Field(new ValueTypePart(_sendToSmartForm.ToString().ToLower()));
                if (!K2Field.IsNullOrEmpty(_smartFormURL))
                    Extender.Configuration["SmartFormUrl"] = _smartFormURL;
                else
                    Extender.Configuration["SmartFormUrl"] = new K2Field();
                // Platform fields are read directly, not through the getters, so a platform that
                // was never assigned is passed to ValueTypePart as null.
                Extender.Configuration["SmartFormPlatform"] = new K2Field(new ValueTypePart(_smartFormPlatform));

                Extender.Configuration["SendToInternet"] = new K2Field(new ValueTypePart(_sendToInternet.ToString().ToLower()));
                if (!K2Field.IsNullOrEmpty(_internetUrl))
                    Extender.Configuration["InternetUrl"] = _internetUrl;
                else
                    Extender.Configuration["InternetUrl"] = new K2Field();
                Extender.Configuration["InternetPlatform"] = new K2Field(new ValueTypePart(_internetPlatform));

                Extender.Configuration["SendToMobile"] = new K2Field(new ValueTypePart(_sendToMobile.ToString().ToLower()));
                if (!K2Field.IsNullOrEmpty(_mobileUrl))
                    Extender.Configuration["MobileUrl"] = _mobileUrl;
                else
                    Extender.Configuration["MobileUrl"] = new K2Field();
                Extender.Configuration["MobilePlatform"] = new K2Field(new ValueTypePart(_mobilePlatform));

                Extender.Configuration["SendToExchange"] = new K2Field(new ValueTypePart(_sendToExchange.ToString().ToLower()));
                if (!K2Field.IsNullOrEmpty(_exchangeFormType))
                    Extender.Configuration["ExchangeFormType"] = _exchangeFormType;
                else
                    Extender.Configuration["ExchangeFormType"] = new K2Field();
                if (!K2Field.IsNullOrEmpty(_exchangeProfileName))
                    Extender.Configuration["ExchangeProfileName"] = _exchangeProfileName;
                else
                    Extender.Configuration["ExchangeProfileName"] = new K2Field();

                // AllowAnyUserToFinishEvent comes from the base item and is passed on in the same
                // lower-case text form.
                Extender.Configuration["AllowAnyUserToFinishEvent"] = new K2Field(new ValueTypePart(AllowAnyUserToFinishEvent.ToString().ToLower()));
            }
        }

        /// <summary>
        /// Adds System.Web.dll as an assembly reference for the build; a new array is built on
        /// every read.
        /// </summary>
        protected override string[] References
        {
            get { return (new List<string>() { "System.Web.dll" }).ToArray(); }
        }

        /// <summary>
        /// Placeholders are added only for enabled channels, on top of the base list. The fields
        /// are passed directly, so an address that was never read or set goes in as null. The
        /// display names used here must match the keys SetPlaceHolders looks up.
        /// </summary>
        protected override PlaceHolderCollection GetPlaceHolders()
        {
            PlaceHolderCollection items = base.GetPlaceHolders();

            if (_sendToInternet)
                items.Add(new PlaceHolder("Internet URL", _internetUrl, true));
            if (_sendToMobile)
                items.Add(new PlaceHolder("Mobile URL", _mobileUrl, true));
            if (_sendToSmartForm)
                items.Add(new PlaceHolder("SmartForm URL", _smartFormURL, true));

            if (_sendToExchange)
            {
                items.Add(new PlaceHolder("Exchange Form Type", _exchangeFormType, true));
                items.Add(new PlaceHolder("Exchange Profile Name", _exchangeProfileName, true));
            }

            return items;
        }

        /// <summary>
        /// Reads back only enabled channels whose placeholder is present, and writes the fields
        /// directly so no change notification fires. A placeholder value that is not a K2Field
        /// leaves the field null through the as cast.
        /// </summary>
        protected override void SetPlaceHolders(PlaceHolderCollection items)
        {
            base.SetPlaceHolders(items);

            if (_sendToInternet && items.Contains("Internet URL"))
                _internetUrl = items["Internet URL"].Value as K2Field;
            if (_sendToMobile && items.Contains("Mobile URL"))
                _mobileUrl = items["Mobile URL"].Value as K2Field;
            if (_sendToSmartForm && items.Contains("SmartForm URL"))
                _smartFormURL = items["SmartForm URL"].Value as K2Field;

            if (_sendToExchange)
            {
                if (items.Contains("Exchange Form Type"))
                    _exchangeFormType = items["Exchange Form Type"].Value as K2Field;
                if (items.Contains("Exchange Profile Name"))
                    _exchangeProfileName = items["Exchange Profile Name"].Value as K2Field;
            }
        }

        /// <summary>
        /// The K2Fields are disposed only on an explicit dispose, while references are cleared in
        /// both cases. The base class is disposed last, after this item's own state is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_smartFormURL != null)
                    _smartFormURL.Dispose();
                if (_internetUrl != null)
                    _internetUrl.Dispose();
                if (_mobileUrl != null)
                    _mobileUrl.Dispose();
                if (_exchangeFormType != null)
                    _exchangeFormType.Dispose();
                if (_exchangeProfileName != null)
                    _exchangeProfileName.Dispose();
            }
            _smartFormURL = null;
            _smartFormPlatform = null;
            _internetUrl = null;
            _internetPlatform = null;
            _mobileUrl = null;
            _mobilePlatform = null;
            _exchangeFormType = null;
            _exchangeProfileName = null;

            base.Dispose(disposing);
        }
        #endregion Internal Methods
    }
}
