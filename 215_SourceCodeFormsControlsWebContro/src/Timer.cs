/*
 * Defines a form timer control whose settings (Id, ControlName, Interval, TickCount, Infinite) are
 * read and written through the base class's option store, each with a fixed default. When built,
 * it renders a single empty div container. The class attributes link it to a client script, client
 * resources and a type definition.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [DefaultBundleName(@"SourceCode.Forms.Controls.Web.ControlPack.InputControls")]
    [ControlTypeDefinition(@"SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.Timer")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.TimerBehavior.js")]
    public class Timer : ControlPackBase
    {
        public Timer() : base("SFCTimer", false)
        {

        }

        public string Id
        {
            get
            {
                return GetOption<string>("Id", string.Empty);
            }

            set
            {
                SetOption<string>("Id", value, string.Empty);
            }
        }

        public string ControlName
        {
            get
            {
                // The option key is "controlName" rather than the property name, so the getter and
                // setter must keep the same key and default.
                return GetOption<string>("controlName", string.Empty);
            }

            set
            {
                SetOption<string>("controlName", value, string.Empty);
            }
        }

        public int Interval
        {
            get
            {
                // The getter and setter both use the default 5000, so change them together.
                return GetOption<int>("Interval", 5000);
            }

            set
            {
                SetOption<int>("Interval", value, 5000);
            }
        }

        public int TickCount
        {
            get
            {
                return GetOption<int>("tickCount", 1);
            }

            set
            {
                SetOption<int>("tickCount", value, 1);
            }
        }

        public bool Infinite
        {
            get
            {
                return GetOption<bool>("infinite", false);
            }

            set
            {
                SetOption<bool>("infinite", value, false);
            }
        }

        protected override void CreateChildControls()
        {
            // Any state other than Saved gets a new GUID as the ID each time this runs, while a
            // saved control keeps its existing ID.
            if (State != SourceCode.Forms.Controls.Web.Shared.ControlState.Saved){this.ID = Guid.NewGuid().ToString();}
            HtmlGenericControlInternal _container = new HtmlGenericControlInternal();
            _container.TagName = @"div";
            _container.Attributes.Add("class", "timerControlContainer");
            // This div is the only child control added.
            this.Controls.Add(_container);
        }
    }
}
