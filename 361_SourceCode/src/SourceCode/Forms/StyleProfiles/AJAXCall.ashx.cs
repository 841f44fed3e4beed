/*
 * Answers AJAX calls from the style profile designer by reading a "method" name from the form or
 * query string and sending it to one private method, which returns a JSON string that is written
 * as the response. Any exception is turned into an error body by ExceptionHandler.BuildError and
 * sent as text/xml, and an unknown method writes {"success": true}. Each helper opens and disposes
 * its own FormsManager through ConnectionClass. A preview form is chosen from the profile's own
 * preview form, falling back to the configured default. A per-user "RecentPreviewForms" setting, a
 * comma-separated GUID list, is read by GetDeveloperConfiguration and rewritten by GetFormInfo,
 * capped at five entries.
 */
#region using
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Configuration;
using System.IO;
using System.Linq;
using SourceCode.Security.Claims.Web;
using System.Runtime.Remoting;
using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Theming;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Forms.Utilities;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Categories.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using WebGrease.Css.Extensions;
#endregion

namespace SourceCode.Forms.StyleProfiles
{
    [ValidateAntiXSRFToken]
    internal sealed class AJAXCall : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// Returning false tells ASP.NET to create a new handler instance for each request rather
        /// than reuse one.
        /// </summary>
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext httpContext)
        {
            httpContext.Response.NoCache();
            // JSON is the default type; the catch block switches it to text/xml when an error body
            // is written instead.
            httpContext.Response.ContentType = "application/json";

            #region Define Request
            NameValueCollection request = null;
            HttpRequest httpRequest = httpContext.Request;
            // POST actions read posted form fields and GET actions read the query string, so the
            // same keys work either way.
            switch (httpRequest.HttpMethod)
            {
                case "POST":
                    request = httpRequest.Form;
                    break;
                case "GET":
                    request = httpRequest.QueryString;
                    break;
            }
            // The action names are matched exactly and case-sensitively, with mixed casing such as
            // "getcategory" and "GetFormInfo"; an unmatched name leaves result null, so the
            // default success JSON is written.
            string action = request["method"];
            #endregion
            // Stays null only when no case matched, which is what selects the default response
            // below.
            string result = null;
            try
            {
                string categoryPath = ""; 
                Guid guid;
                
                switch (action)
                {
                    case "load":
                        // new Guid throws on a missing or malformed value, and that exception
                        // becomes the XML error response rather than a JSON one.
                        guid = new Guid(request["guid"]);
                        result = LoadStyleProfile(guid);
                        break;
                    case "save":
                        // An absent category path becomes an empty string, which SaveStyleProfile
                        // then passes to Deploy as null.
                        categoryPath = request["categoryPath"] ?? string.Empty; 
                        string definitionJson = request["definition"];
                        result = SaveStyleProfile(definitionJson, categoryPath);
                        break;
                    case "getavailablevariables":
                        httpContext.Response.ContentType = "application/json";
                        result = GetAvailableVariables();
                        break;
                    case "getcategory":
                        guid = new Guid(request["guid"]);
                        result = GetCategoryInfoForStyleProfile(guid);
                        break;
                    case "getUniqueSystemName":
                        string displayName = request["displayName"];
                        result = GetUniqueSystemName(displayName);
                        break;
                    case "checkOutStyleProfile":
                        guid = new Guid(request["guid"]);
                        result = CheckOutStyleProfile(guid);
                        break;
                    case "GetDeveloperConfiguration":
                        guid = new Guid(request["guid"]);
                        result = GetDeveloperConfiguration(guid);
                        break;
                    case "GetFormInfo":
                        guid = new Guid(request["guid"]);
                        result = GetFormInfo(guid);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error text is built by ExceptionHandler and sent with an XML content type,
                // so the client can tell a failure from a JSON result.
                result = ExceptionHandler.BuildError(ex);
                httpContext.Response.ContentType = "text/xml";
            }

            // If no result is set, return a default json result
            httpContext.Response.Write(result ?? new JObject(new JProperty("success", true)).ToString());
        }

        /// <summary>
        /// Builds the designer's preview settings: the configured default preview form, the
        /// profile's own preview form when a profile guid is given, two delay settings and the
        /// user's recent preview forms. The result reports success false when no preview form with
        /// a name could be resolved, but it still returns the full payload with empty names and
        /// Guid.Empty values.
        /// </summary>
        private string GetDeveloperConfiguration(Guid guid)
        {
            bool success = true;
            string formName = "";
            string formDisplayName = "";
            string formGuid = Guid.Empty.ToString();
            // Both settings fall back to "300" and "3000" when absent from app settings and are
            // returned as strings without parsing.
            string previewFormLoadDelay = ConfigurationManager.AppSettings["DefaultPreviewFormLoadDelay"] ?? "300";
            string fileValidationTimeout = ConfigurationManager.AppSettings["StyleProfileFileValidationTimeout"] ?? "3000";
            string vanityName = ""; 
            string defaultFormId = Guid.Empty.ToString();
            JArray recentPreviewForms = new JArray();
            // Get StyleProfile metadata
            FormInfo previewForm = null;

            // The default is looked up first so defaultFormGuid is reported even when the profile
            // has its own preview form.
            previewForm = GetDefaultPreviewForm();
            if (previewForm != null)
            {
                defaultFormId = previewForm?.Guid.ToString() ?? Guid.Empty.ToString();
            }

            using (FormsManager fm = ConnectionClass.GetFormsManager())
            {
                // A failure whose message is exactly "Style Profile could not be Found." falls
                // back to the configured default preview form, keeping whatever recent forms were
                // added before it; any other exception is rethrown to ProcessRequest.
                try
                {
                    // Get default preview form
                    if (!guid.Equals(Guid.Empty))
                    {
                        // With Guid.Empty no profile is loaded and the configured default stays as
                        // the preview form.
                        previewForm = GetPreviewFormForStyleProfile(guid);
                    }

                    // GetFormInfo writes this setting as a comma-separated list of form GUIDs.
                    string recentPreviewFormSetting = fm.User.Settings["RecentPreviewForms"].Value;
                    if (!string.IsNullOrEmpty(recentPreviewFormSetting))
                    {
                        // Empty pieces and pieces that are not GUIDs are dropped, so "a,,x,b" with
                        // a and b valid GUIDs yields only a and b.
                        Guid[] formGuids = recentPreviewFormSetting
                            .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Where(g => Guid.TryParse(g, out _))
                            .Select(g => Guid.Parse(g))
                            .ToArray();

                        if (formGuids.Length > 0)
                        {
                            // All forms are fetched in one call, then walked in the setting's
                            // order so the list keeps that order; a GUID whose lookup yields null
                            // is skipped.
                            var explorer = fm.GetForms(formGuids);
                            var forms = new List<FormInfo>();
                            formGuids.ForEach(i =>
                            {
                                if (explorer.Forms[i] != null)
                                {
                                    forms.Add(explorer.Forms[i]);
                                }
                            });

                            // isDefaultPreview marks the form currently resolved as the preview,
                            // not the configured default; with no preview form every entry is
                            // false.
                            forms.ForEach(f => recentPreviewForms.Add(
                                JObject.FromObject(new
                                {
                                    form_guid = f.Guid.ToString(),
                                    form_name = f.Name,
                                    form_displayName = f.DisplayName,
                                    form_categoryPath = f.CategoryPath,
                                    isDefaultPreview = f.Guid == previewForm?.Guid
                                })));
                        }
                    }
                }
                catch (Exception ex) when (ex.Message.Equals("Style Profile could not be Found."))
                {
                    // Get default preview form without style profile to check styles against e.g on LasyLoad
                    previewForm = GetDefaultPreviewForm();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Name, guid, display name and vanity name are only filled when a form was found;
            // otherwise they keep their empty defaults.
            if (previewForm != null)
            {
                formName = previewForm.Name;
                formGuid = previewForm?.Guid.ToString() ?? Guid.Empty.ToString();
                formDisplayName = previewForm?.DisplayName ?? "";
                vanityName = UrlHelper.VanityEncode(previewForm.Name);
            }
                
            // A resolved form with a blank name counts as a failure too.
            if (string.IsNullOrWhiteSpace(formName))
            {
                success = false;
            }

            return JObject
                .FromObject(new
                {
                    success = success,
                    success_data = new
                    {
                        name = formName,
                        displayName = formDisplayName,
                        guid = formGuid,
                        previewFormLoadDelay = previewFormLoadDelay,
                        fileValidationTimeout = fileValidationTimeout,
                        vanityName = vanityName,
                        defaultFormGuid = defaultFormId,                        
                        recent_preview_forms = recentPreviewForms
                    }
                })
                .ToString();
        }

        /// <summary>
        /// Looks up the form named by the "DefaultPreviewForm" app setting. A lookup failing with
        /// the message "Style Profile could not be Found." is swallowed and null is returned, while
        /// other exceptions propagate.
        /// </summary>
        private FormInfo GetDefaultPreviewForm()
        {
            string defaultPreviewFormName = ConfigurationManager.AppSettings["DefaultPreviewForm"];
            FormInfo previewForm = null;

            using (FormsManager fm = ConnectionClass.GetFormsManager())
            {
                // The setting is vanity-decoded before lookup, matching the VanityEncode applied
                // when names are sent to the client.
                string decodedVamnityName = UrlHelper.VanityDecode(defaultPreviewFormName);

                try
                {
                    previewForm = fm.GetForm(decodedVamnityName);
                }
                catch (Exception ex) when (!ex.Message.Equals("Style Profile could not be Found."))
                {
                    throw ex;
                }
            }
            return previewForm;
        }

        /// <summary>
        /// Loads the profile's definition through LoadStyleProfile, which throws when the
        /// definition is empty, and returns its preview form, or the configured default form when
        /// the profile has none or it cannot be found.
        /// </summary>
        private FormInfo GetPreviewFormForStyleProfile(Guid guid)
        {
            // Get default preview form
            var styleProfile = new StyleProfile(LoadStyleProfile(guid), true);
            string defaultPreviewFormName = UrlHelper.VanityDecode(ConfigurationManager.AppSettings["DefaultPreviewForm"]);

            using (FormsManager fm = ConnectionClass.GetFormsManager())
            {
                FormInfo previewForm = null;
                // Both a null id and Guid.Empty mean the profile has no preview form of its own.
                if (styleProfile.PreviewFormId != null && styleProfile.PreviewFormId != Guid.Empty)
                {
                    // GetForm opens a second FormsManager while fm is still open.
                    previewForm = GetForm(styleProfile.PreviewFormId.Value);
                }
                // This also covers a profile whose preview form id is set but whose form lookup
                // returned null.
                if (previewForm == null)
                {
                    previewForm = fm.GetForm(defaultPreviewFormName);
                }

                return previewForm;
            }
        }

        /// <summary>
        /// Opens a FormsManager just for this single lookup and disposes it before returning.
        /// </summary>
        private FormInfo GetForm(Guid guid)
        {
            using (FormsManager fm = ConnectionClass.GetFormsManager())
            {
                return fm.GetForm(guid);
            }
        }

        /// <summary>
        /// Makes the requested form the current preview choice: appends it to the user's recent
        /// preview list unless it is already there or is the configured default. It keeps only the
        /// last five forms that still exist, saves the list back and returns the form details with
        /// that list. A form that cannot be found still yields a payload, with success false and
        /// empty names.
        /// </summary>
        private string GetFormInfo(Guid formGuid)
        {
            // Get Form info
            FormInfo form = GetForm(formGuid);
            // Success only says whether the form exists; the recent list is still updated below.
            bool success = form == null ? false : true;
            string formName = form?.Name ?? "";
            string formDisplayName = form?.DisplayName ?? "";
            string vanityName = UrlHelper.VanityEncode(form?.Name ?? "");

            // Get Default preview form info
            string defaultFormId = Guid.Empty.ToString();
            FormInfo defaultPreviewForm = null;

            defaultPreviewForm = GetDefaultPreviewForm();
            if (defaultPreviewForm != null)
            {
                defaultFormId = defaultPreviewForm?.Guid.ToString() ?? Guid.Empty.ToString();
            }

            // Get recent preview forms
            JArray recentPreviewForms = new JArray();
            using (FormsManager fm = ConnectionClass.GetFormsManager())
            {
                string recentPreviewFormSetting = fm.User.Settings["RecentPreviewForms"].Value;
                List<Guid> previewIDs = new List<Guid>();
                if (!string.IsNullOrEmpty(recentPreviewFormSetting))
                {
                    previewIDs = recentPreviewFormSetting
                    .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(g => Guid.TryParse(g, out _))
                    .Select(g => Guid.Parse(g))
                    .ToList();
                }

                // A form already in the list keeps its existing position rather than moving to the
                // end.
                if (!previewIDs.Contains(formGuid))
                {
                    // Add the selected form if it is not the default form
                    if (formGuid != defaultPreviewForm?.Guid)
                    {
                        // Appending puts the form last, as the newest, so it survives the trim
                        // below; when no default preview form exists the comparison is against
                        // null and the form is always added.
                        previewIDs.Add(formGuid);
                    }
                }

                // Save new recent preview forms
                var explorer = fm.GetForms(previewIDs);
                // Walking previewIDs keeps the stored order, and forms whose lookup yields null
                // are dropped, so deleted forms also vanish from the saved setting.
                var forms = new List<FormInfo>();
                previewIDs.ForEach(i =>
                {
                    if (explorer.Forms[i] != null)
                    {
                        forms.Add(explorer.Forms[i]);
                    }
                });
                // The oldest entries are removed from the front; with seven forms, indexes 0 and 1
                // are removed, leaving the five newest, including the one just appended.
                while (forms.Count > 5)
                {
                    forms.RemoveAt(0);
                }

                // Here isDefaultPreview marks the requested form, not the configured default.
                forms.ForEach(f => recentPreviewForms.Add(
                                JObject.FromObject(new
                                {
                                    form_guid = f.Guid.ToString(),
                                    form_name = f.Name,
                                    form_displayName = f.DisplayName,
                                    form_categoryPath = f.CategoryPath,
                                    isDefaultPreview = f.Guid == formGuid
                                })));

                // Set new Recent Preview Forms Setting
                recentPreviewFormSetting = string.Join(",", forms.Select(f => f.Guid.ToString()));
                // The setting is rebuilt from the filtered, trimmed forms, so invalid, missing and
                // overflow entries are removed from it.
                fm.User.Settings["RecentPreviewForms"].Value = recentPreviewFormSetting;
            }

            // The guid is upper-cased here, while GetDeveloperConfiguration returns the lower-case
            // form that Guid.ToString gives.
            return JObject
                .FromObject(new
                {
                    success = success,
                    success_data = new
                    {
                        name = formName,
                        displayName = formDisplayName,
                        guid = formGuid.ToString().ToUpper(),
                        vanityName = vanityName,
                        defaultFormGuid = defaultFormId,
                        recent_preview_forms = recentPreviewForms
                    }
                })
                .ToString();
        }

        /// <summary>
        /// Load the style profile's json definition
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private string LoadStyleProfile(Guid guid)
        {
            // A null or empty definition is reported as a CustomException carrying Type and Source
            // entries in its Data, which ProcessRequest turns into an error response.
            using (FormsManager fm = ConnectionClass.GetFormsManager())
            {
                var definition = fm.GetStyleProfileDefinition(guid);
                if (string.IsNullOrEmpty(definition))
                {
                    throw new CustomException(Resources.ExceptionHandler.StyleProfileError)
                    {
                        Data =
                        {
                            {"Type", Resources.ExceptionHandler.StyleProfileErrorType},
                            {"Source", Resources.ExceptionHandler.StyleProfileErrorSource}
                        }
                    };
                }

                return definition;
            }
        }

        /// <summary>
        /// Parses the posted JSON into a StyleProfile and rejects it before deploying if any file
        /// URL fails the URL check or either name breaks the naming rules. It then deploys it under
        /// the category, records the category as recently used, and returns its guid. The response
        /// always states the profile is checked out by the current user; that is a literal, not
        /// read back from the server.
        /// </summary>
        private string SaveStyleProfile(string definitionJson, string categoryPath)
        {
            // Convert the definition json to style profile object model
            var guid = "";
            using (var styleProfile = new StyleProfile())
            {
                styleProfile.FromJson(definitionJson);

                // Matches any one of * ( ) : " \ , . < > / ? |, anywhere in the name.
                Regex regex = new Regex("[*()\\:\"\\\\,.<>/?|]");
                List<string> urls = new List<string>();
                foreach (CustomFile File in styleProfile.Files)
                {
                    urls.Add(File.Url);
                }
                // One bad URL among the profile's files rejects the whole save.
                if (!HelperUtilities.CheckValidAndSafeUrls(urls))
                {
                    throw new Exception(Resources.StyleProfileDesigner.StyleProfileUrlFormatError);
                }

                // DisplayName and Name must each be non-empty, at most 200 characters and free of
                // the characters above; for example "Blue.Theme" fails because of the dot, and a
                // 201-character name fails on length.
                if (string.IsNullOrEmpty(styleProfile.DisplayName) || styleProfile.DisplayName.Length > 200 || regex.IsMatch(styleProfile.DisplayName) || string.IsNullOrEmpty(styleProfile.Name) || styleProfile.Name.Length > 200 || regex.IsMatch(styleProfile.Name))
                {
                    throw new Exception(Resources.StyleProfileDesigner.StyleProfileNameNotAllowed);
                }
                
                using (FormsManager fm = ConnectionClass.GetFormsManager())
                {
                    // An empty category path is passed as null.
                    fm.Deploy(styleProfile.ToXml(), (categoryPath == "") ? null : categoryPath, false);
                    DesignerFramework df = new DesignerFramework();
                    // The recent categories list receives the original path string, including an
                    // empty one.
                    df.UpdateRecentUserCategories(categoryPath);
                }
                guid = styleProfile.Guid.ToString();
            }

            string user = ConnectionClass.GetCurrentUser();
            return JObject
                .FromObject(new
                {
                    success = true,
                    success_data = new
                    {
                        guid = guid,
                        isChecked_Out = true, 
                        checked_Out_by = user
                    }
                })
                .ToString();
        }

        /// <summary>
        /// The variable list and its JSON shape come entirely from UserDefineableVariables.
        /// </summary>
        private string GetAvailableVariables()
        {
            return UserDefineableVariables.ToJson();
        }

        /// <summary>
        /// Json.NET serializes whatever category object the helper returns, so the response shape
        /// follows that object.
        /// </summary>
        private string GetCategoryInfoForStyleProfile(Guid guid)
        {
            return JsonConvert.SerializeObject(ConnectionClass.GetCategoryHelper().GetStyleProfileCategory(guid));
        }

        /// <summary>
        /// Applies the same name rules as SaveStyleProfile to a display name before asking the
        /// forms helper for a unique system name, and returns both names. A rejected name throws,
        /// which ProcessRequest returns as an error.
        /// </summary>
        private string GetUniqueSystemName(string displayName)
        {
            Regex regex = new Regex("[*()\\:\"\\\\,.<>/?|]");
            if (string.IsNullOrEmpty(displayName) || displayName.Length > 200 || regex.IsMatch(displayName))
            {
                throw new Exception(Resources.StyleProfileDesigner.StyleProfileNameNotAllowed);
            }

            string uniqueSystemName = ConnectionClass.GetFormsHelper(Global.EnabledFeatures).GetUniqueStyleProfileSystemName(displayName);
            return JObject
                .FromObject(new
                {
                    success = true,
                    success_data = new
                    {
                        systemname = uniqueSystemName,
                        displayname = displayName
                    }
                })
                .ToString();
        }

        /// <summary>
        /// Checks the profile out and reports the current user as holder. Reaching the return means
        /// CheckOutStyleProfile did not throw; any failure goes to ProcessRequest's error response.
        /// </summary>
        private string CheckOutStyleProfile(Guid styleProfileID)
        {
            using (FormsManager fm = ConnectionClass.GetFormsManager())
            {
                // Check Out Styleprofile
                fm.CheckOutStyleProfile(styleProfileID);

                // Get the checked Out User
                string user = ConnectionClass.GetCurrentUser();

                return JObject
                    .FromObject(new
                    {
                        success = true,
                        success_data = new
                        {
                            guid = styleProfileID,
                            isChecked_Out = true,
                            checked_Out_by = user
                        }
                    })
                    .ToString();
            }
        }
    }
}
