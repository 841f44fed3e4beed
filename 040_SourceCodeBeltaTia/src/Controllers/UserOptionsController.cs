namespace SourceCode.BeltaTia.Controllers
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Web.Http;
    using Model.UserOptions;
    using Newtonsoft.Json;
    using Pipeline.Http;
    using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
    using SourceCode.WebDesigner.Interfaces.Enums;
    using SourceCode.WebDesigner.Interfaces.Providers;

    /// <summary>
    /// UserOptions Controller class.
    /// </summary>
    [AuthorizeK2]
    public class UserOptionsController : ApiController
    {
        /// <summary>
        /// This struct is serialized in place of the provider's key/value pairs. Its field names
        /// tipType and tipValue become the JSON property names the client reads.
        /// </summary>
        internal struct UserTip
        {
            public UserOptionsTipTypes tipType;
            public bool tipValue;

            public UserTip(UserOptionsTipTypes type, bool value)
            {
                tipType = type;
                tipValue = value;
            }
        }
        /// <summary>
        /// Gets or sets the user options data provider.
        /// </summary>
        public IUserOptionsDataProvider UserOptionsDataProvider { get; set; }

        /// <summary>
        /// Gets or sets the user options management provider.
        /// </summary>
        public IUserOptionsManagementProvider UserOptionsManagementProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserOptionsController"/> class.
        /// </summary>
        /// <param name="userOptionsDataProvider">The userOptionsDataProvider instance.</param>
        /// <param name="userOptionsManagementProvider">The userOptionsManagementProvider instance.</param>
        public UserOptionsController(IUserOptionsDataProvider userOptionsDataProvider, IUserOptionsManagementProvider userOptionsManagementProvider)
        {
            this.UserOptionsDataProvider = userOptionsDataProvider;
            this.UserOptionsManagementProvider = userOptionsManagementProvider;
        }

        /// <summary>
        /// Gets the user options.
        /// </summary>
        /// <returns>
        /// Returns user preferences
        /// </returns>
        [HttpGet]
        [Route("api/useroptions/getuseroptions")]
        [ActionName("GetUserOptions")]
        [Description("Gets user preferences")]
        public string GetUserOptions()
        {
            var options = UserOptionsDataProvider.GetUserOptions();
            // Including nulls and default values means every option is written out, even when it
            // is unset or false, so the client always gets the full set of keys.
            return JsonConvert.SerializeObject(options, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Include,
                DefaultValueHandling = DefaultValueHandling.Populate,
            });
        }

        /// <summary>
        /// Sets the user options.
        /// </summary>
        /// <param name="param">Json string containing user options</param>
        /// <returns>
        /// Returns nothing
        /// </returns>
        [HttpPost]
        [Route("api/useroptions/setuseroptions")]
        [ActionName("SetUserOptions")]
        [Description("Sets user preferences")]
        public string SetUserOptions(UserOptionsParameter param)
        {
            // Only the canvas selection inversion setting is saved. Any other values in the
            // parameter are ignored.
            UserOptionsManagementProvider.SetUserOption(UserOptions.CanvasSelectionInverted, param.CanvasSelectionInverted);
            return string.Empty;
        }


        /// <summary>
        /// Gets the user tips preferences for the current user.
        /// </summary>
        /// <returns>
        /// Returns the user tips preferences
        /// </returns>
        [HttpGet]
        [Route("api/useroptions/getuseroptionstips")]
        [ActionName("GetUserOptionsTips")]
        [Description("Gets the user tips preferences for the current user")]
        public string GetUserOptionsTips()
        {
            var tips = UserOptionsDataProvider.GetUserTipsOptions();
            // One entry is added for each tip type the provider returns. An empty set serializes
            // to [].
            var serialisedTips = new List<UserTip>();

            foreach (System.Collections.Generic.KeyValuePair<UserOptionsTipTypes, bool> t in tips)
            {
                serialisedTips.Add(new UserTip(t.Key, t.Value));
            }

            // These settings match GetUserOptions, so tips set to false are still included in the
            // output.
            return JsonConvert.SerializeObject(serialisedTips, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Include,
                DefaultValueHandling = DefaultValueHandling.Populate,
            });
        }

        /// <summary>
        /// Sets the user tips option.
        /// </summary>
        /// <param name="param">Json string containing user tip option</param>
        /// <returns>
        /// Returns nothing
        /// </returns>
        [HttpPost]
        [Route("api/useroptions/setuseroptionstips")]
        [ActionName("SetUserOptionsTips")]
        [Description("Sets the user tip preference")]
        public string SetUserOptionsTips(UserOptionsTipParameter param)
        {
            // TipType arrives as a number and is cast straight to the enum.
            UserOptionsManagementProvider.SetUserTipOption((UserOptionsTipTypes)param.TipType, param.TipValue);
            return string.Empty;
        }

        /// <summary>
        /// Sets the user tips option
        /// </summary>
        /// <returns>
        /// Returns nothing
        /// </returns>
        [HttpPost]
        [Route("api/useroptions/setalluseroptionstips")]
        [ActionName("SetAllUserOptionsTips")]
        [Description("Reset all tips preferences for current user")]
        public string SetAllUserOptionsTips()
        {
            // Passing true resets every tip for the current user in one call.
            UserOptionsManagementProvider.SetAllUserTipOptions(true);
            return string.Empty;
        }



    }
}
