// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// The people picker: resolves the entries typed into it against the users of the current
    /// site.
    /// </summary>
    public class PeopleEditor : WebControl, IPostBackDataHandler
    {
        public bool MultiSelect { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>The entries posted back, resolved or not.</summary>
        public ArrayList Entities { get; } = new ArrayList();

        /// <summary>The posted entries that resolved to a user.</summary>
        public ArrayList ResolvedEntities { get; } = new ArrayList();

        public virtual PickerEntity ValidateEntity(PickerEntity entity)
        {
            var resolved = new PickerEntity { Key = entity.Key, DisplayText = entity.DisplayText, Description = entity.Description };
            SPUser user = SPContext.Current?.Web?.SiteUsers.Find(entity.Key);
            if (user != null)
            {
                resolved.DisplayText = user.Name;
                resolved.Description = user.LoginName;
                resolved.IsResolved = true;
                resolved.EntityData.Add("PrincipalType", "User");
            }
            return resolved;
        }

        /// <summary>
        /// Takes the entries posted as keys separated by semicolons and validates each one.
        /// </summary>
        public virtual bool LoadPostData(string postDataKey, NameValueCollection values)
        {
            Entities.Clear();
            ResolvedEntities.Clear();
            foreach (string key in (values[postDataKey] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PickerEntity entity = ValidateEntity(new PickerEntity { Key = key.Trim(), DisplayText = key.Trim() });
                OnEntityDeserialized(entity);
                Entities.Add(entity);
                if (entity.IsResolved)
                {
                    ResolvedEntities.Add(entity);
                }
            }
            if (!MultiSelect && Entities.Count > 1)
            {
                ErrorMessage = "Only one entry is allowed.";
            }
            return Entities.Count > 0;
        }

        public virtual void RaisePostDataChangedEvent()
        {
        }

        protected virtual void OnEntityDeserialized(PickerEntity pe)
        {
        }
    }
}
