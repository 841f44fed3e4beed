/*
 * Builds workflow escalations from the XML description of an activity and attaches them to the
 * activity being generated. CreateActivityMultiEscalations walks each child of a MultiEscal node
 * and creates one escalation per child. It picks an on-date or after-interval rule from the type
 * attribute, and an email, redirect or expire action from escType. CreateActivityEscalations
 * handles a single Escalation node whose action is always email. Both methods pass mail settings
 * to CreateMailEscalation, which fills an email action supplied by reference. Dynamic values go
 * through _dynamicEvents.GetValue with the shared _ContextType and _CurrentEnvironment, and
 * SmartObjectServer.Clone<K2Field>() is called anew for each value.
 */
using System;
using System.Xml;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.Escalations.Rule;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Authoring;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
    public partial class GenerateProcess
    {

        //Mail
        #region "Mail Escalation/Notification"
        private void CreateMailEscalation(Process newProcess, Activity newActivity, XmlNode activity, ref EmailEscalationAction newEmailAction)
        {
            // Looks for Escalation/Mail first and falls back to SilverlightEmail. Both paths are
            // relative to the node passed in, which is the MultiEscal child when called from
            // CreateActivityMultiEscalations and the activity itself when called from
            // CreateActivityEscalations.
            XmlNode Mail = activity.SelectSingleNode("Escalation/Mail");
            if (Mail == null)
            {
                Mail = activity.SelectSingleNode("SilverlightEmail");
            }

            // When neither node exists, the action is left exactly as the caller created it.
            if (Mail != null)
            {
                // The SMTP server comes from the shared MailServer field, cloned for this action.
                newEmailAction.SMTPServer = MailServer.Clone<K2Field>();
                // messagetype takes precedence over sendAsHtml. Only "html" or "true" (any case)
                // turn HTML on. If neither attribute is present, HTMLEmail keeps whatever value
                // the action already had.
                if (Mail.Attributes["messagetype"] != null)
                {
                    if (Mail.Attributes["messagetype"].Value.ToLower() == "html") newEmailAction.HTMLEmail = true;
                    else newEmailAction.HTMLEmail = false;
                }
                else if (Mail.Attributes["sendAsHtml"] != null)
                {
                    if (Mail.Attributes["sendAsHtml"].Value.ToLower() == "true") newEmailAction.HTMLEmail = true;
                    else newEmailAction.HTMLEmail = false;
                }
                //New SourceCodeForms
                if (Mail.Attributes["SendToParticipants"] != null)
                {
                    // The SendToParticipants attribute marks the newer forms layout. In that
                    // layout SendToOriginator is read without its own presence check, so both
                    // attributes are expected together. Example: SendToParticipants="True" with
                    // SendToOriginator="false" sets ToDestinationUser only.
                    if (Mail.Attributes["SendToParticipants"].Value.ToLower() == "true" || Mail.Attributes["SendToOriginator"].Value.ToLower() == "true")
                    {
                        if (Mail.Attributes["SendToParticipants"].Value.ToLower() == "true")
                        {
                            newEmailAction.ToDestinationUser = true;
                        }
                        if (Mail.Attributes["SendToOriginator"].Value.ToLower() == "true")
                        {
                            newEmailAction.ToOriginator = true;
                        }
                        // Emptiness is tested on the text of To, but the value is built from its
                        // inner XML. An empty To therefore leaves only the participant or
                        // originator as recipients.
                        if (!string.IsNullOrEmpty(Mail.SelectSingleNode("To").InnerText))
                        {
                            newEmailAction.ToSpecify = true;
                            newEmailAction.To = _dynamicEvents.GetValue(Mail.SelectSingleNode("To").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                        }
                        else
                        {
                            newEmailAction.ToSpecify = false;
                        }
                    }
                    else
                    {
                        // Neither participants nor originator is selected, so To must supply every
                        // recipient.
                        newEmailAction.ToSpecify = true;
                        newEmailAction.To = _dynamicEvents.GetValue(Mail.SelectSingleNode("To").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                        //Not a participant or originator, so has to be specified.
                    }
                }
                else
                {
                    // The older layout without SendToParticipants always sends to the To node,
                    // which is read without a presence check.
                    newEmailAction.ToSpecify = true;
                    newEmailAction.To = _dynamicEvents.GetValue(Mail.SelectSingleNode("To").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                }
                // A missing Cc or Bcc becomes a field holding an empty value, so these properties
                // are never left unset by this method.
                if (Mail.SelectSingleNode("Cc") != null)
                    newEmailAction.Cc = _dynamicEvents.GetValue(Mail.SelectSingleNode("Cc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                else
                    newEmailAction.Cc = new K2Field(new ValueTypePart(""));
                if (Mail.SelectSingleNode("Bcc") != null)
                    newEmailAction.Bcc = _dynamicEvents.GetValue(Mail.SelectSingleNode("Bcc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                else
                    newEmailAction.Bcc = new K2Field(new ValueTypePart(""));

                // Only one attachment is read. Its content comes from the Attachment node and its
                // file name is a fixed value.
                if (Mail.SelectSingleNode("Attachment") != null)
                {
                    MailAttachmentItem attach = new MailAttachmentItem();
                    attach.FileName = new K2Field(new ValueTypePart("{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}")); //File Attachment Name ***not in use***
                    attach.Content = _dynamicEvents.GetValue(Mail.SelectSingleNode("Attachment").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                    newEmailAction.Attachments.Add(attach);
                }

                // From is read without a presence check, so every mail node is expected to carry
                // one.
                newEmailAction.From = _dynamicEvents.GetValue(Mail.SelectSingleNode("From").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                if (Mail.SelectSingleNode("Subject") != null)
                {
                    newEmailAction.Subject = _dynamicEvents.GetValue(Mail.SelectSingleNode("Subject").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                    // The subject's value type is forced to string after conversion, whatever type
                    // GetValue produced.
                    newEmailAction.Subject.ValueType = typeof(string);
                }
                else
                    newEmailAction.Subject = new K2Field(new ValueTypePart(""));
                if (Mail.SelectSingleNode("Message") != null)
                {

                    // For HTML mail, Body is cleared and then receives each part of the converted
                    // message. For plain mail, the whole converted message is appended as a single
                    // part after any existing parts. Only the HTML path passes true to GetValue.
                    if (newEmailAction.HTMLEmail == true)
                    {
                        // The HTML path expects Message/Expression to exist. MailTemplate="true"
                        // (any case) marks the body as an HTML template; otherwise IsHTMLTemplate
                        // is left untouched.
                        if (Mail.SelectSingleNode("Message/Expression").Attributes["MailTemplate"] != null && Mail.SelectSingleNode("Message/Expression").Attributes["MailTemplate"].Value.ToLower() == "true")
                            newEmailAction.IsHTMLTemplate = true;

                        K2Field tempBody = _dynamicEvents.GetValue(Mail.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, true, _CurrentEnvironment);
                        newEmailAction.Body.Parts.Clear();
                        for (int i = 0; i < tempBody.Parts.Count; i++)
                        {
                            newEmailAction.Body.Parts.Add(tempBody.Parts[i]);
                        }
                    }
                    else
                    {
                        newEmailAction.Body.Parts.Add(_dynamicEvents.GetValue(Mail.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment));
                    }
                }
                else
                    newEmailAction.Body.Parts.Add(new K2Field(new ValueTypePart("")));

            }
        }

        #endregion


        #region "MultiEscal Definition"

        /// <summary>
        /// Generates the Escalations for an Activity in the process.
        /// </summary>
        /// <param name="activity">The activity node of the process xml document.</param>
        /// <param name="newActivity">The MelneLin Activity the escalations are added to.</param>
        /// <param name="newProcess">The view of the MelneLin Process</param>

        private void CreateActivityMultiEscalations(XmlNode activity, Activity newActivity, Process newProcess)
        {

            // Each child of MultiEscal yields one escalation. Every child must carry type and
            // escType attributes and a Name element, because these are read without null checks.
            XmlNode Escalation = activity.SelectSingleNode("MultiEscal");

            DefaultEscalation newEscalation = null;
            if (Escalation != null)
            {
                foreach (XmlNode escal in Escalation)
                {
                    // Only "on" (any case) selects the date-based rule. Any other type value,
                    // including an empty one, falls through to the after-interval rule.
                    if (escal.Attributes["type"].Value.ToLower() == "on")
                    {
                        newEscalation = new DefaultEscalation();
                        EscalateOnRule newRule = new EscalateOnRule();
                        XmlNode On = escal.SelectSingleNode("On");
                        if (On != null)
                        {
                            // The On date is converted from the inner XML of its Date node, so it
                            // may hold dynamic content rather than a literal date.
                            newRule.EscalateDateTime = _dynamicEvents.GetValue(On.SelectSingleNode("Date").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                        }
                        // andafter is considered only when an On node exists, and the follow-up
                        // interval is read from On/After rather than from the child itself.
                        if (On != null && escal.Attributes["andafter"] != null)
                        {
                            if (escal.Attributes["andafter"].Value.ToLower() == "true")
                            {
                                newRule.EscalateThenAfter = true;
                                XmlNode after = On.SelectSingleNode("After");

                                // Unit chooses which of the four components takes the Time value;
                                // the other three are set to zero. Example: Unit "Hours" with Time
                                // 4 gives days 0, hours from Time, minutes 0, seconds 0. An
                                // unrecognized unit leaves all four unset.
                                switch (after.SelectSingleNode("Unit").InnerText.ToLower())
                                {
                                    case "seconds":
                                        newRule.EscalateDays = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateHours = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateSeconds = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                        break;
                                    case "minutes":
                                        newRule.EscalateDays = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateHours = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateMinutes = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                        newRule.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                        break;
                                    case "hours":
                                        newRule.EscalateDays = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateHours = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                        newRule.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                        break;
                                    case "days":
                                        newRule.EscalateDays = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                        newRule.EscalateHours = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                        newRule.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                        break;
                                }
                            }
                        }
                        // A missing repeat or the exact string "0" means no repetition. Any other
                        // value is parsed with Int32.Parse, so a non-numeric value throws.
                        // Example: repeat="3" sets EscalateRepeated with 3 repetitions.
                        if (escal.Attributes["repeat"] != null)
                        {
                            if (escal.Attributes["repeat"].Value != "0")
                            {

                                newRule.EscalateRepeated = true;
                                newRule.EscalateRepeatedTimes = new K2Field(new ValueTypePart(Int32.Parse(escal.Attributes["repeat"].Value)));
                            }
                        }
                        newEscalation.Rule = newRule;
                        // The name joins the activity's displayname and the child's Name text with
                        // a space. Example: "Approve" and "Reminder" give "Approve Reminder".
                        newEscalation.Name = activity.Attributes["displayname"].Value + " " + escal.SelectSingleNode("Name").InnerText;
                        // An escType other than email, redirect or expire leaves Action unset, but
                        // the escalation is still added below.
                        switch (escal.Attributes["escType"].Value.ToLower())
                        {
                            case "email":
                                EmailEscalationAction emailAction = new EmailEscalationAction();
                                // The child node is passed so the mail lookup resolves
                                // Escalation/Mail or SilverlightEmail beneath this particular
                                // escalation.
                                CreateMailEscalation(newProcess, newActivity, escal, ref emailAction);
                                newEscalation.Action = emailAction;
                                break;
                            case "redirect":
                                RedirectEscalationAction redirectAction = new RedirectEscalationAction();
                                // The redirect details are filled in by CreateRedirectEscalation
                                // from the same child node.
                                CreateRedirectEscalation(newProcess, newActivity, escal, ref redirectAction);
                                newEscalation.Action = redirectAction;
                                break;
                            case "expire":
                                newEscalation.Action = new ExpireActivityEscalationAction();
                                break;
                        }
                        newActivity.Escalations.Add(newEscalation);

                    }
                    else
                    {
                        newEscalation = new DefaultEscalation();
                        EscalateAfterRule newRule = new EscalateAfterRule();
                        // In this branch After sits directly under the child, unlike the on
                        // branch, where it sits under On.
                        XmlNode after = escal.SelectSingleNode("After");
                        if (after != null)
                        {
                            // The same unit mapping as the on branch applies: one component comes
                            // from Time and the rest are zero. An unknown unit leaves all four
                            // unset.
                            switch (after.SelectSingleNode("Unit").InnerText.ToLower())
                            {
                                case "seconds":
                                    newRule.EscalateDays = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateHours = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateSeconds = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    break;
                                case "minutes":
                                    newRule.EscalateDays = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateHours = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateMinutes = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    newRule.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                                case "hours":
                                    newRule.EscalateDays = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateHours = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    newRule.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                                case "days":
                                    newRule.EscalateDays = _dynamicEvents.GetValue(after.SelectSingleNode("Time").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    newRule.EscalateHours = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateMinutes = new K2Field(new ValueTypePart(0));
                                    newRule.EscalateSeconds = new K2Field(new ValueTypePart(0));
                                    break;
                            }
                        }
                        // Repetition follows the same rule as the on branch: absent or "0" means
                        // none, and other values are parsed as integers.
                        if (escal.Attributes["repeat"] != null)
                        {
                            if (escal.Attributes["repeat"].Value != "0")
                            {

                                newRule.EscalateRepeated = true;
                                newRule.EscalateRepeatedTimes = new K2Field(new ValueTypePart(Int32.Parse(escal.Attributes["repeat"].Value)));

                            }
                        }
                        newEscalation.Rule = newRule;
                        newEscalation.Name = activity.Attributes["displayname"].Value + " " + escal.SelectSingleNode("Name").InnerText;
                        // The action choice mirrors the on branch, and an unmatched escType still
                        // adds an escalation without an action.
                        switch (escal.Attributes["escType"].Value.ToLower())
                        {
                            case "email":
                                EmailEscalationAction emailAction = new EmailEscalationAction();
                                CreateMailEscalation(newProcess, newActivity, escal, ref emailAction);
                                newEscalation.Action = emailAction;
                                break;
                            case "redirect":
                                RedirectEscalationAction redirectAction = new RedirectEscalationAction();
                                CreateRedirectEscalation(newProcess, newActivity, escal, ref redirectAction);
                                newEscalation.Action = redirectAction;
                                break;
                            case "expire":
                                newEscalation.Action = new ExpireActivityEscalationAction();
                                break;
                        }
                        newActivity.Escalations.Add(newEscalation);

                    }
                }
            }

            // Clearing these locals does not affect the escalations already added, since the
            // activity's collection holds its own references.
            newEscalation = null;
            Escalation = null;
        }
        #endregion


        #region "Creating New Mobile Mail MultiEscalations"
        /// <summary>
        /// Generates the Escalations for an Activity in the process.
        /// </summary>
        /// <param name="activity">The activity node of the process xml document.</param>
        /// <param name="newActivity">The MelneLin Activity the escalation is added to.</param>
        /// <param name="newProcess">The view of the MelneLin Process</param>

        private void CreateActivityEscalations(XmlNode activity, Activity newActivity, Process newProcess)
        {
            // Only a single Escalation node is read here, and every escalation it produces uses an
            // email action.
            XmlNode Escalation = activity.SelectSingleNode("Escalation");

            DefaultEscalation newEscalation = null;
            EmailEscalationAction emailAction = null;
            if (Escalation != null && activity.SelectSingleNode("Escalation") != null)
            {
                // type is read without a presence check. Only "on" (any case) builds a date rule;
                // every other value builds an interval rule.
                if (Escalation.Attributes["type"].Value.ToLower() == "on")
                {
                    newEscalation = new DefaultEscalation();
                    emailAction = new EmailEscalationAction();
                    EscalateOnRule newRule = new EscalateOnRule();
                    XmlNode On = Escalation.SelectSingleNode("On");
                    if (On != null)
                    {
                        DateTime tempJourney;
                        tempJourney = new DateTime();
                        // The date is assembled as "Date Hours:Minutes:Seconds" and parsed with
                        // DateTime.Parse under the current culture. For example, hours 9, minutes
                        // 5 and seconds 0 append " 9:5:0" to the date text. A malformed part
                        // throws, and unlike the multi version the value is a literal rather than
                        // passed through GetValue.
                        tempJourney = DateTime.Parse(On.SelectSingleNode("Date").InnerText + " " + On.SelectSingleNode("Hours").InnerText + ":" + On.SelectSingleNode("Minutes").InnerText + ":" + On.SelectSingleNode("Seconds").InnerText);
                        newRule.EscalateDateTime = new SourceCode.Workflow.Authoring.K2Field(new SourceCode.Workflow.Authoring.K2FieldPart[] { new SourceCode.Workflow.Design.ValueTypePart(tempJourney) });
                    }
                    // EscalateThenAfter is true only for andafter="true" (any case). The follow-up
                    // interval is read from Escalation/After, and all four Days, Hours, Minutes
                    // and Seconds elements must parse as integers.
                    if (Escalation.Attributes["andafter"] != null)
                    {
                        if (Escalation.Attributes["andafter"].Value.ToLower() == "true")
                        {
                            newRule.EscalateThenAfter = true;
                            XmlNode after = Escalation.SelectSingleNode("After");
                            if (after != null)
                            {
                                newRule.EscalateDays = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Days").InnerText)));
                                newRule.EscalateHours = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Hours").InnerText)));
                                newRule.EscalateMinutes = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Minutes").InnerText)));
                                newRule.EscalateSeconds = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Seconds").InnerText)));
                            }

                        }
                        else newRule.EscalateThenAfter = false;
                    }
                    else
                        newRule.EscalateThenAfter = false;
                    // repeat follows the same rule as the multi version: absent or "0" means no
                    // repetition, and anything else is parsed as an integer.
                    if (Escalation.Attributes["repeat"] != null)
                    {
                        if (Escalation.Attributes["repeat"].Value != "0")
                        {

                            newRule.EscalateRepeated = true;
                            newRule.EscalateRepeatedTimes = new K2Field(new ValueTypePart(Int32.Parse(Escalation.Attributes["repeat"].Value)));
                        }
                    }
                    newEscalation.Rule = newRule;
                    // The single escalation is named from the activity's displayname with "
                    // Escalation" appended.
                    newEscalation.Name = activity.Attributes["displayname"].Value + " Escalation";
                    // The activity node is passed, so mail settings come from Escalation/Mail or,
                    // failing that, SilverlightEmail under the activity.
                    CreateMailEscalation(newProcess, newActivity, activity, ref emailAction);
                    newEscalation.Action = emailAction;
                    newActivity.Escalations.Add(newEscalation);

                }
                else
                {
                    // Interval branch. Example: Days 1, Hours 0, Minutes 30, Seconds 0 yields an
                    // escalation one day and thirty minutes after the activity starts, with each
                    // value parsed by Int32.Parse.
                    newEscalation = new DefaultEscalation();
                    emailAction = new EmailEscalationAction();
                    EscalateAfterRule newRule = new EscalateAfterRule();
                    XmlNode after = Escalation.SelectSingleNode("After");
                    if (after != null)
                    {
                        newRule.EscalateDays = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Days").InnerText)));
                        newRule.EscalateHours = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Hours").InnerText)));
                        newRule.EscalateMinutes = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Minutes").InnerText)));
                        newRule.EscalateSeconds = new K2Field(new ValueTypePart(Int32.Parse(after.SelectSingleNode("Seconds").InnerText)));
                    }
                    if (Escalation.Attributes["repeat"] != null)
                    {
                        if (Escalation.Attributes["repeat"].Value != "0")
                        {

                            newRule.EscalateRepeated = true;
                            newRule.EscalateRepeatedTimes = new K2Field(new ValueTypePart(Int32.Parse(Escalation.Attributes["repeat"].Value)));
                        }
                    }
                    newEscalation.Rule = newRule;
                    // The name is built as in the date branch, so either kind of single escalation
                    // is named "displayname Escalation".
                    newEscalation.Name = activity.Attributes["displayname"].Value + " Escalation";
                    CreateMailEscalation(newProcess, newActivity, activity, ref emailAction);
                    newEscalation.Action = emailAction;
                    newActivity.Escalations.Add(newEscalation);

                }
            }

            // Clearing these locals does not affect the escalation already attached to the
            // activity.
            newEscalation = null;
            emailAction = null;
            Escalation = null;
        }
        #endregion
    }
}
